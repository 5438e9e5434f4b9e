using System;
using Zenject;
using UnityEngine;

/**
 * Configuration of dependency-injection and global state
 * To be extended, currently by: DependencyInstaller
 * Intended for EditorDependencyInstaller
 */ 
public abstract class AbstractDependencyInstaller : MonoInstaller
{
	public bool OverrideGameSettings;
	public GameSettings settings;
	public DefaultAudioLoader Loader;

	// there by-usage caches all string-getters for settings but cannot be found elsewhere
	protected StringCache cache = new StringCache();

	/**
	 * Registration as an interface type allows multiple subscribers, for example UIManager and
	 * FacebookService both depend on GameService, which is subscribed as IUnityService
	 */
	protected void bindSingle<S> ()	where S : class
	{
		Container.Bind<S>().ToSingle();
		Container.BindAllInterfacesToSingle<S>();
	}
	
	public static GameSettings customizedSettings (GameSettings defaultSettings, StringCache cache)
	{
		try
		{
			string settingJSON = cache.Get( "Settings");
			JSONObject json = JSONObject.Create( settingJSON);
			return GameSettings.JSONToSettings (json, defaultSettings);
		}
		catch (Exception)
		{
		}
		
		return defaultSettings;
		
	}
	
	protected GameSettings getOrCreateGameSettings ()
	{
		return customizedSettings( OverrideGameSettings ? this.settings : new GameSettings(), cache);
	}
	
	protected void bindAudio ()
	{
		Container.Bind<AudioLoader>().ToInstance( Loader);
		bindSingle<AudioService>();
	}
	
	protected void bindEncryptor()
	{
		bindSingle<EncryptorImpl>();
	}
}
