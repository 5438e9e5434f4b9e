/*
 * Sends gameplay, purchase, ad, social and session analytics to Flurry, Omniata, Facebook and
 * Adjust, and keeps the player counters those reports rely on. Zenject injects the services and
 * then calls Initialize. Initialize starts a Flurry session once per process and subscribes to the
 * game's reactive streams. Each subscription turns an emitted value into a trackEvent call, which
 * fills in shared parameters and sends the event to every backend. SessionStarted and HarvestDone
 * reset per-session and per-harvest counters on the player object, which addGlobalParameters later
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Analytics;
using Big;
using UniRx;
using com.adjust.sdk;
using Zenject;
using OmniataSDK;


public class AnalyticsService : IInitializable
{
	[Inject("Root")]
	private GameObject root;
	
	[Inject]
	private FacebookService FBService;	
	[Inject]
	GachaService gachaService;
	[Inject]
	OmniataChannels omChannels;
    [Inject]
    BaseData Data;
	[Inject]
	GameService game;
	[Inject]
	IAPService IAPs;
	[Inject]
	AdService Ads;
	/// <summary>
	/// Minimum gap, in seconds since the last save, before a resume counts as a new session. It is
	/// picked from the debug or live setting in Initialize.
	/// </summary>
	int m_secsBetweenSessions;

	HarvestManager m_hm;
	GachaBoxManager m_gm;
	
	/// <summary>
	/// Static, so it outlives this instance. A second Initialize in the same process skips the
	/// Flurry start and the immediate SessionStarted, and the resume stream in
	/// subscribeToObservables fires a session instead.
	/// </summary>
	public static bool flurryInitialized = false;
	
	public void Initialize ()
	{
		// GameObject.Find needs objects with these exact names in the scene when Initialize runs.
		// Otherwise GetComponent is called on null and initialization stops before any
		// subscription is made.
		m_hm = GameObject.Find("HarvestManager").GetComponent<HarvestManager>();
		m_gm = GameObject.Find("GachaBoxManager").GetComponent<GachaBoxManager>();
		
		m_secsBetweenSessions = game.settings.DebugBuild ? game.settings.secsBetweenSessionsDEBUG : game.settings.secsBetweenSessionsLIVE;
		
		if ( !flurryInitialized ) {
			Flurry.Instance.LogUserID( Data.playerId );
			Flurry.Instance.LogAppVersion( Application.version );
			Flurry.Instance.StartSession(game.settings.FlurryIosApiKey, game.settings.FlurryAndroidApiKey);
			// Runs before subscribeToObservables, so on a first install the SessionNumber == 0
			// branch sets InstallTime before the subscription code checks it.
			SessionStarted();
		}
		subscribeToObservables();
		flurryInitialized = true;
	}

	/// <summary>
	/// The caller's dictionary is changed in place. Flurry parameters are added before the Flurry
	/// call and global parameters after it, and Omniata receives the dictionary after both.
	/// Dictionary.Add throws on a duplicate key, so callers must not pass any key these helpers
	/// add. FBParam becomes the Facebook event's value; the gem streams pass the numerator of the
	/// amount.
	/// </summary>
	public void trackEvent(string key, Dictionary<string, string> parameters, float FBParam = 0) {
		this.addFlurryParameters(parameters);
		Flurry.Instance.LogEvent( key, parameters );
		this.addGlobalParameters( parameters );
		Omniata.Instance.TrackOm( key, parameters );
		if ( Facebook.Unity.FB.IsInitialized ) {
			var FBParams = new Dictionary<string,object>();
			// Facebook gets only the harvest count, as fb_level, alongside the event name.
			FBParams["fb_level"] = game.Player.HarvestsDone.Value.ToString();
			Facebook.Unity.FB.LogAppEvent( key, FBParam, FBParams );
		}
	}
	
	void addFlurryParameters(Dictionary<string, string> p) { 	
		p.Add("Purchases", game.Player.PurchasesMade.ToString() );
		p.Add("Logged_FB", FBService.IsLoggedToFacebook.Value.ToString());
		p.Add("Harvests_Done", game.Player.HarvestsDone.Value.ToString());
		
	}
	
	/// <summary>
	/// Most large quantities are sent as their base-10 exponent clamped at 0, which gives an order
	/// of magnitude. For example, money with exponent 12 is reported as "12", and a negative
	/// exponent is reported as "0".
	/// </summary>
	void addGlobalParameters(Dictionary<string, string> p) { 
		p.Add("Player_Level", game.PlayerXp.PlayerLevel.Value.ToString() );		
		p.Add("Friends_Invited", game.Player.InvitesSent.ToString() );		
		p.Add("FTUE_Stage", game.Player.PlayerGoalStep.ToString() );		
		p.Add("Session_Earnings", Mathf.Max((float)game.Player.SessionEarnings.exponent, 0f).ToString());
		p.Add("Harvest_Earnings", Mathf.Max((float)game.Player.GenerationLifeTimeEarnings.Value.exponent, 0f).ToString());
		p.Add("Lifetime_Earnings", Mathf.Max((float)game.Player.LifetimeEarnings.Value.exponent, 0f).ToString());
		p.Add("Current_Money", Mathf.Max((float)game.Player.Money.Value.exponent, 0f).ToString());
		p.Add("Current_Seeds", Mathf.Max((float)game.Player.PrestigePoints.Value.exponent, 0f).ToString());
		p.Add("Cumulative_Seeds", Mathf.Max((float)game.Player.CumulativePrestigePoints.exponent, 0f).ToString()); 
		p.Add("Session_Taps", game.Player.TapsInSession.ToString() ); 
		p.Add("Harvest_Taps", game.Player.TapsInHarvest.ToString() );
		p.Add("Lifetime_Taps", game.Player.TapsInLifetime.ToString() ); 
		p.Add("Current_Gems", bigDoubleToLongString(game.Player.Gems.Value) ); 
		p.Add("Cumulative_Gems", bigDoubleToLongString( game.Player.CumulativeGems) );
		p.Add("Cash_Upgrades", game.Player.CashUpgradeItems.Count.ToString() ); 
		p.Add("Seed_Upgrades", game.Player.SeedUpgradeItems.Count.ToString() );
		p.Add("Current_Plots_Unlocked", game.UnlockedPlots.Count.ToString() ); 
		p.Add("Most_Plots_Unlocked", game.Player.MostPlotsUnlocked.Value.ToString() );
		int plotLvCounter = 0;
		// Sums each unlocked plot's production amount, truncating each one to int, into one level
		// total.
		foreach (PlotManager pm in game.UnlockedPlots) { plotLvCounter += (int)pm.State.ProductionAmount.Value; }
		p.Add("Plot_Levels", plotLvCounter.ToString() ); 
		// A nonzero rain timer means the cloud boost is running.
		p.Add("Cloud_Active", game.Player.RainTimer.Value == 0 ? "false" : "true" );

		p.Add("Online", (Application.internetReachability != NetworkReachability.NotReachable).ToString()  ); 
		p.Add("Sound", game.Player.SoundsOn.ToString()  );
		p.Add("Music", game.Player.MusicOn.ToString()  );
		
		p.Add("Session_Number", game.Player.SessionNumber.Value.ToString()  );
		p.Add("App_Version", Application.version  );
		p.Add("Days_Retained", game.Player.DaysRetained.ToString()  ); 
		// Whole minutes since the current session started, computed from UnbiasedTime ticks.
		p.Add("Minutes_In_Session", ((int)new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.LastSessionStart).TotalMinutes).ToString() );
		// When no harvest minutes have been carried over, the value is measured from the last
		// harvest. Otherwise it is minutes in this session plus the carried minutes. For example,
		// MinutesSinceHarvest 30 and 15 minutes into the session give 45.
		p.Add("Minutes_In_Harvest", game.Player.MinutesSinceHarvest == 0 ? ((int)new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.LastHarvestTime).TotalMinutes).ToString() : (((int)new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.LastSessionStart).TotalMinutes) + game.Player.MinutesSinceHarvest).ToString() );
		// Stored lifetime minutes plus the minutes of the current session. The hours value below
		// is this total divided by 60, rounded down.
		long totalMinutes = game.Player.MinutesInGame + ((int)new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.LastSessionStart).TotalMinutes);
		p.Add("Minutes_In_Lifetime", totalMinutes.ToString() );  
		p.Add("Hours_In_Lifetime", ((int)(totalMinutes / 60)).ToString() ); 
		p.Add("Ads_Session", game.Player.AdsInSession.ToString() );
		p.Add("Ads_Harvest", game.Player.AdsInHarvest.ToString() );
		p.Add("Ads_Lifetime", game.Player.AdsInLifetime.ToString() );
		// A null friends list is reported as -1, which keeps it apart from a real count of zero.
		if( FBService.GetFriendsPlayingGame() == null ) {
			p.Add("Friends_Playing", "-1" );
		} else {
			p.Add("Friends_Playing", FBService.GetFriendsPlayingGame().Count.ToString() );
		}
		p.Add("Friend_Farmers", game.Player.FriendFarmers.Count.ToString() );
		p.Add("Review_State", game.Player.ReviewState.Value.ToString() );
		p.Add("Has_Reviewed", game.Player.HasReviewed.Value.ToString() );
		p.Add("Notifications_Decided", game.Player.NotificationDecision.Value.ToString() );
		p.Add("Collection_Level", gachaService.CurrentCollectionLevel.ToString() );
		p.Add("Platinum_Level", gachaService.CurrentPlatinumLevel.ToString() );
		p.Add("Collection_Progress", gachaService.CurrentLevelIngredients.Value.ToString() );
		p.Add("Unopened_Gacha", game.Player.UnopenedNormalGachaBoxes.Value.ToString() );
		if( Application.genuineCheckAvailable ) {
			p.Add( "AppGenuine", Application.genuine.ToString() );
		}
		
	}
	
	void subscribeToObservables()
	{
		// Seeds the timestamps if they are still unset, so that later minute and day differences
		// start from now and not from tick zero.
		if( game.Player.InstallTime == 0 ) {
			game.Player.LastHarvestTime = UnbiasedTime.Instance.Now().Ticks;
			game.Player.LastSessionStart = UnbiasedTime.Instance.Now().Ticks;
			game.Player.InstallTime = UnbiasedTime.Instance.Now().Ticks;
		}
		// Keeps LTEDigits at the highest lifetime-earnings exponent seen. It only ever rises, and
		// each rise triggers the New_LTE_Digit event below.
		game.Player.LifetimeEarnings
			.Where(lte => game.Player.LTEDigits.Value < (int)lte.exponent)
			.Subscribe(lte => game.Player.LTEDigits.Value = (int)lte.exponent)
			.AddTo(root);
		
		// Every change in a plot's friend-farmer count is counted as one sent invite.
		foreach( var plot in game.Plots ) {
			plot.Value.GetComponent<PlotManager>().State.FriendFarmers.ObserveCountChanged()
				.Subscribe(_ => { game.Player.InvitesSent++; })
				.AddTo(root);
		}
		FBService.FBAppInviteSuccess.Skip(1)
			.Subscribe(_ => { game.Player.InvitesSent++; })
			.AddTo(root);
		
		// In UniRx a reactive property pushes its current value on subscribe, so Skip(1) limits
		// these events to real changes after startup.
		game.Player.PlayerGoalStep
			.Skip(1)
			.Subscribe(goal => { trackEvent( "FTUE_Stage_Started", new Dictionary<string, string>(){{ "Stage_Started", goal.ToString() }}); })
			.AddTo(root);
		game.Player.LTEDigits
			.Skip(1)
			.Subscribe(_ => { trackEvent( "New_LTE_Digit", new Dictionary<string, string>()); })
			.AddTo(root);
		game.PlayerXp.PlayerLevel
			.Skip(1)
			.Subscribe(_ => { trackEvent( "Level_Up", new Dictionary<string, string>()); })
			.AddTo(root);
		game.seedsFromPrestige
			.Where(seeds => seeds > 0)
			.Subscribe(seeds => {HarvestDone(seeds);})
			.AddTo(root);
		// Assumes the newest unlocked plot is the last one in the list. Counts of zero are
		// filtered out so the index is never -1.
		game.UnlockedPlots.ObserveCountChanged()
			.Where( count => count > 0 )
			.Select( count => game.UnlockedPlots[count-1] )
			.Subscribe(plotManager => {
				// FirstTime is evaluated before MostPlotsUnlocked is raised. For example, Most 3
				// and count 4 give "True", and Most then becomes 4. Relocking and unlocking back
				// to 4 later gives "False".
				trackEvent( "Plot_Unlocked", new Dictionary<string, string>(){{ "PlotID", game.UnlockedPlots.Count.ToString() }, { "PlotType", plotManager.Data.Name }, { "FirstTime", (game.Player.MostPlotsUnlocked.Value < game.UnlockedPlots.Count).ToString() } });
				game.Player.MostPlotsUnlocked.Value = Math.Max(game.UnlockedPlots.Count, game.Player.MostPlotsUnlocked.Value);
			}).AddTo(root);
		
		game.Income.Where(fundsGained => fundsGained.currency == GameService.CurrencyType.gem)
			.Subscribe(fundsGained => { trackEvent( "Gem_Income", fundsGained.asDictionary(), (float)fundsGained.funds.numerator ); })
			.AddTo(root);
		game.Spend.Where(fundsSpent => fundsSpent.currency == GameService.CurrencyType.gem)
			.Subscribe(fundsSpent => { trackEvent( "Gem_Spend", fundsSpent.asDictionary(), (float)fundsSpent.price.numerator ); })
			.AddTo(root);

		IAPs.IAPStarted.Subscribe( iapStarted => { trackEvent("IAP_Started", iapStarted.asDictionary() ); } ).AddTo(root);
		IAPs.IAPNotCompleted.Subscribe( iapNotComplete => { trackEvent("IAP_Not_Complete", iapNotComplete.asDictionary()); } ).AddTo(root);
		IAPs.IAPCompleted.Subscribe( iapComplete => { logPurchaseEvent(iapComplete); } ).AddTo(root);
		IAPs.IAPTransactionStateChanged.Subscribe( stateChange => { trackEvent("IAP_State_Change", stateChange.asDictionary()); } ).AddTo(root);
		
		game.UI.MenuExits.Subscribe( dialogClosed => { trackEvent("Dialog_Closed", dialogClosed.asDictionary()); } ).AddTo(root);
		
		Ads.AdStarted.Subscribe( adStarted => { trackEvent("Ad_Started", adStarted.asDictionary()); } ).AddTo(root);
		Ads.AdsFailed.Subscribe( adFailed => { trackEvent("Ad_Failed", adFailed.asDictionary()); } ).AddTo(root);
		// Harvest ad failures carry no network data, so the placement is fixed to tractor and the
		// network is reported as "None".
		m_hm.HarvestAdFailed.Subscribe( adFailed => { trackEvent("Ad_Failed", new Dictionary<string, string>(){{ "Placement", AdPlacement.tractor.ToString() }, { "Network", "None" }, { "Result", adFailed.ToString() }}); } ).AddTo(root);
		Ads.AdsWatched.Subscribe( adWatched => { trackEvent("Ad_Watched", adWatched.asDictionary() ); } ).AddTo(root);

		game.Player.UnlockedAchievementIDs
			.ObserveCountChanged()
			.Where( count => count > 0 )
			.Select( count => game.Player.UnlockedAchievementIDs[count-1] )
			.Subscribe( id => { trackEvent("Achievement_Unlocked", new Dictionary<string, string>(){{ "Achievement_Name", id.ToString() }}); } ).AddTo(root);

		// The value "none" is excluded and not reported as a login click.
		FBService.LoginLocation
			.Skip(1).Where(loc => loc.CompareTo("none") != 0)
			.Subscribe( location => { trackEvent("FB_Login_Clicked", new Dictionary<string, string>(){{ "Login_Location", location }}); } ).AddTo(root);
		FBService.IsLoggedToFacebook.Skip(1)
			.Subscribe( success => { trackEvent("FB_Login_Callback", new Dictionary<string, string>(){{ "FB_Login_Success", success.ToString() }}); } ).AddTo(root);
		foreach( var plot in game.Plots ) {
			plot.Value.GetComponent<PlotManager>().State.FriendFarmers.ObserveCountChanged()
				.Subscribe( _ => { trackEvent("Friend_Invited", new Dictionary<string, string>(){{ "Invite_Type", "FB_Request" }}); } ).AddTo(root);
		}
		FBService.FBAppInviteSuccess.Skip(1)
			.Subscribe( response => { trackEvent("Friend_Invited", new Dictionary<string, string>(){{ "Invite_Type", "FB_AppInvite" }, { "Response", response }}); } ).AddTo(root);
		FBService.FBAppInviteCallback.Skip(1)
			.Subscribe( response => { trackEvent("Friend_InviteCallback", new Dictionary<string, string>(){{ "Response", response }}); } ).AddTo(root);
		FBService.FBAppInviteAttempt.Skip(1)
			.Subscribe( type => { trackEvent("Friend_InviteAttempt", new Dictionary<string, string>(){{ "Invite_Type", type }}); } ).AddTo(root);


		// The first element covers start-up. On the first Initialize, flurryInitialized is still
		// false, so Return(true) is filtered out because SessionStarted already ran. On a later
		// Initialize, Return(false) passes. After that, each resume (pause == false) starts a
		// session only if enough time has passed since the last save. For example, with a limit of
		// 1800 seconds, a save 40 minutes ago (2400 s) qualifies.
		Observable.Return(!flurryInitialized)
			.Concat(Observable.EveryApplicationPause())
			.Where(p => !p)
			.Where(_ => new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.LastSaved).TotalSeconds >= m_secsBetweenSessions)
			.Subscribe(_ => SessionStarted()).AddTo(root);

		game.UI.ObjectClicks.Skip(1)
			.Subscribe( objectClicked => { trackEvent("Object_Tapped", new Dictionary<string,string>(){{ "Object_Tapped", objectClicked }}); } ).AddTo(root);

		m_gm.NewGachaBoxes
			.Subscribe( newBox => { trackEvent("GachaBoxGained", newBox.asDictionary()); } ).AddTo(root);
		gachaService.AddedPieces
			.Subscribe( added => { trackEvent("NewPuzzlePiece", added.asDictionary()); } ).AddTo(root);
		gachaService.DuplicatePieces
			.Subscribe( dup => { trackEvent("DuplicatePieces", dup.asDictionary()); } ).AddTo(root);
		gachaService.CurrentCollectionLevel.Skip(1)
			.Subscribe( level => { trackEvent("NewCollectionLevel", new Dictionary<string, string>(){{ "New_Collection_level", level.ToString() }}); } ).AddTo(root);
		gachaService.CurrentPlatinumLevel.Skip(1)
			.Subscribe( level => { trackEvent("NewPlatinumLevel", new Dictionary<string, string>(){{ "New_Plat_level", level.ToString() }}); } ).AddTo(root);
		// Subscribes per card for the cards present now. Cards added later are not observed.
		game.Player.CardDatas.ToList().ForEach ( card => {
			card.CardLevels.Skip(1)
				.Subscribe( lvl => { trackEvent("PuzzleUpgrade", new Dictionary<string, string>(){{ "Puzz_Level", lvl.ToString() }, { "Crop_Name", card.IngredientName }}); } ).AddTo(root);
		} );

		// The Adjust events below use fixed event tokens and repeat the ad, harvest and invite
		// triggers above, without extra parameters.
		Ads.AdsWatched.Subscribe( adWatched => { com.adjust.sdk.Adjust.trackEvent( new com.adjust.sdk.AdjustEvent("ADJUST_AD_WATCHED_TOKEN") ); } ).AddTo(root);
		game.seedsFromPrestige
			.Where(seeds => seeds > 0)
			.Subscribe(seeds => { com.adjust.sdk.Adjust.trackEvent( new com.adjust.sdk.AdjustEvent("ADJUST_HARVEST_TOKEN") ); })
			.AddTo(root);
		foreach( var plot in game.Plots ) {
			plot.Value.GetComponent<PlotManager>().State.FriendFarmers.ObserveCountChanged()
				.Subscribe( _ => { com.adjust.sdk.Adjust.trackEvent( new com.adjust.sdk.AdjustEvent("ADJUST_INVITE_TOKEN") ); } ).AddTo(root);
		}
		FBService.FBAppInviteSuccess.Skip(1)
			.Subscribe( response => { com.adjust.sdk.Adjust.trackEvent( new com.adjust.sdk.AdjustEvent("ADJUST_INVITE_TOKEN") ); } ).AddTo(root);
	}

	/// <summary>
	/// Order matters here. Minute totals are carried forward from LastSaved and LastSessionStart
	/// before LastSessionStart is reset, and the events are sent before the session counters are
	/// cleared and SessionNumber is incremented.
	/// </summary>
	void SessionStarted()
	{
		int DaysSinceInstall = (int)(new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.InstallTime)).TotalDays;
		int DaysSinceLastSession = (int)(new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.LastSaved)).TotalDays;
		// Hours is the hour component and not the total. A gap of 26 hours gives
		// DaysSinceLastSession 1 and HoursSinceLastSession 2.
		int HoursSinceLastSession = (new TimeSpan(UnbiasedTime.Instance.Now().Ticks - game.Player.LastSaved)).Hours;
		// Clamped at 0 in case LastSaved is earlier than LastSessionStart.
		int MinutesInLastSession = System.Math.Max(0, (int)(new TimeSpan(game.Player.LastSaved - game.Player.LastSessionStart)).TotalMinutes);
		
		// First session ever. It sends the Omniata alias with the advertising and device IDs,
		// using "not found" as the fallback, and resets every timer and counter to now or zero. It
		// then sends New_User and a day-0 Retained_Day directly, because the day check below would
		// not fire when both values are 0.
		if( game.Player.SessionNumber.Value == 0 ) {
			string google = attributionId();
			string android = AndroidDeviceID.GetID(); if (android==null) { android="not found"; }
			Omniata.Instance.TrackOm( "om_alias", new Dictionary<string, string>(){{ "api_key", omChannels.getOmniataAPIKey() }, { "uid", game.Player.playerId }, { "om_google_aid", google }, { "om_android_id", android }} );
			
			game.Player.InstallTime = UnbiasedTime.Instance.Now().Ticks;
			DaysSinceInstall = 0;
			DaysSinceLastSession = 0;
			HoursSinceLastSession = 0;
			game.Player.TapsInSession = 0;
			game.Player.AdsInSession = 0;
			game.Player.MinutesSinceHarvest = 0;
			game.Player.MinutesInGame = 0;
			game.Player.SessionEarnings = 0;
			game.Player.LastSessionStart = UnbiasedTime.Instance.Now().Ticks;
			game.Player.LastHarvestTime = UnbiasedTime.Instance.Now().Ticks;
			game.Player.DaysRetained.Value = 0;
			
			trackEvent("New_User", new Dictionary<string,string>());
			trackEvent("Retained_Day", new Dictionary<string,string>(){{ "DaysSinceLastSession", 0.ToString() }, {"HoursSinceLastSession", 0.ToString() }, {"Day", 0.ToString() }});
			MinutesInLastSession = 0;
		}
		game.Player.MinutesInGame += MinutesInLastSession;
		// Adds only the part of the last session that came after the last harvest. For example, a
		// 50-minute session whose harvest was 20 minutes before the save adds 20.
		game.Player.MinutesSinceHarvest += Mathf.Min(MinutesInLastSession, (int)System.Math.Abs((new TimeSpan(game.Player.LastSaved - game.Player.LastHarvestTime)).TotalMinutes));
		game.Player.LastSessionStart = UnbiasedTime.Instance.Now().Ticks;
		// Sends Retained_Day once per new whole day since install. For example, 3.5 days since
		// install with DaysRetained at 2 sets DaysRetained to 3 and reports Day 3.
		if( DaysSinceInstall > game.Player.DaysRetained.Value) {
			game.Player.DaysRetained.Value = DaysSinceInstall;
			trackEvent("Retained_Day", new Dictionary<string,string>(){{ "DaysSinceLastSession", DaysSinceLastSession.ToString() }, {"HoursSinceLastSession", HoursSinceLastSession.ToString() }, { "Day", game.Player.DaysRetained.Value.ToString() }});
		}
		trackEvent("Session_Started", new Dictionary<string,string>(){{ "LastSavedBy", game.Player.LastSavedBy}, {"DaysSinceLastSession", DaysSinceLastSession.ToString() }, {"HoursSinceLastSession", HoursSinceLastSession.ToString() }});
		game.Player.TapsInSession = 0;
		game.Player.AdsInSession = 0;
		game.Player.SessionEarnings = 0;		
		game.Player.SessionNumber.Value++;
	}
	
	/// <summary>
	/// Any exception or null from the ad-ID lookup becomes "not found", so the alias call always
	/// gets a string.
	/// </summary>
	string attributionId() {
		string attributeId = null;
		try{ attributeId = AttributionID.GetAdId(); } catch (Exception) { }
		return attributeId==null ? "not found" : attributeId;
	}
	

	/// <summary>
	/// Sends one completed purchase three ways: to trackEvent, to Adjust with revenue and receipt,
	/// and to Omniata revenue with added device fields. Missing keys fall back to "0.0" or "NA",
	/// and a price that fails to parse stays at 0.0.
	/// </summary>
	void logPurchaseEvent(IAPTransactionState iapComplete) {
		game.Player.PurchasesMade++;
		trackEvent("IAP_Complete", iapComplete.asDictionary());
		// A second dictionary is requested here because trackEvent has already added its
		// parameters to the one passed to it.
		var purchaseParams = iapComplete.asDictionary();
		var receiptIDParams = iapComplete.receiptIDasDictionary();
		string price = purchaseParams.ContainsKey("Price") ? purchaseParams["Price"] : "0.0"; 
		double priceValue = 0.0; double.TryParse(price, out priceValue);
		string currencyCode = purchaseParams.ContainsKey("CurrencyCode") ? purchaseParams["CurrencyCode"] : "NA";
		string transactionID = purchaseParams.ContainsKey("TransactionID") ? purchaseParams["TransactionID"] : "NA";
		string receiptID = receiptIDParams.ContainsKey("ReceiptID") ? receiptIDParams["ReceiptID"] : "NA"; 
	    var evt = new AdjustEvent("ADJUST_PURCHASE_TOKEN");                     
        evt.setRevenue(priceValue, currencyCode);    
        evt.setReceipt(receiptID, transactionID);                         
        Adjust.trackEvent(evt);
		

		purchaseParams.Add("om_platform", Application.platform.ToString());
		purchaseParams.Add("om_device", SystemInfo.deviceModel.ToString());
		purchaseParams.Add("om_os_version", SystemInfo.operatingSystem.ToString());
		Omniata.Instance.TrackOmRevenue(priceValue, currencyCode, purchaseParams );
	}
	
	/// <summary>
	/// Runs only when a harvest yields a positive number of seeds. Plot rates are reported before
	/// the harvest counters and the harvest start time are reset.
	/// </summary>
	void HarvestDone(BigDouble seeds) {
		trackEvent("Harvest_Done", new Dictionary<string, string>(){
			{ "GainedSeedsNumerator",  Mathf.Max((float)seeds.numerator, 0f).ToString() },         
			{ "GainedSeedsExponent", Mathf.Max((float)seeds.exponent, 0f).ToString() },
		});
		trackPlotEarnings();
		game.Player.TapsInHarvest = 0;
		game.Player.AdsInHarvest = 0;
		game.Player.LastHarvestTime = UnbiasedTime.Instance.Now().Ticks;
		game.Player.MinutesSinceHarvest = 0;
	}
	
	void trackPlotEarnings () {
		Dictionary<string, string> p = new Dictionary<string, string> ();
		foreach( var plot in game.Plots ) {
			PlotManager pm = plot.Value.GetComponent<PlotManager>();
			// Profit at the current production level divided by the ingredient ready time gives a
			// per-second rate, and only its exponent is reported.
			BigDouble extraExpPerSec = pm.profit( pm.State.ProductionAmount.Value ) / pm.IngredientReadyTime.Value; 
			string exponentText = extraExpPerSec.exponent>0 ? extraExpPerSec.exponent.ToString() : "0";
			// Plots without a farmer report "0" whatever their rate.
			if( !pm.State.Farmer.Value ) { exponentText = "0"; }
			p.Add( pm.name + "ExpPerSec", exponentText );
		}
		trackEvent("PlotExpsOnHarvest", p);
	}
	
	/// <summary>
	/// Expands the mantissa and exponent into a plain number through float. For example, numerator
	/// 1.5 with exponent 3 gives 1500. A numerator of zero or less returns "0".
	/// </summary>
	string bigDoubleToLongString (BigDouble input) {
		long exp = input.exponent;
		double num = input.numerator;
		if(num <= 0) { return "0"; }
		return ((float)num * Mathf.Pow(10, exp)).ToString();
	}
}
