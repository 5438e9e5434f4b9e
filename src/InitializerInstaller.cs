/*
 * Binds the game's services in Zenject and loads the player save, creating a fresh save when the
 * file is missing or unreadable, an unreadable one being kept as saveGame.idl.bak. The encryptor
 * is bound and resolved first because both reading and writing the save go through it.
 */
using Zenject;
using System;
using UnityEngine.Advertisements;
using System.IO;
using UnityEngine;
using UniRx;

public class InitializerInstaller : AbstractDependencyInstaller
{
	private Encryptor encryptor;

	public override void InstallBindings()
	{
		bindEncryptor ();
		this.encryptor = this.Container.Resolve<Encryptor> ();
		Container.Bind<GameObject>("Root").ToInstance (gameObject);

        // The cache is initialized before it is bound, so injected consumers receive it ready.
        cache.Initialize();

		Container.Bind<StringCache>().ToInstance(cache);

		bindSettings();
        Container.Bind<BaseData>().ToInstance(findOrCreateBaseData());
        Container.Bind<OmniataChannels>().ToSingle<OmniataChannels>();
        Container.Bind<IInitializable>().ToSingle<OmniataChannels>();
        this.bindSingle<LocalizationService>();
		bindAudio ();
	}

	private void bindSettings() {
		Container.Bind<GameSettings>().ToInstance(getOrCreateGameSettings());
	}

	public BaseData findOrCreateBaseData() {
		// With no save yet, a new player is created and written straight away.
		if (!File.Exists(Application.persistentDataPath + "/saveGame.idl")) {
			return createPlayer();
		}
		try {
			string text = File.ReadAllText (Application.persistentDataPath + "/saveGame.idl");
			JSONObject save = JSONObject.Create (encryptor.Decrypt (text));
			return SaveLoad.JSONTOBaseData (save, new BaseData ());
		} catch (Exception e) {
			Debuggable.debug (this, "Caught serializationException: " + e.Message + " while reading save game. Resetting save.");
			File.Copy (Application.persistentDataPath + "/saveGame.idl", Application.persistentDataPath + "/saveGame.idl.bak", true);
			return createPlayer ();
		}
	}

	private BaseData createPlayer() {
		BaseData data = new BaseData();
		// The new save holds only the PlayerId field.
		JSONObject jsonPlayerId = new JSONObject(JSONObject.Type.OBJECT);
		jsonPlayerId.AddField ("PlayerId", data.playerId);
		File.WriteAllText (Application.persistentDataPath + "/saveGame.idl", encryptor.Encrypt(jsonPlayerId.ToString()));

		return data;
	}
}
