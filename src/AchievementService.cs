/*
 * Turns game progress into platform achievements. BindSubscribers watches player level, farmer
 * count, lowest planted, upgrade and plot counts, harvests and lifetime earnings. For each change,
 * CheckForAchievements adds to the player's UnlockedAchievementIDs every achievements-TSV row
 * whose type matches and whose criteria the value meets. Once the platform returns loaded
 * achievements, unlocked IDs not yet marked reported are sent, and from then on each ID appended
 * to the unlocked list is reported as it arrives. Reports are dropped while the local user is not
 * authenticated.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using UniRx;
using Big;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementService : IInitializable
{
    [Inject]
    private GameService game;

    [Inject("Root")]
    private GameObject root;

    /// <summary>
    /// Kept in step with the platform's authenticated flag by the 250 ms poll in BindSubscribers,
    /// and also set directly on successful sign-in and on Logout.
    /// </summary>
    public ReactiveProperty<bool> LoggedIn = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Filled only from achievements the platform has loaded, keyed by id; a repeated id keeps its
    /// first entry.
    /// </summary>
    public Dictionary<string, IAchievement> Achievements;
    public List<BootAchievement> Items;

    /// <summary>
    /// IDs the platform already shows as done; StartCheckingForAchievements sends only unlocked IDs
    /// missing from this list.
    /// </summary>
    private List<string> reportedAchievementIDs = new List<string>();
    private bool m_shouldTryAgain = true;

    /// <summary>
    /// Reads the str value of each element of a JSON array in order; a null object gives an empty
    /// list.
    /// </summary>
    public static List<string> JSONToAchievementIDs(JSONObject obj) {
        List<string> ids = new List<string>();

        if (obj != null) {
            for (int i = 0; i < obj.Count; i++) {
                ids.Add(obj[i].str);
            }
        }

        return ids;
    }

    public void Initialize() {
        Debuggable.debug(this, "Initialising AchievementService.");
        Achievements = new Dictionary<string, IAchievement>();
        Items = new List<BootAchievement>();

        // parse must run before BindSubscribers, because subscriptions such as
        // ObserveCountChanged(true) emit at once and CheckForAchievements scans Items.
        parse();
        BindSubscribers();
        
        Auth();
    }

    public void Auth() {
        if (game.settings.DebugBuild) {
            PlayGamesPlatform.DebugLogEnabled = true;
        }

        // Subscribed ahead of the sign-in subscription so that, on the same first scene-start
        // emission, the Play Games platform is activated before Authenticate is called.
        game.SceneStarted.Take(1).Subscribe(_ => {
            PlayGamesPlatform.Activate();
        }).AddTo(root);

        // Waits for the first scene start on which ShouldTryAuthFromBoot holds, then signs in
        // once; later scene starts do nothing here.
        game.SceneStarted
            .Where(_ => ShouldTryAuthFromBoot())
            .Take(1)
            .Subscribe(_ => {
                Debuggable.debug(this, "Authenticating to " + Social.Active + ".");
                Social.localUser.Authenticate(ProcessAuthentication);
            }).AddTo(root);
    }

    /// <summary>
    /// Sign-in is tried if the player granted permission or the asked-version marker is "none". A
    /// failed sign-in stores the app version as the marker, so with permission false the next boot
    /// returns false and no prompt is shown.
    /// </summary>
    bool ShouldTryAuthFromBoot() {
        bool allow           = game.Player.AchievementServicePermissionState;
        string versionPrompt = game.Player.AchievementPermissionAskedVersion;
        bool cancelled       = versionPrompt == "none";

        return allow || cancelled;
    }

    void parse() {
        // Skip(1) drops the header row; column 2 holds the platform achievement id and column 0
        // the text parsed into type and criteria.
        var data = TSVParser.parser.parseResource("achievements").Skip(1);

        var achievements = data.Select(line => {
            return new BootAchievement(
                achievementId: line[2],
                data: AchievementData.parseAchievement(line[0])
            );
        });

        Items = achievements.ToList();
    }

    /// <summary>
    /// On success it stores permission and resets the marker to "none" so later boots sign in
    /// again; loading continues in ProcessLoadedAchievementsGooglePlay.
    /// </summary>
    public void ProcessAuthentication(bool success) {
        if (success) {
            Debuggable.debug(this, "Authenticated to " + Social.Active + ". Checking achievements.");
            LoggedIn.Value = true;

            Social.LoadAchievements(ProcessLoadedAchievementsGooglePlay);

            game.Player.AchievementServicePermissionState = true;
            game.Player.AchievementPermissionAskedVersion  = "none";
        } else {
            Debuggable.debug(this, "Failed to authenticate to " + Social.Active);
            game.Player.AchievementPermissionAskedVersion  = Application.version;
        }
    }

            
    void ProcessLoadedAchievementsGooglePlay(IAchievement[] achievements) {
        foreach (IAchievement achi in achievements) {
            // Only achievements the platform marks completed count as reported, so an incomplete
            // one whose id is unlocked locally is sent again.
            if (achi.completed && !reportedAchievementIDs.Contains(achi.id)) {
                reportedAchievementIDs.Add(achi.id);
            }

            if (!Achievements.ContainsKey(achi.id)) {
                Achievements.Add(achi.id, achi);
            }
        }

        StartCheckingForAchievements();
    }

    /// <summary>
    /// Every loaded achievement is treated as reported whether or not it is completed, and each TSV
    /// row missing from the loaded set gets a new achievement object created locally.
    /// </summary>
    void ProcessLoadedAchievementsIOS(IAchievement[] achievements) {
        foreach (IAchievement achi in achievements) {
            if (!reportedAchievementIDs.Contains(achi.id)) {
                reportedAchievementIDs.Add(achi.id);
            }

            if (!Achievements.ContainsKey(achi.id)) {
                Achievements.Add(achi.id, achi);
            }
        }
            
        foreach (BootAchievement achi in Items) {
            if (!Achievements.ContainsKey(achi.id)) {
                IAchievement newAchi = Social.CreateAchievement();
                newAchi.id = achi.id;
                Debuggable.debug(this, "created achi " + achi.id);
                Achievements.Add(newAchi.id, newAchi);
            }
        }

        StartCheckingForAchievements();
    }

    void StartCheckingForAchievements() {
        // Except works against IDs the platform has marked, so an unlocked ID whose earlier report
        // failed or was dropped while signed out is sent again.
        IEnumerable<string> needsReporting  = game.Player.UnlockedAchievementIDs.Except(reportedAchievementIDs);

        foreach (string id in needsReporting) {
            AchievementData data = getAchievementData(id);

            // IDs with no matching TSV row are passed over.
            if (data != null) {
                Debuggable.debug(this, "Found achievement ID " +
                    id + ", " + data.AchiType + "_" + data.Criteria +
                    ", which is unlocked but has not been reported succesfully.");
                ReportProgress(id);
            }
        }

        // Relies on new unlocks being appended at the end: when the count rises from 4 to 5, the
        // element at index 4 is reported. A count of 0, as after ResetAchievements, is filtered
        // out.
        game.Player.UnlockedAchievementIDs
            .ObserveCountChanged()
            .Where(count => count > 0)
            .Select(count => game.Player.UnlockedAchievementIDs[count - 1])
            .Do(id =>
                Debuggable.debug(this, "Unlocked achievement: " + id))
            .Subscribe(id => ReportProgress(id))
            .AddTo(root);
    }

    void BindSubscribers() {
        game.PlayerXp.PlayerLevel.Subscribe(level => {
            CheckForAchievements(AchievementType.playerLevel, level);
        }).AddTo(root);

        // Counts below 1 are ignored, so a zero farmer count never triggers a check.
        game.FarmerCount.Where(count => count >= 1).Subscribe(count => {
            CheckForAchievements(AchievementType.unlockFarmer, count);
        }).AddTo(root);

        game.LowestPlanted.Subscribe(count => {
            CheckForAchievements(AchievementType.plantToAll, count);
        }).AddTo(root);

        // ObserveCountChanged(true) also emits the current count on subscription, so existing
        // upgrades and plots are checked at once.
        game.Player.CashUpgradeItems.ObserveCountChanged(true).Subscribe(count => {
            CheckForAchievements(AchievementType.goldUpgrade, count);
        }).AddTo(root);

        game.Player.SeedUpgradeItems.ObserveCountChanged(true).Subscribe(count => {
            CheckForAchievements(AchievementType.seedUpgrade, count);
        }).AddTo(root);

        game.UnlockedPlots.ObserveCountChanged(true).Subscribe(count => {
            CheckForAchievements(AchievementType.unlockPlot, count);
        }).AddTo(root);

        game.Player.HarvestsDone.Subscribe(count => {
            CheckForAchievements(AchievementType.harvest, count);
        }).AddTo(root);

        game.Player.GenerationLifeTimeEarnings.Subscribe(count => {
            CheckForAchievements(AchievementType.farmEarnings, count);
        }).AddTo(root);

       // Polls every 250 ms; DistinctUntilChanged writes LoggedIn only when the authenticated
       // state flips, including sign-outs made outside this service.
       Observable.Interval(TimeSpan.FromMilliseconds(250))
            .Select(_ => Social.localUser.authenticated)
            .DistinctUntilChanged()
            .Subscribe(loggedIn => LoggedIn.Value = loggedIn).AddTo(root);
    }

    /// <summary>
    /// For a row with Criteria 10, a value of 12 unlocks it and 9 does not. The Contains check
    /// keeps each id in the unlocked list only once, so repeated emissions add nothing.
    /// </summary>
    public void CheckForAchievements(AchievementType t, BigDouble value) {
        foreach (BootAchievement achi in Items) {
            if (achi.Data.AchiType == t && value >= achi.Data.Criteria) {
                if (!(game.Player.UnlockedAchievementIDs.Contains(achi.id))) {
                    game.Player.UnlockedAchievementIDs.Add(achi.id);
                }
            }
        }
    }

    /// <summary>
    /// Reports full completion (100.0); when signed out the call is dropped and the id is tried
    /// again on the next StartCheckingForAchievements.
    /// </summary>
    public void ReportProgress(string id) {
        if(!Social.localUser.authenticated) {
            return;
        }

        Social.ReportProgress(id, 100.0, ProcessReportProgress);
    }

    void ProcessReportProgress(bool success) {
        if (success) {
            Debuggable.debug(this, "Achievement reported succesfully");
        } else {
            Debuggable.debug(this, "Failed to report achievement.");
        }
    }

    /// <summary>
    /// Linear search over Items that returns the first match, or null when no row has that id.
    /// </summary>
    public AchievementData getAchievementData(string id) {
        foreach (BootAchievement achi in Items) {
            if (achi.id == id) {
                return achi.Data;
            }
        }
        return null;
    }
    public void ShowLeaderboard() {
        Social.ShowLeaderboardUI();
    }

    /// <summary>
    /// When signed out, it resets permission and sets the marker to "none", then starts sign-in
    /// instead of showing the UI; the UI is not opened when that sign-in completes.
    /// </summary>
    public void ShowAchievementsUI() {
        if (!Social.localUser.authenticated) {
            game.Player.AchievementServicePermissionState = false;
            game.Player.AchievementPermissionAskedVersion = "none";
            Social.localUser.Authenticate(ProcessAuthentication);
            return;
        }

        Social.ShowAchievementsUI();
    }

    /// <summary>
    /// Clears stored permission; ShouldTryAuthFromBoot still signs in at the next boot while the
    /// marker is "none".
    /// </summary>
    public void Logout() {
        PlayGamesPlatform.Instance.SignOut();
        game.Player.AchievementServicePermissionState = false;
        LoggedIn.Value = false;
    }

    public void ResetAchievements() {
        // Only the local unlocked list is cleared; achievements already reported to the platform
        // are left as they are.
        game.Player.UnlockedAchievementIDs.Clear();
    }

    /// <summary>
    /// Asks Android's GoogleApiAvailability through JNI and returns true only when the status is 0;
    /// the using declarations release the Java handles when the method returns.
    /// </summary>
    public bool IsPlayServicesAvailable() {
        using AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        using AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        
        using AndroidJavaClass GoogleApiAvailability = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
        using AndroidJavaObject gaa = GoogleApiAvailability.CallStatic<AndroidJavaObject>("getInstance");
        
        int status = gaa.Call<int>("isGooglePlayServicesAvailable", currentActivity);
        
        return status == 0;
    }
}

/// <summary>
/// Pairs a platform achievement id with the type and criteria parsed from one TSV row.
/// </summary>
public class BootAchievement {
    public string id;
    public AchievementData Data;

    public BootAchievement(string achievementId, AchievementData data) {
        id = achievementId;
        Data = data;
    }
}
