/*
 * Fills the injection container in a fixed order. Plot data is parsed first because the cash and
 * seed upgrade tables are built from it. SaveLoad is bound and injected before it loads the
 * player, and the player is bound before the settings and the remaining services. Every service
 * goes through bindSingle except GameInstantiator, BoosterTexts and the instance bindings.
 */
using UnityEngine;
using Zenject;
using UnionAssets.FLE;
using MiniJSON;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UniRx;
using Quaternion = UnityEngine.Quaternion;

public class DependencyInstaller : AbstractDependencyInstaller
{
	/// <summary>
	/// The same instance is bound, injected and then used to load the player.
	/// </summary>
	private SaveLoad saveload = new SaveLoad();

	public override void InstallBindings()
	{
		Container.Bind<GameObject>("Root").ToInstance( gameObject);
		Container.Bind<GameInstantiator>().ToSingle();
		PlotDatas plotdatas = PlotDatas.parse(); 										// needed to parse cash and seed-upgrades
		Container.Bind<PlotDatas>().ToInstance( plotdatas);
		bindSingle<GameService>(); 																	// must be resolved before this code because it is the binding target
		Container.Bind<CashUpgrades>().ToInstance( CashUpgrades.parse (plotdatas));
		Container.Bind<SeedUpgrades>().ToInstance( SeedUpgrades.parse (plotdatas));
		bindEncryptor();
		Container.Bind<SaveLoad>().ToInstance( saveload);
		// This fills SaveLoad's injected members before DoLoad is called below.
		Container.Inject( saveload);
		// If the scene was loaded without arguments, the lambda provides a fresh MainArguments.
		MainArguments margs = SceneManager.Arguments<MainArguments>( () => defaultMainArguments());
		Container.Bind<MainArguments>().ToInstance( margs);
		bindPlayerData( saveload.DoLoad());															// player is added to global game BEFORE all other singles to avoid trouble
		// Settings come from the inspector when OverrideGameSettings is set and from new defaults
		// otherwise, then may be overridden by the cached "Settings" JSON.
		Container.Bind<GameSettings>().ToInstance( getOrCreateGameSettings()); 
		bindSingle<AchievementService>();
		bindSingle<OmniataChannels>();
		bindSingle<AnalyticsService>();
		bindSingle<IAPService>();
		bindSingle<GemShopManager>();
		bindSingle<FacebookService>();
		bindSingle<NotificationService>();
		bindSingle<PlayerGoals>();
		bindSingle<SessionStartService>();
		bindSingle<UnityAdProvider>();
		bindSingle<AdColonyProvider>();
		bindSingle<AppLovinProvider>();
		bindSingle<AdService>();
		bindAudio();
		bindSingle<StringCache>();
		// BoosterTexts is bound only as its own type, not under its interfaces.
		Container.Bind<BoosterTexts>().ToSingle();
		bindSingle<LocalizationService>();
		bindSingle<FrequencyCaps>();
		bindSingle<GachaService>();
		bindSingle<AutoSaver>();
	}	

	private void bindPlayerData (PlayerData player)
	{
		Container.Bind<PlayerData>().ToInstance( player);
		// One player instance serves requests for both PlayerData and BaseData.
		Container.Bind<BaseData>().ToInstance( player);
	}
	
	protected MainArguments defaultMainArguments ()
	{
		return new MainArguments();
	}
}
