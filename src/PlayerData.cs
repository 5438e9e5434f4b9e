/*
 * Holds what the game keeps about one player. BaseData has identity, save bookkeeping and sound
 * settings, and PlayerData adds progress, currencies, upgrades, timers and analytics counters.
 * Most values are wrapped in ReactiveProperty or ReactiveCollection so other code can subscribe to
 * changes, while the plain fields change without notice. The constructors set the starting state
 * of a new player, and a private helper computes the device's time-zone offset from unbiased time.
 */
using System;
using System.Collections.Generic;
using Big;
using UniRx;
using UnityEngine;
using JetBrains.Annotations;

/// basedata contains the player id, data version, language, save info and sound settings

/// playerdata will only be accessed by game and IO to make save/load easier
public class BaseData
{
    public string playerId;
    public long dataVersion;
    public string Language;
    public long LastSaved;
    public string LastSavedBy;
    public long InstallTime;

    public ReactiveProperty<bool> SoundsOn;
    public ReactiveProperty<bool> MusicOn;
    public ReactiveProperty<int> SessionNumber;


    public BaseData()
    {
        // Every constructor call makes a fresh GUID string, so no two new instances share an ID.
        playerId = Guid.NewGuid().ToString();

        dataVersion = 0;
        // Language starts as null, not an empty string.
        Language = null;
        LastSaved = 0;

        LastSavedBy = string.Empty;
        InstallTime = 0;
        SoundsOn = new ReactiveProperty<bool>(true);
        MusicOn = new ReactiveProperty<bool>(true);
        SessionNumber = new ReactiveProperty<int>(0);
    }
}

public class PlayerData : BaseData
{
    /// <summary>
    /// A new player starts at Pending.
    /// </summary>
    public enum ReviewStates
    {
        Pending,
        Reviewing,
        Reviewed,
        NeedsImprovement,
    }

    //this timeStamp is local device time
    public long LastHarvestTime;
    public long LastSessionStart;
    public long MinutesSinceHarvest;
    public long MinutesInGame;
    
    [UsedImplicitly]
    public bool SaveLoaded;

    public ReactiveProperty<BigDouble> CoinGachaPrice;

    public ReactiveProperty<int> UnopenedNormalGachaBoxes;

    /// <summary>
    /// Starts at 1. GemMenuItem treats 1 as no bonus and shows 0 in the pack text.
    /// </summary>
    public ReactiveProperty<int> gemBonusMultiplier;

    // STATS STUFF
    public ReactiveProperty<int> HarvestsDone;
    public ReactiveProperty<int> MostPlotsUnlocked;

    //Experience, this gets a visual flow, and resets on prestige levelup
    public ReactiveProperty<float> Experience;

    //Prestige points, you get more of these every prestige, this also resets
    public ReactiveProperty<BigDouble> PrestigePoints;
    /// <summary>
    /// CumulativePrestigePoints, SessionEarnings and CumulativeGems are plain BigDouble fields, so
    /// nothing is notified when they change.
    /// </summary>
    public BigDouble CumulativePrestigePoints;

    //Lifetime earnings per generation
    public ReactiveProperty<BigDouble> GenerationLifeTimeEarnings;

    //Money (ya that is what it is)
    public ReactiveProperty<BigDouble> Money;

    public BigDouble SessionEarnings;
    public ReactiveProperty<BigDouble> LifetimeEarnings;
    public ReactiveProperty<int> LTEDigits;

    //Gems, expensive, and limited in availability, for a reason
    public ReactiveProperty<BigDouble> Gems;
    public BigDouble CumulativeGems;

    //PLOT STUFF
    public Dictionary<string, PlotState> FarmState;
    public ReactiveCollection<CardData> CardDatas;
    /// <summary>
    /// This is the same collection type that CurrentCashUpgrades and CurrentSeedUpgrades observe.
    /// Their totals update on adds and removes, not on edits to an item.
    /// </summary>
    public ReactiveCollection<UpgradeItem> CashUpgradeItems;
    public ReactiveCollection<UpgradeItem> SeedUpgradeItems;
    public ReactiveCollection<string> UnlockedAchievementIDs;
    /// <summary>
    /// GemMenuItem checks this list at Start and watches it for additions, and hides an item's
    /// badge when its world-object name appears.
    /// </summary>
    public ReactiveCollection<string> UnlockedGoldenItemIDs;

    //social stuff
    public string FBId;
    public Dictionary<string, FriendFarmer> FriendFarmers;

    //timers for ads
    public ReactiveProperty<float> RainTimer;

    public ReactiveProperty<float> SunTimer;
    public ReactiveProperty<float> FixHarvestTimer;

    //timers for events
    public ReactiveProperty<float> PayDayTimer;

    public ReactiveProperty<float> RudolfTimer;

    /// <summary>
    /// GameManager.Start clears this flag, saves, and then shows the harvest-end event.
    /// </summary>
    public bool ShowHarvestEndEvent;

    public ReactiveCollection<AdHistory> AdsWatched;


    //These save over time, for analytics
    public int AdsInSession;
    /// <summary>
    /// Counters for ads, taps, purchases and invites start at zero. As plain ints they are not
    /// observable.
    /// </summary>
    public int AdsInHarvest;
    public int AdsInLifetime;

