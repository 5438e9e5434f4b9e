/*
 * Drives the main scene's Unity UI from game state through UniRx streams, and opens, closes and
 * switches its menus, shop panels and popups. Start binds HUD texts, visibility flags, the sun and
 * cloud entry points and the shop rows to the injected services, so the injected fields and
 * inspector references must be set before Start runs. A few shared reactive flags tie the parts
 * together: MenuOpen and ToggleMenuOn decide whether the farm is shown, UIToggled hides HUD items
 * and ad-driven entry points while the sun event runs, and MenuExits and ObjectClicks publish what
 * the player closed or clicked. Full-screen menus go through OpenMenu and closeMenus, which swap
 * the first-level buttons for the back button and back again.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Linq;
using UniRx;
using Zenject;
using Big;
using DynamicAudio;

public class UIManager : MonoBehaviour {

	[Inject] protected readonly GameInstantiator instantiator;
	[Inject] private GameService game;
	[Inject] private GameSettings settings;
	[Inject] private MainArguments arguments;
	[Inject] private IAPService IAPs;
	[Inject] private GemShopManager gemShopManager;
	[Inject] private AdService Ads;
	[Inject] private FacebookService FacebookS;
	[Inject] private LocalizationService localization;
	[Inject] private FrequencyCaps AdCaps;
	[Inject] private SaveLoad saveload;
	[Inject] private NotificationService notifications;

	public GameObject Farm;
	public GameObject PlantMenuActivated;
	public GameObject WelcomeBackPopup;
	
	public Toggle PlantToggle;
	public Animator VignetteAnimator;
	public Toggle FriendFarmerToggle;
	public Button FacebookConnectButton;
	public Button FacebookLoginButton;
	public GameObject FacebookConnectMenu;
	public GameObject DebugButton;
	
	public GameObject UpgradePanelItem;
	public Transform UpgradePanelTransform;
	
	/// <summary>
	/// Filled by MakeUpgradePanelObject during Start, with one entry per key of game.Plots, mapping
	/// that key to the UpgradeManager found under the new row's "parent" child.
	/// </summary>
	public Dictionary<string, UpgradeManager> UpgradeMenuItems = new Dictionary<string, UpgradeManager>();

	public GameObject ImprovementsButton;
	public GameObject FriendFarmerButtons;
	public GameObject PayDayButton;
	public Text PayDayTimerText_popup;
	public Text PayDayTimerText_hud;
	public Text PayDayTimerText_popupSuccesfull;
	
	public Button BackButton;
	
	public GameObject PlayerProfile;
	public GameObject PlayerXP;
	public Slider PlayerXPSlider;
	public Text PlayerXP_CurrentLevel;
	public Text PlayerXP_NextLevel;
	public Text PlayerXP_Title;
	
	public Text m_debugText;
	public Text m_harvestSeasonText;
	
	public Text m_prestigeCurrentPointText;
	
	public GameObject LevelUpEffect;
	
	public GameObject NotificationBanner;
	public GameObject ShoeboxNotificationBanner;
	public Transform NotificationTransform;
	
	public Text m_playerPrestigeText;
	public Text m_playerMoneyText;
	public Text m_playerGemText;
	public Text m_playerPlotDiscoveryText;
	
	public GameObject StartRainButton;
	public Text RainCountdownHUD;
	public Text RainCountdownMenu;
	public Text RainCountdownSuccess;
	public Animator CloudAnimator;
	public GameObject RainParticles;
	public GameObject RainBonusMultiplier;
	
	public GameObject StartSunButton;
	public Text SunCountdownHUD;
	public Text SunCountdownMenu;
	public Text CurrentSeedBonusText;
	public Text CurrentBonusPerSeedText;
	public Animator SunAnimator;
	public GameObject SunParticles;
	public Text SunCollectedProfitText;

	public GameObject UpgradeMenu;
	public GameObject FriendFarmerMenu;
	public GameObject FriendFarmerBanner;
	public GameObject SeedHelpMenu;
	public GameObject IAPBanner;
  public GameObject ContextualIAPOffer;
  public Transform IAPTransform;
	
  public GameObject GemItemBanner;
	public Transform GemItemTransform;
	public GameObject GemGachaPackPlaceholderPosition;
	public GameObject GoldenGachaPackPlaceholderPosition;
	public GameObject GemOfferBanner;
	public GameObject GemOfferPlaceholderPosition;
  public GameObject ContextualIAPOfferPlaceholderPosition;
  public GameObject LoadingPopUp;
  public GameObject NotEnoughGemsPopup;
	public GameObject ReviewMenu;
 	public GameObject ThanksPopup;
 	public GameObject SeedsWarningPopup;
  public GameObject MoreGamesButton;
  public GameObject moreGamesPopup;
  public GameObject invitePanel;

  public DynamicAudioSource bgMusic;

	public GameObject m_cloudEntryMenu;
	public GameObject m_cloudInProgressMenu;

	public GameObject m_sunEntryMenu;
	public GameObject m_sunEventSuccessfull;

	public GameObject m_improvementsMenu;

	public GameObject m_generationsMenu;

	public GameObject m_debugMenu;
	
	public GameObject m_payDayPopup;
	public GameObject m_payDayImminentPopup;
	public GameObject m_payDaySuccesfullPopup;

	public Button m_gemPlusButton;
	public Button m_seedQuestionButton;
	public Button m_PlotsDiscoveredQuestionButton;

	public GameObject PlotsDiscovered_Improvement;

	public GameObject adSkipped;
	public GameObject adFailed;
	public GameObject adNoInternet;
	public GameObject adNotAvailable;
	
	private bool m_HarvestButtonShown;
	
	public GameObject GachaboxOpenSequence;

	public GameObject firstLevelButtons;
	public GameObject toggleButtons;
	
	// set when switching between the plant and friend farmer menus to ignore the next toggle message
	private bool m_ignoreNextToggleMessage;

	/// <summary>
	/// Written only by ToggleMenu, when the plant or friend-farmer toggle puts the screen into menu
	/// mode. While it is true the farm stays active even though MenuOpen is also true, and
	/// butHideWhenUiToggled keeps the cloud and sun entry points hidden.
	/// </summary>
	public ReactiveProperty<bool> ToggleMenuOn = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> FarmImprovementOfficeOpen = new ReactiveProperty<bool>(false);

	/// <summary>
	/// Starts true and is written only by ToggleUI. False hides every HUD item wired through
	/// ShowHudItem and also fails the ad-driven entry-point conditions built in
	/// butHideWhenUiToggled.
	/// </summary>
	private ReactiveProperty<bool> UIToggled = new ReactiveProperty<bool>(true);
	
	/// <summary>
	/// While this is false, the sun and cloud entry conditions in Start pass whether or not an ad
	/// is ready or capped, and ToggleSunEvent also shows and hides PlayerGoalBanner.
	/// </summary>
	public ReactiveProperty<bool> TutorialDone = new ReactiveProperty<bool>(false);
	
	public ReactiveProperty<bool> ShowCoins = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowGems = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowSeeds = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowPlotDiscState = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowPlotDiscStateOffice = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowPlayerXP = new ReactiveProperty<bool>(false);
	
	public ReactiveProperty<bool> ShowPlantButton = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowFarmerButton = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowFarmImprovementButton = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowMoreGamesButton = new ReactiveProperty<bool>(false);

	public ReactiveProperty<bool> ShowSunButton = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowCloudButton = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> ShowHarvestButton = new ReactiveProperty<bool>(false);

	public ReactiveProperty<bool> SunEventShown = new ReactiveProperty<bool>(false);
	public ReactiveProperty<bool> CloudEventShown = new ReactiveProperty<bool>(false);
	
	/// <summary>
	/// Set by OpenMenu, the two toggle menus, the welcome back popup and the Android quit popup.
	/// Cleared by closeMenus and by the matching close methods. When true and ToggleMenuOn is
	/// false, the farm is deactivated.
	/// </summary>
	public ReactiveProperty<bool> MenuOpen = new ReactiveProperty<bool>();
	
	/// <summary>
	/// Starts from a source that never emits. Each close method assigns a fresh MenuExit naming the
	/// menu and the exit reason, so subscribers see one value per close.
	/// </summary>
	public ReactiveProperty<MenuExit> MenuExits = Observable.Never<MenuExit>().ToReactiveProperty();
	/// <summary>
	/// Written through clickObject with a forced notify, so clicking the same object twice still
	/// reaches subscribers.
	/// </summary>
	public ReactiveProperty<string> ObjectClicks = new ReactiveProperty<string>(string.Empty);
	
	public ReactiveProperty<string> CollectSwipes = new ReactiveProperty<string>(string.Empty);
	public ReactiveProperty<string> HarvestSwipes = new ReactiveProperty<string>(string.Empty);

	[SerializeField]
	public AnimationCurve particleToHUDCurve;
	
	public GameObject menus;
	
	public TutorialManager tutorial;

	public GameObject PlayerGoalBanner;
	
	// android back button
	public GameObject AndroidQuitMenu;
	
	// clips
	public RandomClip goldUpgradeBoughtClip;
	public RandomClip seedUpgradeBoughtClip;
	
	/// <summary>
	/// Hashes of full state paths, computed in Start. ToggleCloudEntryPoint and ToggleSunEntryPoint
	/// compare them with the animator's fullPathHash to tell whether the button is already hidden.
	/// </summary>
	int m_sunHiddenState;
	int m_cloudHiddenState;	
	
	
	
	/// <summary>
	/// Activates go only while both prop and UIToggled are true. CombineLatest waits for both
	/// sources, and a ReactiveProperty hands its current value to each new subscriber, so the
	/// object is set immediately. AddTo ties the subscription to this component's lifetime.
	/// </summary>
	private void ShowHudItem(IObservable<bool> prop, GameObject go) 
	{
		prop
			.CombineLatest(UIToggled, (l,r) => l && r)
			.Subscribe(show => go.SetActive(show))
			.AddTo(this);	
	}

	
	void Start(){
		Debuggable.debug(this, "Start");
		
		// Must run before the entry-point subscriptions further down, because those can call the
		// Toggle…EntryPoint methods that read these hashes at once.
		m_sunHiddenState = Animator.StringToHash("Base Layer.sunHidden");
		m_cloudHiddenState = Animator.StringToHash("Base Layer.cloudHidden");

		// The parent is toggled rather than the Text itself, so the label and its container hide
		// together.
		ShowHudItem(ShowCoins , m_playerMoneyText.gameObject.transform.parent.gameObject);
		ShowHudItem(ShowGems , m_playerGemText.gameObject.transform.parent.gameObject);
		ShowHudItem(ShowSeeds , m_playerPrestigeText.gameObject.transform.parent.gameObject);
		ShowHudItem(ShowPlotDiscState , m_playerPlotDiscoveryText.gameObject.transform.parent.gameObject);
		ShowHudItem(ShowPlotDiscStateOffice , PlotsDiscovered_Improvement);
		ShowHudItem(ShowPlayerXP , PlayerXP );
		
		ShowPlantButton
			.Subscribe(show => PlantToggle.gameObject.SetActive(show))
			.AddTo(this);
		
		ShowFarmerButton
			.Subscribe(show => FriendFarmerButtons.SetActive(show))
			.AddTo(this);

		ShowFarmImprovementButton
			.Subscribe(show => ImprovementsButton.SetActive(show))
			.AddTo(this);
		
		ShowMoreGamesButton
			.Subscribe(show => MoreGamesButton.SetActive(show))
			.AddTo(this);
		
		game.Player.Money.Select(m => BigString.ToString(m,3)).SubscribeToText(m_playerMoneyText).AddTo(this);
		game.Player.Gems.Select(g => BigString.ToString(g,2)).SubscribeToText(m_playerGemText).AddTo(this);
		game.Player.PrestigePoints.Select(points => BigString.ToString(points,2)).SubscribeToText(m_playerPrestigeText).AddTo(this);
		
		game.PlayerXp.LevelProgress
			.Subscribe(value => { PlayerXPSlider.value = value; })
			.AddTo(this);
		
		// Shows the current level and the one after it; for level 4 the two texts read 4 and 5.
		game.PlayerXp.PlayerLevel.Select(level => level ).SubscribeToText(PlayerXP_CurrentLevel).AddTo(this);
		game.PlayerXp.PlayerLevel.Select(level => level + 1 ).SubscribeToText(PlayerXP_NextLevel).AddTo(this);
		game.PlayerXp.CurrentLevel.Select(lvl => localization.Text(lvl.titleKey)).SubscribeToText(PlayerXP_Title).AddTo(this);
		
		// Skip(1) drops the level handed over at subscription, so loading a save does not spawn
		// the level-up effect. Each later level change instantiates one effect under this
		// transform.
		game.PlayerXp.PlayerLevel
			.Skip(1)
			.Subscribe(_=>{
				instantiator.Instantiate(LevelUpEffect).transform.SetParent(transform, false);
			})
			.AddTo(this);
		
		
		// The entry point is offered when an ad is ready and capping allows the placement, or at
		// any time before the tutorial is done. For example, with the tutorial unfinished and no
		// ad loaded, the result is still true. butHideWhenUiToggled then adds the menu and
		// UIToggled checks. For the sun, the stream just below ORs this with SunEventOn and ANDs
		// it with ShowSunButton, so the sun entry stays up during a running event even though
		// ToggleUI has cleared UIToggled.
		IObservable<bool> sunConditions = Ads.AdReady.CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.sun),(r,cp) => r && cp ).CombineLatest(TutorialDone, (r, tut) => r || !tut);
		IObservable<bool> sunVisible = butHideWhenUiToggled(sunConditions);
		
		IObservable<bool> cloudConditions = Ads.AdReady.CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.cloud),(r,cp) => r && cp ).CombineLatest(TutorialDone, (r, tut) => r || !tut);
		IObservable<bool> cloudVisible = butHideWhenUiToggled(cloudConditions);
		
		// The cloud entry point also needs ShowCloudButton and a sun event that is not running.
		// DistinctUntilChanged keeps the entry and exit animations from restarting when the
		// combined value repeats.
		Observable.CombineLatest(
				cloudVisible
					.CombineLatest(ShowCloudButton, (conds, show)=> conds && show),
				game.SunEventOn.Select(sunOn => !sunOn),
				(conds, show)=> conds && show
			)
			.DistinctUntilChanged()
			.Subscribe(ToggleCloudEntryPoint)
			.AddTo(this);
		
		// Sun button is shown anyway but have to enable disable the clickablility
		RXExt
			.Or(sunVisible, game.SunEventOn)
			.And(ShowSunButton)
			.DistinctUntilChanged()
			.Subscribe(ToggleSunEntryPoint)
			.AddTo(this);
		
		// events
		SubscribeToRain();
		SubscribeToSun();
		
		
		// ad failing notifications
		Ads.AdsFailed
			.Where(f => f.placement == AdPlacement.cloud || f.placement == AdPlacement.sun || f.placement == AdPlacement.tractor || f.placement == AdPlacement.welcome)
			.Where(f => f.result == AdService.GARLEFENShowResult.Skipped)
			.Subscribe(_ => ShowAdSkippedPopUp())
			.AddTo(this);
			
		// Together with the Skipped filter above, popups come only from the cloud, sun, tractor
		// and welcome placements. Skipped opens adSkipped, Failed opens adFailed, and any other
		// result for these placements opens nothing here.
		Ads.AdsFailed
			.Where(f => f.placement == AdPlacement.cloud || f.placement == AdPlacement.sun || f.placement == AdPlacement.tractor || f.placement == AdPlacement.welcome)
			.Where(f => f.result == AdService.GARLEFENShowResult.Failed)
			.Subscribe(_ => ShowAdFailedPopUp())
			.AddTo(this);
			
		// Shows the number of the upcoming harvest: with HarvestsDone at 3, the text is formatted
		// with 4.
		game.Player.HarvestsDone.Subscribe(harvestNumber => {
			m_harvestSeasonText.text = localization.Text("CODE.Harvest.NewHarvest.Text", game.Player.HarvestsDone.Value + 1 );
		});

		game.Player.PrestigePoints.Select(points => BigString.ToString(points,2)).SubscribeToText(m_prestigeCurrentPointText).AddTo(this);

		// Connect and friend-farmer toggle are mutually exclusive: not logged in shows Connect,
		// logged in shows the toggle.
		FacebookS.IsLoggedToFacebook
				.Subscribe(logged => {
					FacebookConnectButton.gameObject.SetActive(!logged);
					FriendFarmerToggle.gameObject.SetActive(logged);
				})
				.AddTo(this);

		FacebookLoginButton.interactable = false;
		FacebookS.IsLoggedToFacebook
			.Subscribe(logged=> FacebookLoginButton.interactable = !logged)
			.AddTo(this);
		
		// The three pay-day texts share one formatting. DistinctUntilChanged rewrites a label only
		// when the formatted string changes, not on every timer tick.
		game.Player.PayDayTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(PayDayTimerText_hud).AddTo(this);
		
		game.Player.PayDayTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(PayDayTimerText_popup).AddTo(this);

		game.Player.PayDayTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(PayDayTimerText_popupSuccesfull).AddTo(this);

		// show prestige in seed menu
		game.Player.PrestigePoints.CombineLatest(
				game.CurrentSeedUpgrades.currentSeedBonusPercentage.CombineLatest(game.CurrentCashUpgrades.currentSeedBonusPercentage, (seed, cash) => seed + cash ),
				(prestigePoints, bonusPercentage) => BigString.ToString(prestigePoints* (settings.PrestigeProfitMultiplierBasePercentage + bonusPercentage),2) + "%")
				.SubscribeToText(CurrentSeedBonusText).AddTo(this);

		// Same summed seed and cash bonus as the seed-menu total above, without the prestige
		// factor. With a base of 5 and bonuses of 2, this shows 7 before BigString formatting,
		// while the total above shows 10 points × 7 = 70.
		game.CurrentSeedUpgrades.currentSeedBonusPercentage.CombineLatest(game.CurrentCashUpgrades.currentSeedBonusPercentage, (seed, cash) => seed + cash )
																												.Select(bonusPercentage => BigString.ToString(settings.PrestigeProfitMultiplierBasePercentage + bonusPercentage,2) + "%")
																												.SubscribeToText(CurrentBonusPerSeedText).AddTo(this);

		// Builds one upgrade row per plot, keyed by the plot's dictionary key.
		foreach (KeyValuePair<string, GameObject> entry in game.Plots)
		{
			PlotManager pm = entry.Value.GetComponent<PlotManager>();
			MakeUpgradePanelObject(entry.Key, pm );
		}

		// manage in game purchases
		foreach( KeyValuePair<string, IAPItem> itm in IAPs.Items)
		{
			MakeIAPPanelObject(itm.Value);
		}

		foreach( KeyValuePair<string, GemItem> itm in gemShopManager.Items)
		{
			// Below 9 unlocked plots, these two IDs get no regular shop row. SetupGemGachaPacks
			// places them at their own placeholder positions in either case.
			if(game.Player.MostPlotsUnlocked.Value < 9 && ( itm.Value.ProductID == "gemPurchasePack06" ||itm.Value.ProductID == "gemPurchasePack07") )
			{
				// dont show the last two packs cause they are gems only for buying golden seeds
				// they are only shown in the seed menu
			}else{
				MakeGemShopPanelObject(itm.Value);
			}
		}

		// Both calls swap scene placeholders for real banners, so they rely on the placeholder
		// references set in the inspector.
		MakeNewGemOffer();

    SetupGemGachaPacks();
		
		// The farm stays active when a toggle menu is on or when no menu is open. Example: the
		// plant toggle sets both ToggleMenuOn and MenuOpen, and the farm stays visible. OpenMenu
		// on the improvements office sets only MenuOpen, and the farm is hidden.
		ToggleMenuOn
			.CombineLatest(
				MenuOpen.Select(open => !open),
				(a,b) => a || b )
			.Subscribe( active => Farm.SetActive(active))
			.AddTo(this);
		
		// ObserveAdd fires only on additions, so loading existing items plays nothing. Each later
		// purchase plays its clip once.
		game.Player.CashUpgradeItems
			.ObserveAdd()
			.Subscribe(_ => goldUpgradeBoughtClip.Play() )
			.AddTo(this);
		
		game.Player.SeedUpgradeItems
			.ObserveAdd()
			.Subscribe(_ => seedUpgradeBoughtClip.Play() )
			.AddTo(this);
		
		// Reports the main scene as loaded, then starts the SceneStarted trigger.
		arguments.MainLoaded();
		bindSceneStarted();
		
		// debug menu
		if( Debug.isDebugBuild && game.settings.DebugBuild) {
			// Needs both a Unity development build and the game's own DebugBuild setting.
			DebugButton.SetActive(true);
		}
	}
	
	
	

	/// <summary>
	/// Combines three flags and ANDs them with Aggregate starting from true. Example: condition
	/// true, menu toggle off (so true after the Select), UIToggled false gives false. The array
	/// overload of CombineLatest emits only after every source has produced a value.
	/// </summary>
	IObservable<bool> butHideWhenUiToggled( IObservable<bool> obs) {
		return
			Observable.CombineLatest(new[] {
				// the passed condition
				obs,
				// cloud button is only shown when the menu is clsoed
				ToggleMenuOn.Select(isOn => !isOn),
				// we are filtering out ui generated elements as we dont want to hide the treasure box in the office when the
                // player has clicked the button to get rid or non essential HUD items
				UIToggled
			})
			.Select(conditions => conditions.Aggregate(true,(a,b) => a && b));
	}
	
	
	// used for adding gems in shop via plus icon
	public void MakeNewGemOffer()
	{
		// Replaces the placeholder with a live banner. The new banner takes the placeholder's
		// parent and world position, then the field is repointed at it, so the next call replaces
		// this banner in turn.
		GameObject gemOffer = instantiator.Instantiate(GemOfferBanner);
		gemOffer.transform.SetParent(GemOfferPlaceholderPosition.transform.parent,false);
		gemOffer.transform.position = GemOfferPlaceholderPosition.transform.position;
		
		// Fills the banner from whichever offer gemShopManager returns at call time.
		gemOffer.GetComponent<GemMenuItem>().SetupGemItem(gemShopManager.getNewGemOffer());
		
		GemOfferPlaceholderPosition.DestroyAndNotify();
		GemOfferPlaceholderPosition = gemOffer; 
	}

	
  /// <summary>
  /// Each pack is optional: if its product ID is missing from gemShopManager.Items, its placeholder
  /// stays in place untouched.
  /// </summary>
  public void SetupGemGachaPacks()
  {
		GemItem gachaPack;
    if(gemShopManager.Items.TryGetValue ("gemPurchasePack06" , out gachaPack ))
    {
	    GameObject _gachaPack = instantiator.Instantiate(GemItemBanner);
	    _gachaPack.transform.SetParent(GemGachaPackPlaceholderPosition.transform.parent,false);
	    _gachaPack.transform.position = GemGachaPackPlaceholderPosition.transform.position;
	    _gachaPack.GetComponent<GemMenuItem>().SetupGemItem(gachaPack);
			
	    GemGachaPackPlaceholderPosition.DestroyAndNotify();
			GemGachaPackPlaceholderPosition = _gachaPack; 
    }

		GemItem goldenGachaPack;
    if(gemShopManager.Items.TryGetValue ("gemPurchasePack07" , out goldenGachaPack ))
    {
	    GameObject _goldenGachaPack = instantiator.Instantiate(GemItemBanner);
	    _goldenGachaPack.transform.SetParent(GoldenGachaPackPlaceholderPosition.transform.parent,false);
	    _goldenGachaPack.transform.position = GoldenGachaPackPlaceholderPosition.transform.position;
	    _goldenGachaPack.GetComponent<GemMenuItem>().SetupGemItem(goldenGachaPack);

	    GoldenGachaPackPlaceholderPosition.DestroyAndNotify();
			GoldenGachaPackPlaceholderPosition = _goldenGachaPack; 
    }
  }
	
	
	/////////////
// scene
/////////////
	
	void bindSceneStarted(){
		// SceneStarted becomes true when the scene transition finishes or after 5 seconds,
		// whichever comes first. Take(1) keeps it from being set twice. When arguments.Transition
		// is null, the Where filter drops it and only the 5-second timer sets the flag.
		Observable.Return(arguments.Transition)
			.Where(t => t!=null)
			.SelectMany(t => t.OnceFinished()) // of this transition is finished
				.Merge(Observable.Return(TransitionAnimator.states.finished).Delay(TimeSpan.FromSeconds(5))) // or its 5 seconds passed (safety trigger in case the animator is not finished)
				.Take(1) // the first one to fire will do
			.Select(_ => true)
			.Subscribe(_=> game.SceneStarted.Value = true)
			.AddTo(this);
	}
	
	private void SubscribeToRain()
	{
		// Follows every rain on/off change, including the value handed over at subscription.
		game.RainEventOn
			.Subscribe(eventOn => ToggleRainEvent(eventOn))
			.AddTo(this);
		
		// Three labels show the same rain countdown, each refreshed only when the formatted text
		// changes.
		game.Player.RainTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(RainCountdownHUD).AddTo(this);
		
		game.Player.RainTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(RainCountdownMenu).AddTo(this);

		game.Player.RainTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(RainCountdownSuccess).AddTo(this);
	}
	
	/// <summary>
	/// The first subscription reacts only to true. The second uses Skip(1) to drop the value
	/// present at subscription, then reacts only to false, so the completed menu opens when a
	/// running event ends and not because the event is off at load.
	/// </summary>
	private void SubscribeToSun()
	{
		// sun effect starts
		game.SunEventOn
			.Where(isOn => isOn)
			.Subscribe( _ => {
				ToggleSunEvent(true);
				// Audio starts from the SunEventAnim on the start button's parent, which is the
				// same object whose CanvasGroup ToggleSunEvent locks.
				StartSunButton.transform.parent.gameObject.GetComponent<SunEventAnim>().StartAudio();
			})
			.AddTo(this);
		
		// Sun effect ends
		// Open sun effect complete menu
		game.SunEventOn
			.Skip(1)
			.Where(isOn => !isOn)
			.Subscribe(_ => OpenSunCompletedMenu())
			.AddTo(this);
		
		
		// show remaining time in HUD
		game.Player.SunTimer.Select(timer => formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(SunCountdownHUD).AddTo(this);
	}
	
	/// <summary>
	/// Countdown, bonus multiplier and particles show and hide together with the rain event.
	/// </summary>
	private void ToggleRainEvent(bool eventOn)
	{
		RainCountdownHUD.gameObject.SetActive(eventOn);
		RainBonusMultiplier.SetActive(eventOn);
		RainParticles.SetActive(eventOn);
	}
	
	/// <summary>
	/// Setting eventOn to true locks the sun entry, calls ToggleUI(false), which also clears
	/// UIToggled and hides the HUD and ad-driven entries, starts the vignette, shows the sun
	/// countdown and speeds up every plot's ingredient animation.
	/// </summary>
	public void ToggleSunEvent(bool eventOn)
	{
		
		// disable entry button
		StartSunButton.transform.parent.gameObject.GetComponent<CanvasGroup>().interactable = !eventOn;
		
		// disable menus
		ToggleUI(!eventOn);
		
		// The goal banner is touched only before the tutorial is done. Afterwards its state is
		// left as it was.
		if(!TutorialDone.Value)
		{
			PlayerGoalBanner.SetActive(!eventOn);
		}
		
		// toggle vignette
		ToggleVignette(eventOn);
		
		// disable start sun button
		StartSunButton.GetComponentInChildren<Button>().interactable = !eventOn;
		// ClaimSunProfits hides this countdown again when the profits are collected.
		SunCountdownHUD.gameObject.SetActive(eventOn);
		
		// tractors
		foreach (KeyValuePair<string, GameObject> entry in game.Plots)
		{
			PlotManager pm = entry.Value.GetComponent<PlotManager>();
			// Five times normal animation speed while the event runs, 1 otherwise.
			pm.m_ingredientAnim.speed = eventOn ? 5 : 1;
		}
		
		// sun particles
		SunParticles.SetActive(eventOn);
	}
	
	/// <summary>
	/// Sets the button's clickability first, then picks the animation. The exit animation is
	/// skipped when the animator already sits in the hidden state, so an exit from hidden never
	/// replays.
	/// </summary>
	public void ToggleCloudEntryPoint(bool toggle)
	{
		// disable button
		CloudAnimator.gameObject.GetComponent<Button>().interactable = toggle;
			
		// play open animation
		string anim = toggle ? "cloudEntry" : "cloudExit";
		AnimatorStateInfo current = CloudAnimator.GetCurrentAnimatorStateInfo(0);
	
		// Plays unless the animator is hidden and the request is an exit. Example: hidden and
		// asked for entry, it plays; hidden and asked for exit, it does nothing.
		if( (current.fullPathHash != m_cloudHiddenState) || ( (current.fullPathHash == m_cloudHiddenState) && (anim != "cloudExit")))
		{	
			CloudAnimator.Play(anim,-1,0);
		}
		
	}
	
	/// <summary>
	/// Same rule as ToggleCloudEntryPoint, applied to the sun animator and the "sunExit" animation.
	/// </summary>
	public void ToggleSunEntryPoint(bool toggle)
	{
		// disable button
		SunAnimator.gameObject.GetComponentInChildren<Button>().interactable = toggle;
		
		// play open animation
		string anim = toggle ? "sunEntry" : "sunExit";
		AnimatorStateInfo current = SunAnimator.GetCurrentAnimatorStateInfo(0);
		
		if( (current.fullPathHash != m_sunHiddenState ) ||  (( current.fullPathHash == m_sunHiddenState ) && (anim != "sunExit" ))){
			SunAnimator.Play(anim,-1,0);
		}
	}
	
	public void ToggleVignette(bool toggle)
	{
		string anim = toggle ? "plotVignette" : "vignetteExit";
		// Restarts the chosen state from time 0 on layer -1 each call, even if it is already
		// playing.
		VignetteAnimator.Play(anim,-1,0);
	}
	
	// toggles popup with text describing what plant menu does
	public void TogglePlantMenuText(bool toggle)
	{
		PlantMenuActivated.gameObject.SetActive(toggle);
	}
	
	/// <summary>
	/// With toggled true, unlocked plots are hidden and locked plots stay visible with their
	/// inactive color. With false, unlocked plots reappear and locked plots get their current
	/// LockedColor back.
	/// </summary>
	public void TogglePlots(bool toggled) {
		foreach (KeyValuePair<string, GameObject> entry in game.Plots)
        {
            PlotManager pm = entry.Value.GetComponent<PlotManager>();
			
            if (pm.State.Locked.Value)
            {
                pm.LockedPlotButtonRenderer.color = toggled ? pm.LockedInactive : pm.LockedColor.Value;
            }
			else
			{
				pm.gameObject.SetActive(!toggled);
			}
        }		
	}
	
	public void MakeUpgradePanelObject(string name, PlotManager pm)
	{
		// Rows are appended under UpgradePanelTransform in call order and named after the plot
		// key.
		GameObject instantiated = instantiator.Instantiate(UpgradePanelItem);
		instantiated.transform.SetParent(UpgradePanelTransform,false);
		instantiated.name = "upgradeItem_" + name;
		UpgradeManager upgradeMngr = instantiated.transform.FindChild("parent").gameObject.GetComponent<UpgradeManager>();
		upgradeMngr.SetupPanel(pm);
		// Dictionary.Add throws on a repeated name, so each plot key may be registered only once.
		UpgradeMenuItems.Add(name,upgradeMngr);
	}
	
	public void MakeNotificationBannerObject(string st)
	{
		// Creates a banner that lives for 3 seconds. SetAsLastSibling puts the newest one last
		// under NotificationTransform.
		GameObject _instantiated = instantiator.Instantiate(NotificationBanner);
		_instantiated.transform.SetParent(NotificationTransform,false);
		_instantiated.transform.SetAsLastSibling();
		NotificationItem _notificationMngr = _instantiated.GetComponent<NotificationItem>();
		_notificationMngr.SetupNotification( st, null);
		Destroy(_instantiated.gameObject,3f);
	}
	public void MakeShoeboxNotificationBannerObject(string st)
	{
		// Same life cycle as MakeNotificationBannerObject, using the shoebox prefab and component.
		GameObject _instantiated = instantiator.Instantiate(ShoeboxNotificationBanner);
		_instantiated.transform.SetParent(NotificationTransform,false);
		_instantiated.transform.SetAsLastSibling();
		NotificationItemShoebox _notificationMngr = _instantiated.GetComponent<NotificationItemShoebox>();
		_notificationMngr.SetupNotificationShoebox( st, null);
		Destroy(_instantiated.gameObject,3f);
	}
	
	
	public void MakeIAPPanelObject(IAPItem itm)
	{
		// Appends one IAP row under IAPTransform; rows are never removed here.
		GameObject IapObj = instantiator.Instantiate(IAPBanner);
		IapObj.transform.SetParent(IAPTransform,false);
		IapObj.GetComponent<IAPMenuItem>().SetupIAP(itm);
	}
	
	public void MakeGemShopPanelObject(GemItem itm)
	{
		// Appends one gem row under GemItemTransform, in the order Start walks
		// gemShopManager.Items.
		GameObject gemItemObj = instantiator.Instantiate(GemItemBanner);
		gemItemObj.transform.SetParent(GemItemTransform,false);
		gemItemObj.GetComponent<GemMenuItem>().SetupGemItem(itm);
	}
	
	
	public void ShowUpgradeMenuFrom3DTouch() {
		// Opens the plant menu only when nothing is open. It turns the toggle on and runs
		// ToggleUpgradeMenu, which reads PlantToggle.isOn.
		if (!MenuOpen.Value && !UpgradeMenu.activeInHierarchy) {
			PlantToggle.isOn = true;
			ToggleUpgradeMenu();
		}
	}
	
	public void ForceHideUpgradeMenu()
	{
		// Closes only if the upgrade menu is the open one. The toggle is set off first because
		// ToggleUpgradeMenu reads isOn to decide the state.
		if( MenuOpen.Value == true && UpgradeMenu.activeInHierarchy)
		{
			PlantToggle.isOn = false;
			ToggleUpgradeMenu();
		}
	}
	
	public void ForceHideFriendFarmerMenu()
	{
		// Mirror of ForceHideUpgradeMenu for the friend-farmer menu and its toggle.
		if( MenuOpen.Value == true && FriendFarmerMenu.activeInHierarchy)
		{
			FriendFarmerToggle.isOn = false;
			ToggleFriendFarmerMenu();
		}
	}
	
	public void ToggleUpgradeMenu()
	{
		
		// The flag is set by SwitchToggleMenu right before it changes the other toggle's isOn.
		// This call then only clears the flag, so that change does not undo the switch.
		if(!m_ignoreNextToggleMessage)
		{
			bool open = PlantToggle.isOn;
			bool currentlyOpenMenu = FriendFarmerToggle.isOn;

			UpgradeMenu.SetActive(open);
			MenuOpen.Value = open;
			
			TogglePlantMenuText(open);
	
			// If the friend-farmer toggle is off, this opens or closes menu mode as a whole. If it
			// is on, the player is switching menus: menu mode stays on and only the friend-farmer
			// menu is hidden.
			if(!currentlyOpenMenu)
			{
				ToggleMenu(open);
			}else{
				SwitchToggleMenu(true);
			}
		} else {
			m_ignoreNextToggleMessage = false;
		}

	}
	
	public void ToggleFriendFarmerMenu()
	{
		
		if(!m_ignoreNextToggleMessage)
		{
			bool open = FriendFarmerToggle.isOn;
			bool currentlyOpenMenu = PlantToggle.isOn;

			// Pay-day UI exists only once at least one friend farmer is hired. Opening the menu
			// with the timer at exactly 0 also raises the imminent popup.
			if(game.Player.FriendFarmers.Count > 0)
			{
				PayDayButton.SetActive(open);
				if (open)
				{
					if(game.Player.PayDayTimer.Value == 0.0f)
					{
						OpenPayDayImminentMenuOnTopOfFriendFarmers();
					}
				}	
			}	
			FriendFarmerMenu.SetActive(open);
			FriendFarmerBanner.SetActive(open);
			MenuOpen.Value = open;
			
			// Same rule as in ToggleUpgradeMenu: ToggleMenu runs only when the plant toggle was
			// off; otherwise SwitchToggleMenu(false) hides the plant menu.
			if(!currentlyOpenMenu)
			{
				ToggleMenu(open);
			}else{
				SwitchToggleMenu(false);
			}
			
		} else {
			m_ignoreNextToggleMessage = false;
		}

	}

	private void SwitchToggleMenu(bool toPlanting)
	{
		// Set before writing isOn: changing a Unity Toggle's isOn raises its value-changed event,
		// and the flag makes the matching Toggle…Menu call only clear it.
		m_ignoreNextToggleMessage = true;
		if(toPlanting)
		{
			FriendFarmerMenu.SetActive(false);
			FriendFarmerToggle.isOn = false;
			
			if(game.Player.FriendFarmers.Count > 0)
			{
				PayDayButton.SetActive(false);
			}
			
		}else{
			UpgradeMenu.SetActive(false);
			TogglePlantMenuText(false);
			PlantToggle.isOn = false;
		}
	}
	
	private void ToggleMenu(bool toggled)
	{
		// ToggleMenuOn drives the farm visibility and entry-point streams set up in Start. The
		// buttons, plots and vignette switch together with it.
		ToggleMenuOn.Value = toggled;
		firstLevelButtons.SetActive(!toggled);
		TogglePlots(toggled);
		ToggleVignette(toggled);
	}
	
	public void OpenFacebookConnectMenu()
	{
		// do some clean up if the user has checked something... Especially relevant on 3DTouch from the fbmessages pop up to main menu
		if(ToggleMenuOn.Value ) {
			// The toggles are set off before ToggleMenu(false), so both toggles and menu mode end
			// in the closed state.
			PlantToggle.isOn = false;
			FriendFarmerToggle.isOn = false;
			ToggleMenu(false);
		}
		OpenMenu(FacebookConnectMenu);
	}

	//add fromGemPlus = true when called from the gemplus button menu
	public void OpenImprovementsMenu( bool fromGemPlus = false)
	{
		if(fromGemPlus){
			// closeMenus resets FarmImprovementOfficeOpen, so the flag is set below only after
			// this call.
			closeMenus("PlusGemsClicked");
			// do some clean up if the user has checked something... Especially relevant on 3DTouch from the fbmessages pop up to main menu
			if(ToggleMenuOn.Value ) {
				PlantToggle.isOn = false;
				FriendFarmerToggle.isOn = false;
				ToggleMenu(false);
			}
		}
		
		FarmImprovementOfficeOpen.Value = true;
        OpenMenu(m_improvementsMenu);
	}
	
	public void OpenMoreGamesMenu()
	{
		OpenMenu(moreGamesPopup);
    	// The invite panel shows only when the plugin reports the Facebook app as installed.
    	invitePanel.SetActive(FBAppStatusPlugin.FBAppStatus.isFBAppInstalled());
	}
	
	public void StartGachaSequence()
	{
		// In a debug build with SkipGachaBoxSequence set, the method returns before any button is
		// disabled.
		if (game.settings.DebugBuild && game.settings.SkipGachaBoxSequence)
		{
			return;
		}
		GachaboxOpenSequence.SetActive(true);
		// disable pressing other buttons
		m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
		m_PlotsDiscoveredQuestionButton.interactable = false;
		
	}
	
	public void CloseGachaSequence(string exitReason)
	{
		// The exit is published before the sequence closes. The back-button component is enabled
		// again, and the three HUD buttons return to clickable.
		MenuExits.Value = new MenuExit("GachaboxOpenSequence",exitReason);
		// enable android back button again if a sequence was cancelled...
		BackButton.gameObject.GetComponent<AndroidBackButton>().enabled =true;
		GachaboxOpenSequence.SetActive(false);
		// enable pressing other buttons
		m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
		m_PlotsDiscoveredQuestionButton.interactable = true;
	}
	
	
	
	/// <summary>
	/// Besides locking the three buttons, the back button is hidden while loading.
	/// CloseBlockingLoadingPopUp undoes each step.
	/// </summary>
	public void OpenBlockingLoadingPopUp()
	{
		// disable pressing other buttons
		m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
		m_PlotsDiscoveredQuestionButton.interactable = false;
		LoadingPopUp.SetActive(true);
		BackButton.gameObject.SetActive(false);
	}
	
	public void CloseBlockingLoadingPopUp()
	{
		// enable pressing other buttons
		m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
		m_PlotsDiscoveredQuestionButton.interactable = true;
		LoadingPopUp.SetActive(false);
		BackButton.gameObject.SetActive(true);
	}
	
	
	public void OpenGenerationsMenu()
	{
		OpenMenu(m_generationsMenu);
	}
	
	public void OpenReviewMenu()
	{
		OpenMenu(ReviewMenu);
	}
	
	public void OpenUpgradeMenu()
	{		
		// open menu
		OpenMenu(UpgradeMenu);
		// OpenMenu has just hidden toggleButtons; they are shown again so the player can switch
		// between the plant and friend-farmer menus.
		toggleButtons.SetActive(true);
	}
	
	public void OpenFriendFarmerMenu()
	{
		// open Staff properties 
		OpenMenu(FriendFarmerMenu);
		toggleButtons.SetActive(true);
	}
	
	
	public void OpenSeedHelpMenu()
	{
		// Closes everything first, leaves menu mode if the toggles had entered it, then opens the
		// help menu.
		closeMenus("OpenedSeedHelpMenu");
		// do some clean up if the user has checked something... Especially relevant on 3DTouch from the fbmessages pop up to main menu
		if(ToggleMenuOn.Value ) {
			PlantToggle.isOn = false;
			FriendFarmerToggle.isOn = false;
			ToggleMenu(false);
		}
		OpenMenu(SeedHelpMenu);
	}
	
	public void OpenNotEnoughGemsPopup(int price)
	{
		// The popup opens before an offer is chosen. With no IAP items, the method logs and
		// returns, leaving the popup without a new offer.
		OpenPopUpOnTopOfImprovementOffice(NotEnoughGemsPopup);
		
		// Gems still missing, for example price 300 with 50 gems owned gives a deficit of 250.
		BigDouble gemDeficitLeft = new BigDouble((double)price) - game.Player.Gems.Value ;

		IAPItem pickedIAP = null;
		// Starts from the pack with the largest reward; on ties the one met first is kept.
		foreach( KeyValuePair<string, IAPItem> itmValuePair in IAPs.Items)
    	{
			//pick the largest pack
			if(pickedIAP == null || itmValuePair.Value.Reward.RewardAmount > pickedIAP.Reward.RewardAmount ){
				pickedIAP = itmValuePair.Value;
			}
		} 
		
		if(pickedIAP == null )
		{
			Debug.Log("No IAPs found to show in not enough gems window!");
			return;
		}
		
		// go through all the IAPs and pick the smallest amount that is larger than ther player needs in gems
    	foreach( KeyValuePair<string, IAPItem> itmKeyValuePair in IAPs.Items)
    	{				
			// Each item replaces the pick if it is smaller than the current pick and larger than
			// the deficit, so the pick only shrinks. With rewards 100, 500 and 1200 and a deficit
			// of 250, the result is 500. If no pack exceeds the deficit, the largest pack stays.
			BigDouble pickedIAPReward = new BigDouble((double)pickedIAP.Reward.RewardAmount);
			BigDouble checkedIAPReward = new BigDouble((double)itmKeyValuePair.Value.Reward.RewardAmount);
			
			if( checkedIAPReward < pickedIAPReward && checkedIAPReward > gemDeficitLeft ){	
				pickedIAP = itmKeyValuePair.Value;
			}
    	}
		
		// Same placeholder swap as MakeNewGemOffer: each call replaces the previous contextual
		// offer at the same spot.
		GameObject IapObj = instantiator.Instantiate(ContextualIAPOffer);
		IapObj.transform.SetParent(ContextualIAPOfferPlaceholderPosition.transform.parent,false);
		IapObj.transform.position = ContextualIAPOfferPlaceholderPosition.transform.position;
		IapObj.GetComponent<IAPMenuItem>().SetupIAP(pickedIAP);
		
		ContextualIAPOfferPlaceholderPosition.DestroyAndNotify();
		ContextualIAPOfferPlaceholderPosition = IapObj; 
	}
	
	public void CloseNotEnoughGemsPopUp(string exitReason)
	{
		// The exit is published before the popup closes, and closing shows the back button again.
		MenuExits.Value = new MenuExit("notEnoughGemsPopUp",exitReason);
		ClosePopUpOnTopOfImprovementOffice(NotEnoughGemsPopup);
	}
	
	public void OpenDangerousSeedsPopup()
	{
		OpenPopUpOnTopOfImprovementOffice(SeedsWarningPopup);
	}

	// hides confirmation dialog without buying
	public void CloseDangerousSeedsPopup(string exitReason)
	{
		MenuExits.Value = new MenuExit("seedPurchaseConfirmation",exitReason);
		ClosePopUpOnTopOfImprovementOffice(SeedsWarningPopup);

	}
	
	public void OpenCloudMenu()
	{
		// do some clean up if the user has checked something... Especially relevant on 3DTouch from the fbmessages pop up to main menu
		if(ToggleMenuOn.Value ) {
			PlantToggle.isOn = false;
			FriendFarmerToggle.isOn = false;
			ToggleMenu(false);
		}
		// A rain timer above 0 means rain is running, so the in-progress menu opens instead of the
		// entry menu. Only the entry path marks CloudEventShown.
		if( game.Player.RainTimer.Value > 0 ) {
			OpenMenu(m_cloudInProgressMenu);
		} else {
			OpenMenu(m_cloudEntryMenu);
			CloudEventShown.Value = true; 
		}
	}
	
	public void OpenSunMenu()
	{
		OpenMenu(m_sunEntryMenu);
		
		// Marks the sun menu as seen each time it opens.
		SunEventShown.Value = true;
	}

	
	public void OpenPayDayMenu()
	{
		// Shown over the friend-farmer menu; the toggle buttons are hidden until ClosePayDayMenu.
		toggleButtons.SetActive(false);
		m_payDayPopup.SetActive(true);
	}
	
	public void ClosePayDayMenu(string exitReason)
	{
		MenuExits.Value = new MenuExit("payDayPopup",exitReason);
		toggleButtons.SetActive(true);
		m_payDayPopup.SetActive(false);
	}
	
	public void OpenPayDaySuccesfullMenu(string openedFrom)
	{
		// Both pay-day popups are closed first. The MenuExit records which screen led here, with
		// "PayStaffNow" as the reason.
		m_payDayPopup.SetActive(false);
		m_payDayImminentPopup.SetActive(false);

		MenuExits.Value = new MenuExit(openedFrom,"PayStaffNow");
		
		m_payDaySuccesfullPopup.SetActive(true);

		// disable pressing other buttons
		m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
		m_PlotsDiscoveredQuestionButton.interactable = false;
		
	}
	
	public void ClosePayDaySuccesfullMenu(string exitReason)
	{
		MenuExits.Value = new MenuExit("payDayDonePopup",exitReason);
		m_payDaySuccesfullPopup.SetActive(false);

		// The toggle buttons come back only when menu mode is still on, because outside it they
		// are hidden.
		if(ToggleMenuOn.Value)
		{
			toggleButtons.SetActive(true);
		}		
		// enable pressing other buttons
		m_gemPlusButton.interactable = true;
		m_seedQuestionButton.interactable = true;
		m_PlotsDiscoveredQuestionButton.interactable = true;
	}
	
	public void OpenPayDayImminentMenuFromStartUp()
	{
		// disable pressing other buttons
		m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
		m_PlotsDiscoveredQuestionButton.interactable = false;
		
		m_payDayImminentPopup.SetActive(true);	
	}
	
	public void OpenPayDayImminentMenuOnTopOfFriendFarmers()
	{
		// disable pressing other buttons
		m_gemPlusButton.interactable = false;
		m_seedQuestionButton.interactable = false;
		m_PlotsDiscoveredQuestionButton.interactable = false;
		
		m_payDayImminentPopup.SetActive(true);
		toggleButtons.SetActive(false);
	}
	
	public void ClosePayDayImminentMenu(string exitReason)
	{
		MenuExits.Value = new MenuExit("payDayImminentPopup",exitReason);
		// Both branches restore the buttons and close the popup. Only the menu-mode branch shows
		// the toggle buttons again, matching what OpenPayDayImminentMenuOnTopOfFriendFarmers hid.
		if(ToggleMenuOn.Value)
		{
			// enable pressing other buttons
			m_gemPlusButton.interactable = true;
			m_seedQuestionButton.interactable = true;
			m_PlotsDiscoveredQuestionButton.interactable = true;
			
			m_payDayImminentPopup.SetActive(false);
			toggleButtons.SetActive(true);
		}else{
			// enable pressing other buttons
			m_gemPlusButton.interactable = true;
			m_seedQuestionButton.interactable = true;
			m_PlotsDiscoveredQuestionButton.interactable = true;
			
			m_payDayImminentPopup.SetActive(false);
		}
	}
	
	public void OpenThanksPopupMenu()
	{
		OpenPopUpOnTopOfImprovementOffice(ThanksPopup);
	}
	
	public void CloseThanksPopupMenu(string exitReason)
	{
		MenuExits.Value = new MenuExit("gemPurchaseThankYou",exitReason);
		ClosePopUpOnTopOfImprovementOffice(ThanksPopup);
	}
	
	public void OpenSunCompletedMenu()
	{
		// The profit text is written before the menu opens. The back button is then hidden, so the
		// menu is left through ClaimSunProfits.
		SunCollectedProfitText.text = BigString.ToString(game.SunEventProfit,2);
		OpenMenu(m_sunEventSuccessfull);
		BackButton.gameObject.SetActive(false);
	}
	
	public void ClaimSunProfits()
	{
		// Closes the menus first, hides the HUD countdown, collects the funds, then plays the exit
		// animation directly, bypassing ToggleSunEntryPoint.
		closeMenus("SunProfitsClaimed");
		// hide sun timer
		SunCountdownHUD.gameObject.SetActive(false);
		game.ClaimSunEventFunds();
		
		// play sun exit animation
		SunAnimator.Play("sunFinished",-1,0);
	}

	public void OpenPopUpOnTopOfImprovementOffice(GameObject popup)
	{
		// Hiding the back button blocks leaving the office while the popup is up. The close method
		// below shows it again.
		popup.SetActive(true);
		BackButton.gameObject.SetActive(false);
	}
	
	public void ClosePopUpOnTopOfImprovementOffice(GameObject popup)
	{
		BackButton.gameObject.SetActive(true);
		popup.SetActive(false);
	}
    
    public void OpenWelcomeBackPopUp()
    {
        WelcomeBackPopup.SetActive(true);
        // Counts as an open menu, so the farm hides and a back press goes to CloseAndroidQuitMenu,
        // until CloseWelcomeBackPopup clears the flag.
        MenuOpen.Value = true;

        // disable pressing other buttons
        m_gemPlusButton.interactable = false;
        m_seedQuestionButton.interactable = false;
        m_PlotsDiscoveredQuestionButton.interactable = false;
    }
    
    public void CloseWelcomeBackPopup(string exitReason)
    {
        MenuExits.Value = new MenuExit("welcomeBackPopup",exitReason);
        MenuOpen.Value = false;
        WelcomeBackPopup.SetActive(false);

        // enable pressing other buttons
        m_gemPlusButton.interactable = true;
        m_seedQuestionButton.interactable = true;
        m_PlotsDiscoveredQuestionButton.interactable = true;
    }


	/////////////////////
	//// android back button sequence
	////////////////////
	
	public void OpenAndroidQuitMenu()
	{
		// When MenuOpen is already true, the back press goes to CloseAndroidQuitMenu, which clears
		// MenuOpen and hides the quit menu. A second back press while the quit menu shows
		// therefore closes it.
		if(MenuOpen.Value) {
			CloseAndroidQuitMenu("backButton");
			return;
		} 
		
		AndroidQuitMenu.SetActive(true);
		MenuOpen.Value = true;
	}
	
	public void CloseAndroidQuitMenu(string exitReason)
	{
		MenuOpen.Value = false;
		MenuExits.Value = new MenuExit("androidQuitPopup",exitReason);
		AndroidQuitMenu.SetActive(false);
	}
	
	public void QuitApplicationFromAndroidQuitMenu()
	{
		// The save and the local notifications run before Application.Quit ends the app.
		saveload.Save(game.Player, "app_quit", "saveGame.idl");
		notifications.SetLocalNotifications();
		Application.Quit();
	}

	
	private void ShowAdSkippedPopUp() {
		// Opened only by the AdsFailed subscription in Start. The public close method hides it.
		adSkipped.SetActive(true);
	}
	public void CloseAdSkippedPopUp() {
		adSkipped.SetActive(false);
	}
	private void ShowAdFailedPopUp() {
		adFailed.SetActive(true);
	}
	public void CloseAdFailedPopUp() {
		adFailed.SetActive(false);
	}
	public void ShowAdNoInternetPopUp() {
		adNoInternet.SetActive(true);
	}
	public void CloseAdNoInternetPopUp() {
		adNoInternet.SetActive(false);
	}
	public void ShowAdNotAvailable() {
		adNotAvailable.SetActive(true);
	}
	public void CloseAdNotAvailable() {
		adNotAvailable.SetActive(false);
	}
	
	// use this function to open a menu -----------
	public void OpenMenu(GameObject menu){
		// Every menu opened here swaps the first-level and toggle buttons for the back button and
		// sets MenuOpen. closeMenus reverses each of these steps.
		ToggleButtons(false);
		BackButton.gameObject.SetActive(true);
		menu.SetActive(true);
		MenuOpen.Value = true;
	}
	// use this function to close all menus -----------
	public void closeMenus(string reasonForExit){
		// Only children active at call time publish a MenuExit, named after the child GameObject.
		// Every child is then deactivated.
		foreach (Transform child in menus.transform) {
			if( child.gameObject.activeInHierarchy)
			{
				MenuExits.Value = new MenuExit(child.gameObject.name,reasonForExit);
			}
			child.gameObject.SetActive(false);
		}
		
		UpgradeMenu.SetActive(false);
		FriendFarmerMenu.SetActive(false);
		FriendFarmerBanner.SetActive(false);
	
		ToggleButtons(true);
		BackButton.gameObject.SetActive(false);
		TogglePlots(false);
		// ToggleMenuOn is not reset here; callers that may be in menu mode call ToggleMenu(false)
		// themselves.
		MenuOpen.Value = false;
		FarmImprovementOfficeOpen.Value = false;
	}
   
   public void clickObject(string objectClicked){
	   // SetValueAndForceNotify pushes the value even when it equals the previous one.
	   ObjectClicks.SetValueAndForceNotify(objectClicked);
   }

	public void ToggleButtons(bool toggle)  
	{
		// Shows or hides the first-level and toggle buttons together.
		firstLevelButtons.SetActive(toggle);
		toggleButtons.SetActive(toggle);
    }
    
    public void ToggleHUDItems(bool toggle)
    {
        // ShowPlotDiscStateOffice is not touched here, but it still hides when ToggleUI clears
        // UIToggled, through ShowHudItem.
        ShowCoins.Value = toggle;
		ShowGems.Value = toggle;
		ShowSeeds.Value = toggle;
		ShowPlotDiscState.Value = toggle;
		ShowPlayerXP.Value = toggle;
    }
    
    /// <summary>
    /// Clearing UIToggled hides the HUD items wired through ShowHudItem and fails the entry-point
    /// conditions from butHideWhenUiToggled.
    /// </summary>
    public void ToggleUI(bool toggle) {
        ToggleHUDItems(toggle);
        ToggleButtons(toggle);
        UIToggled.Value = toggle;
    }

	public string formatSeconds(float seconds)
	{
		// Builds a compact countdown with a trailing space. 3725 gives "1h 2m 5s ", 3600 gives "1h
		// 0m 0s ", and 45 gives "45s ". Minutes appear whenever hours do. A negative input such as
		// -5 yields "0s ", because the hour cast truncates toward 0 and Mathf.Max clamps the
		// seconds.
		TimeSpan ts = TimeSpan.FromSeconds(seconds);
		
		int ts_hours = (int)ts.TotalHours;
		string hours = ts_hours > 0 ? string.Format("{0}h ", ts_hours) : string.Empty;
		string min = (ts_hours > 0 || ts.Minutes > 0) ? string.Format("{0}m ", ts.Minutes) : string.Empty;	
		string sec = Mathf.Max(0, ts.Seconds) + "s ";
		return hours + min + sec;
	}
	
	public void OpenDebugMenuIfDebug() {
		// Opens the debug menu only when the settings flag is on; OpenDebugMenu below skips the
		// check and resets the text.
		if(settings.DebugBuild) {
			OpenMenu(m_debugMenu);
		}
	}
	
	public void OpenDebugMenu() {
		OpenMenu(m_debugMenu);
		m_debugText.text = "Debug Menu";
	}
	
	public void UpdateDebugMessage(string msg) {
		// Replaces the whole debug text; messages are not appended.
		m_debugText.text = msg;		
	}
	
}
