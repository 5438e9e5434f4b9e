// The two scenes, built with the game's classes where its code looks for them; the animator tables
// stand in for the missing animation assets.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static Inspector;

public static class Scenes
{
    public static void LoadingScene()
    {
        Root(typeof(InitializerInstaller));
        GameObject loading = Obj("loadingManager", (Transform)null, typeof(loadingManager));
        loadingManager manager = loading.GetComponent<loadingManager>();
        manager.ProgressBar = Obj("ProgressBar", loading, typeof(Slider)).GetComponent<Slider>();
        manager.ProgressBar.maxValue = 100;
        manager.SplashAnimator = Obj("splash", loading, typeof(Animator)).GetComponent<Animator>();
        manager.SplashAnimator.AddTransition("Start", "Base Layer.Hidden");
        manager.GameSplashAnimator = Obj("gameSplash", loading, typeof(Animator)).GetComponent<Animator>();
        manager.GameSplashAnimator.Play("Base Layer.gameSplashIdle");
        manager.GameSplashAnimator.gameObject.SetActive(false);
        GameObject.Instantiate(Resources.Load("loadingScreenCanvas")).name = "loadingScreenCanvas";
        Fill(EngineHost.SceneRoots());
    }

    public static void MainScene()
    {
        Root(typeof(DependencyInstaller));
        Obj("Main Camera", (Transform)null, typeof(Camera), typeof(FPSGraphC)).tag = "MainCamera";
        Obj("UI Camera", (Transform)null, typeof(Camera));
        Obj("GameManager", (Transform)null, typeof(GameManager));
        GameObject farm = Obj("Farm", (Transform)null);
        Obj("Plots", farm);
        Obj("FarmTextCanvas", (Transform)null);
        GameObject content = Obj("content", Obj("notification", (Transform)null));
        Obj("coinIcon", (Transform)null, typeof(Animator));

        GameObject tractor = Obj("tractor", (Transform)null, typeof(Animator), typeof(TractorAnimator));
        tractor.GetComponent<Animator>().AddTransition("TractorSeedEntry", "Base Layer.TractorSeedEntry", "AnimationStartEvent");
        tractor.GetComponent<TractorAnimator>().CollectParticles = Prefabs.Slerp;
        HarvestManager harvest = Obj("HarvestManager", (Transform)null, typeof(HarvestManager)).GetComponent<HarvestManager>();
        harvest.TractorAnimator = tractor.GetComponent<Animator>();
        GachaBoxManager gacha = Obj("GachaBoxManager", (Transform)null, typeof(GachaBoxManager)).GetComponent<GachaBoxManager>();
        gacha.CardPrefab = Prefabs.Card;
        gacha.ShoeBoxSlerp = Prefabs.Slerp;

        GameObject hud = Obj("HUD", (Transform)null, typeof(UIManager));
        UIManager ui = hud.GetComponent<UIManager>();
        ui.Farm = farm;
        ui.NotificationTransform = content.transform;
        ui.m_playerMoneyText = Obj("moneyText", Obj("money", hud), typeof(Text)).GetComponent<Text>();
        ui.m_playerGemText = Obj("gemText", Obj("gems", hud), typeof(Text)).GetComponent<Text>();
        ui.m_playerPrestigeText = Obj("seedText", Obj("seeds", hud), typeof(Text)).GetComponent<Text>();
        ui.m_playerPlotDiscoveryText = Obj("plotsText", Obj("plotsDiscovered", hud), typeof(Text)).GetComponent<Text>();
        GameObject sun = Obj("sunStartButton", hud, typeof(Animator), typeof(SunEventAnim), typeof(CanvasGroup));
        ui.SunAnimator = sun.GetComponent<Animator>();
        ui.SunAnimator.AddTransition("sunFinished", null, "AnimationStartEvent");
        ui.SunAnimator.AddTransition("sunFinished", null, "AnimationEndEvent", 2.5f);
        ui.StartSunButton = Obj("StartSunButton", sun, typeof(Button));
        ui.CloudAnimator = Obj("cloud", hud, typeof(Animator), typeof(Button)).GetComponent<Animator>();
        // The device's back key: the back button while a menu shows it, else (with the first-level buttons) the quit menu.
        ui.firstLevelButtons = Obj("firstLevelButtons", hud);
        Wire(Obj("QuitKey", ui.firstLevelButtons, typeof(Button), typeof(AndroidBackButton)), ui, "OpenAndroidQuitMenu");
        ui.BackButton = Obj("BackButton", hud, typeof(Button), typeof(AndroidBackButton)).GetComponent<Button>();
        Wire(ui.BackButton.gameObject, ui, "closeMenus", "backButton");
        GameObject pools = Obj("objectPools", hud);
        foreach (string pool in new[] { "coins", "harvestParticles", "shoeBoxAnim", "shoeBoxCollectables" }) Obj(pool, pools);
        ui.menus = Obj("menus", hud);
        ui.SeedsWarningPopup = Obj("seedPurchaseConfirmation", ui.menus, typeof(DangerousSeedsPopupMgr));
        ui.m_debugMenu = Obj("debugMenu", ui.menus, typeof(DebugMenuManager));
        Dropdown languages = Obj("LanguageDropdown", ui.m_debugMenu, typeof(Dropdown)).GetComponent<Dropdown>();
        foreach (string language in new[] { "English", "German", "Default" }) languages.options.Add(new Dropdown.OptionData(language));
        languages.captionText = Obj("Label", languages.gameObject, typeof(Text)).GetComponent<Text>();
        languages.RefreshShownValue();
        ui.m_debugMenu.GetComponent<DebugMenuManager>().LanguageDropdown = languages;
        ui.UpgradePanelItem = Prefabs.UpgradePanelItem;
        ui.NotificationBanner = Prefabs.NotificationBanner;
        ui.ShoeboxNotificationBanner = Prefabs.ShoeboxNotificationBanner;
        ui.IAPBanner = ui.ContextualIAPOffer = Prefabs.IAPBanner;
        ui.GemItemBanner = ui.GemOfferBanner = Prefabs.GemItemBanner;
        ui.LevelUpEffect = Prefabs.LevelUpEffect;

        GameObject tutorial = Obj("TutorialManager", (Transform)null, typeof(TutorialManager));
        tutorial.GetComponent<TutorialManager>().Goal = Obj("Goal", tutorial, typeof(Animator));
        Obj("WelcomeBackManager", (Transform)null, typeof(WelcomeBackManager));
        GameObject improvements = Obj("ImprovementManager", (Transform)null, typeof(ImprovementManager));
        improvements.GetComponent<ImprovementManager>().CashUpgradeItem = Prefabs.CashUpgradeItem;
        improvements.GetComponent<ImprovementManager>().GoogleAchievementsButton = Obj("GoogleAchievementsButton", improvements, typeof(Button));
        improvements.GetComponent<ImprovementManager>().ImprovementOffice = ui.m_improvementsMenu = Obj("m_improvementsMenu", ui.menus);
        Obj("FarmMasteryManager", (Transform)null, typeof(FarmMasteryManager)).GetComponent<FarmMasteryManager>().CardPrefab = Prefabs.Card;
        Obj("RudolfManager", (Transform)null, typeof(RudolfManager));
        GameObject friends = Obj("FriendFarmerManager", (Transform)null, typeof(FriendFarmerManager));
        friends.GetComponent<FriendFarmerManager>().FriendFarmerPanelItem = Prefabs.FriendFarmerPanelItem;
        GameObject character = Obj("CharacterAnimator", friends, typeof(Animator), typeof(FriendFarmerCharacter));
        friends.GetComponent<FriendFarmerManager>().CharacterAnimator = character.GetComponent<Animator>();
        character.GetComponent<FriendFarmerCharacter>().HeartParticle = Prefabs.Slerp;
        GoldenItemManager golden = Obj("GoldenItemManager", (Transform)null, typeof(GoldenItemManager)).GetComponent<GoldenItemManager>();
        GameObject notifications = Obj("EnableNotificationsManager", (Transform)null, typeof(EnableNotificationsManager));
        notifications.GetComponent<EnableNotificationsManager>().RainAdWatchedSlider = Obj("RainAdWatchedSlider", notifications, typeof(Scrollbar));
        notifications.GetComponent<EnableNotificationsManager>().AskForNotifcationsPopupSlider = Obj("AskForNotifcationsPopupSlider", notifications, typeof(Scrollbar));
        Obj("ReviewPopupManager", (Transform)null, typeof(ReviewPopupManager));
        SettingsMenuManager settings = Obj("SettingsMenuManager", (Transform)null, typeof(SettingsMenuManager)).GetComponent<SettingsMenuManager>();
        Obj("FacebookManager", (Transform)null, typeof(FacebookManager), typeof(OpenFacebook));
        Fill(EngineHost.SceneRoots());
        foreach (DynamicAudioSource music in new[] { ui.bgMusic, sun.GetComponent<SunEventAnim>().BackgroundMusic, harvest.m_backgroundAudio })
            music.isMusic = true;
        settings.versionText.key = "Main.Settings.Version.Text";
        // The popups the game opens with OpenMenu and leaves to closeMenus are under HUD/menus.
        EnableNotificationsManager asker = notifications.GetComponent<EnableNotificationsManager>();
        foreach (GameObject menu in new[] { ui.m_sunEventSuccessfull, ui.m_sunEntryMenu, ui.m_cloudEntryMenu, ui.m_cloudInProgressMenu,
            ui.m_generationsMenu, ui.moreGamesPopup, ui.FacebookConnectMenu, ui.SeedHelpMenu, ui.ReviewMenu, asker.AskForNotificationsPopup, asker.RainAdWatchedPopup })
            menu.transform.SetParent(ui.menus.transform, false);
        // Popups and effects the game opens only with SetActive(true), the menus and the golden items are closed in the scene.
        foreach (GameObject hidden in new[] { ui.adSkipped, ui.adFailed, ui.adNoInternet, ui.adNotAvailable,
            ui.NotEnoughGemsPopup, ui.ThanksPopup, ui.LoadingPopUp, ui.WelcomeBackPopup, harvest.HarvestDoneMenu, harvest.HarvestMenuButton,
            harvest.HarvestParticles, harvest.HarvestEventTexts, harvest.HarvestEndEventAnimation, ui.GachaboxOpenSequence, ui.PayDayButton,
            ui.m_payDayPopup, ui.m_payDayImminentPopup, ui.m_payDaySuccesfullPopup, ui.AndroidQuitMenu, ui.BackButton.gameObject,
            golden.m_goldenDoghouse, golden.m_goldenTractor, golden.m_goldenOuthouse, golden.m_goldenBird, golden.m_goldenBoat, golden.m_goldenSickle }
            .Concat(ui.menus.transform.Cast<Transform>().Select(t => t.gameObject)))
            hidden.SetActive(false);
    }

    // The scene's first object: the Zenject composition root (its first component) with the installer.
    static void Root(Type installerType)
    {
        GameObject root = Obj("Root", (Transform)null, typeof(SceneCompositionRoot), installerType);
        AbstractDependencyInstaller installer = (AbstractDependencyInstaller)root.GetComponent(installerType);
        root.GetComponent<SceneCompositionRoot>().Installers = new MonoInstaller[] { installer };
        // The audio loader knows the one clip name the blank sound components have.
        installer.Loader = new DefaultAudioLoader { Clips = new[] { new NamedClip() } };
    }
}