    public int TapsInSession;
    public int TapsInHarvest;
    public int TapsInLifetime;

    public int PurchasesMade;
    public int InvitesSent;

    public ReactiveProperty<int> DaysRetained; //a day is 24hrs after your first launch, it increments throughout, and does not include your install day!!!!!!
    public ReactiveProperty<ReviewStates> ReviewState;
    /// <summary>
    /// Starts as the text "none" rather than null, as AchievementPermissionAskedVersion does.
    /// </summary>
    public string LastVersionReviewed;

    public ReactiveProperty<bool> HasReviewed; // Deprecated - analytics only
    public ReactiveProperty<bool> NotificationDecision;

    //PlayerGoal
    public ReactiveProperty<int> PlayerGoalStep;

    //current plots, used for plot variation
    public List<string> CurrentPlotNames;

    //Rotating farmers
    public List<string> NonDefaultPlotsDiscoveredThisSeason;

    //achievements
    [UsedImplicitly] // just because it doesn't have any more references to that field, still has to exist for backwards compatibility
    public bool AchievementServicePermissionState;

    public string AchievementPermissionAskedVersion;

    /// <summary>
    /// Most fields start at zero, empty or false. The exceptions are gemBonusMultiplier at 1,
    /// PayDayTimer and PlayerGoalStep at -1, ReviewState at Pending, and the two version strings at
    /// "none".
    /// </summary>
    public PlayerData()
    {
        LastHarvestTime = 0;
        LastSessionStart = 0;
        MinutesSinceHarvest = 0;
        MinutesInGame = 0;
        SaveLoaded = false;


        CoinGachaPrice = new ReactiveProperty<BigDouble>(0);

        UnopenedNormalGachaBoxes = new ReactiveProperty<int>(0);

        gemBonusMultiplier = new ReactiveProperty<int>(1);

        HarvestsDone = new ReactiveProperty<int>(0);
        MostPlotsUnlocked = new ReactiveProperty<int>(0);

        Experience = new ReactiveProperty<float>(0);
        PrestigePoints = new ReactiveProperty<BigDouble>(0);
        CumulativePrestigePoints = new BigDouble(0);

        Money = new ReactiveProperty<BigDouble>(0);

        Gems = new ReactiveProperty<BigDouble>(0);

        CumulativeGems = new BigDouble(0);

        GenerationLifeTimeEarnings = new ReactiveProperty<BigDouble>(0);

        SessionEarnings = new BigDouble(0);
        LifetimeEarnings = new ReactiveProperty<BigDouble>(0);
        LTEDigits = new ReactiveProperty<int>(0);

        FarmState = new Dictionary<string, PlotState>();

        SeedUpgradeItems = new ReactiveCollection<UpgradeItem>();
        CashUpgradeItems = new ReactiveCollection<UpgradeItem>();
        CardDatas = new ReactiveCollection<CardData>();
        UnlockedAchievementIDs = new ReactiveCollection<string>();
        UnlockedGoldenItemIDs = new ReactiveCollection<string>();

        FBId = string.Empty;
        FriendFarmers = new Dictionary<string, FriendFarmer>();

        RainTimer = new ReactiveProperty<float>(0);

        SunTimer = new ReactiveProperty<float>(0);
        FixHarvestTimer = new ReactiveProperty<float>(0);

        // PayDayTimer is the only timer that starts at -1 instead of 0.
        PayDayTimer = new ReactiveProperty<float>(-1);

        RudolfTimer = new ReactiveProperty<float>(0);

        ShowHarvestEndEvent = false;

        AdsWatched = new ReactiveCollection<AdHistory>();
        AdsInSession = 0;
        AdsInHarvest = 0;
        AdsInLifetime = 0;

        TapsInSession = 0;
        TapsInHarvest = 0;
        TapsInLifetime = 0;

        PurchasesMade = 0;
        InvitesSent = 0;

        DaysRetained = new ReactiveProperty<int>(0);
        ReviewState = new ReactiveProperty<ReviewStates>(ReviewStates.Pending);
        LastVersionReviewed = "none";
        HasReviewed = new ReactiveProperty<bool>(false);
        NotificationDecision = new ReactiveProperty<bool>(false);

        PlayerGoalStep = new ReactiveProperty<int>(-1);

        CurrentPlotNames = new List<string>();

        NonDefaultPlotsDiscoveredThisSeason = new List<string>();

        AchievementServicePermissionState = false;
        AchievementPermissionAskedVersion = "none";
    }

    /// <summary>
    /// Returns local time minus UTC in ticks of 100 ns, assuming Now() returns local time. UTC+2
    /// gives 2 × 36,000,000,000 = 72,000,000,000, and zones west of UTC give negative values. Each
    /// call also writes three lines to the Unity console.
    /// </summary>
    private long GetTimeZoneOffSet()
    {
        //uses unbiased time (real time instead of device time)
        DateTime localNow = UnbiasedTime.Instance.Now();
        DateTime utcNow = UnbiasedTime.Instance.Now().ToUniversalTime();
        TimeSpan difference = new TimeSpan(localNow.Ticks - utcNow.Ticks);

        Debug.Log("Now local " + localNow);
        Debug.Log("Now UTC " + utcNow);
        Debug.Log("Offset " + difference);

        return difference.Ticks;
    }
}
