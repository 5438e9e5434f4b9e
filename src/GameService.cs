/*
 * Runs the farm game's economy and session state. After injection, Init looks up scene objects and
 * builds helper state. Initialize then calls SetupFarm, which lays the plots out on a grid, starts
 * once-per-second event timers, and wires taps, ad results, level-ups and 3D-touch input; all of
 * these subscriptions end when the Farm object is destroyed. Purchases and rewards pass through
 * SpendFunds and GainFunds, which change the PlayerData balances and publish Spend and Income
 * events. OnLoad and AdvanceGame fast-forward plots and timers by the time spent away, and
 * DoPrestige picks next season's plots, banks prestige seeds, resets the season, saves and reloads
 * the Main scene.
 */
using Big;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using Zenject;

public class GameService : IInitializable {
    [Inject]
    public GameSettings settings;
    [Inject] private SaveLoad m_IO;
    [Inject] private GameInstantiator instantiator;
    [Inject] public PlayerData Player;
    [Inject] private MainArguments arguments;
    [Inject] private LocalizationService loc;
    [Inject] private AdService Ads;

    [Inject] public CashUpgrades CashUpgrades;
    [Inject] public SeedUpgrades SeedUpgrades;
    [Inject] public PlotDatas PlotData;
    /// <summary>
    /// Created in Init; it checks reachability once immediately and then every second, and it
    /// changes only when the result flips.
    /// </summary>
    public ReactiveProperty<bool> InternetConnectionAvailable;
    /// <summary>
    /// These three start with no value from their source, so subscribers hear from them only when
    /// code assigns Value: SceneStarted from outside this class, Spend from SpendFunds, and Income
    /// from GainFunds.
    /// </summary>
    public ReactiveProperty<bool> SceneStarted = Observable.Never<bool> ().ToReactiveProperty ();
    public ReactiveProperty<FundsSpent> Spend = Observable.Never<FundsSpent> ().ToReactiveProperty ();
    public ReactiveProperty<FundsGained> Income = Observable.Never<FundsGained> ().ToReactiveProperty ();
    public UIManager UI;
    public Camera UICamera;
    private BigDouble m_prestigeDenominator;
    public Dictionary<string, GameObject> Plots;
    private List<PlotEconomyData> m_plotEconomyData;
    public PlayerXp PlayerXp;
    public CurrentCashUpgrades CurrentCashUpgrades;
    public CurrentSeedUpgrades CurrentSeedUpgrades;
    /// <summary>
    /// Filled by BuyPlot and cleared by DoPrestige; BuyProductionStack compares its count with
    /// settings.PlotAmount.
    /// </summary>
    public ReactiveCollection<PlotManager> UnlockedPlots { get; private set; }
    /// <summary>
    /// Counts plots whose farmer flag has become true at least once, because each plot adds one
    /// through a Take(1) subscription in SetupFarm.
    /// </summary>
    public ReactiveProperty<int> FarmerCount { get; private set; }
    /// <summary>
    /// Minimum production amount across unlocked plots. It is recomputed only once every plot is
    /// unlocked, and it starts at 1 again after prestige.
    /// </summary>
    public ReactiveProperty<float> LowestPlanted { get; private set; }
    public int minPlotsUnlockedForBoxes = 7;
    /// <summary>
    /// Set by AdvanceGame: total seconds away, and the part of them that overlapped a running rain
    /// timer.
    /// </summary>
    public float lastSecsAwayFromGame { get; private set; }
    public float lastSecsAwayWithRain { get; private set; }

    /// <summary>
    /// True while the matching PlayerData timer is above zero. SetupFarm derives them, and the
    /// per-second countdowns there run only while they are true.
    /// </summary>
    public ReactiveProperty<bool> SunEventOn, RainEventOn, PayDayTimerOn;

    /// <summary>
    /// Accumulates sun-event income through GainSunFunds; it is reset to zero when a sun ad is
    /// watched in bindAdResults, not when claimed.
    /// </summary>
    public BigDouble SunEventProfit = 0;

    [PostInject]
    void Init () {
        Debuggable.debug (this, "Awake");
        InternetConnectionAvailable = Observable.Concat (Observable.Return (1L), Observable.Interval (TimeSpan.FromSeconds (1)))
            .Select (_ => Application.internetReachability != NetworkReachability.NotReachable)
            .DistinctUntilChanged ()
            .ToReactiveProperty ();

        lastSecsAwayFromGame = 0f;
        lastSecsAwayWithRain = 0f;

        seedsFromPrestige = new ReactiveProperty<BigDouble> (0);

        m_hm = GameObject.Find ("HarvestManager").GetComponent<HarvestManager> ();

        UI = GameObject.Find ("HUD").GetComponent<UIManager> ();
        UICamera = GameObject.Find ("UI Camera").GetComponent<Camera> ();

        Farm = GameObject.Find ("Farm");
        // AddTo ties the subscription's lifetime to the Farm GameObject, the same owner every
        // later subscription in this class uses.
        InternetConnectionAvailable.AddTo (Farm);

        // Built once from the settings exponent and reused as the divisor in
        // calculateNewPrestigePoints.
        m_prestigeDenominator = BigDouble.create (1, settings.PrestigePointFormulaDenominatorExp);

        Plots = new Dictionary<string, GameObject> ();

        PlayerXp = new PlayerXp (Player, PlayerXpLevel.parseLevels ());

        CurrentCashUpgrades = new CurrentCashUpgrades (Player.CashUpgradeItems);
        CurrentSeedUpgrades = new CurrentSeedUpgrades (Player.SeedUpgradeItems);

        this.UnlockedPlots = new ReactiveCollection<PlotManager> ();
        this.FarmerCount = new ReactiveProperty<int> (0);

        this.LowestPlanted = new ReactiveProperty<float> (1);

        Debuggable.debug (this, "OnEnable End");
    }

    public void Initialize () {
        Debuggable.debug (this, "Initialize");
        SetupFarm ();

    }

    GameObject makePlot (Vector3 pos, PlotData data, PlotState state) {

        GameObject plot = instantiator.Instantiate ("Plot", pos, Quaternion.Euler (0, 0f, 0));
        plot.GetComponent<PlotManager> ().SetupFarm (data, state);

        return plot;
    }

    /// <summary>
    /// Called from Initialize; it needs Player, UI, Farm and PlotData already set, because it reads
    /// all of them.
    /// </summary>
    void SetupFarm () {
        SunEventOn = Player.SunTimer.Select (t => t > 0).DistinctUntilChanged ().ToReactiveProperty ();
        RainEventOn = Player.RainTimer.Select (t => t > 0).DistinctUntilChanged ().ToReactiveProperty ();
        PayDayTimerOn = Player.PayDayTimer.Select (t => t > 0).DistinctUntilChanged ().ToReactiveProperty ();

        UI.CollectSwipes
            .Subscribe (_ => playerTapped ())
            .AddTo (Farm);

        // Each tick lowers the rain timer by one second, with a floor of zero. When the timer
        // reaches zero, RainEventOn turns false and the ticks stop acting.
        Observable
            .Interval (TimeSpan.FromSeconds (1))
            .Where (_ => RainEventOn.Value)
            .Select (_ => Mathf.Max (0, Player.RainTimer.Value - 1))
            .Subscribe (t => Player.RainTimer.Value = t)
            .AddTo (Farm);

        Observable
            .Interval (TimeSpan.FromSeconds (1))
            .Where (_ => SunEventOn.Value)
            .Select (_ => Mathf.Max (0, Player.SunTimer.Value - 1))
            .Subscribe (t => Player.SunTimer.Value = t)
            .AddTo (Farm);

        // Unlike the two timers above, this subtracts first and clamps afterwards, so the stored
        // value can be negative for a moment before it is set back to zero.
        Observable
            .Interval (TimeSpan.FromSeconds (1))
            .Where (_ => PayDayTimerOn.Value)
            .Subscribe (_ => {
                Player.PayDayTimer.Value -= 1;
                if (Player.PayDayTimer.Value < 0) {
                    Player.PayDayTimer.Value = 0;
                }
            })
            .AddTo (Farm);

        // The grid is square. A PlotAmount of 9 gives a 3x3 grid, while 10 also gives 3x3, so only
        // 9 plots.
        int sqrt = Mathf.FloorToInt (Mathf.Sqrt (settings.PlotAmount));
        int dist = 2;

        var plotContainer = Farm.transform.Find ("Plots");

        // Create plots
        for (int i = 0; i < sqrt; i++) {
            for (int j = 0; j < sqrt; j++) {
                // Plots sit dist units apart on x and z; with sqrt 3 the coordinates are 0, 2 and
                // 4.
                Vector3 pos = new Vector3 ((i % sqrt * dist), 0, (j % sqrt * dist));

                // Positions are numbered from 1 row by row. For example, i=1 and j=2 with sqrt 3
                // gives position 6.
                string name = getPlotName (j + i * sqrt + 1);

                PlotState state = getOrCreatePlotState (name);

                var plot = makePlot (pos, PlotData.NameToData[name], state);
                // The count goes up once per plot, the first time its farmer flag is true, so a
                // flag that turns false and then true again is not counted twice.
                state.Farmer.Where (f => f).Take (1).Subscribe (f => FarmerCount.Value++).AddTo (plot);
                plot.transform.SetParent (plotContainer);
                Plots[name] = plot;
            }
        }

        SceneStarted.Subscribe (_ => Debuggable.debug (this, "Game started")).AddTo (Farm);

        // On scene start, any load-screen container passed in through MainArguments is destroyed.
        SceneStarted
            .Select (_ => arguments.Transition)
            .Where (t => t != null)
            .Select (t => t.Container)
            .Subscribe (container => GameObject.Destroy (container))
            .AddTo (Farm);

        // Five seconds after the first scene-start signal, unused assets are unloaded once.
        SceneStarted.Delay (TimeSpan.FromSeconds (5)).Take (1).Subscribe (_ => Resources.UnloadUnusedAssets ()).AddTo (Farm);

        // Skip(1) drops the first level emission, so gems are paid only for later level values and
        // not for the level already held.
        PlayerXp.PlayerLevel.Skip (1).Subscribe (level => {
            GainFunds (new BigDouble (settings.gemRewardForLevelUp), CurrencyType.gem, "LevelUp", level.ToString ());
        }).AddTo (Farm);

        bindAdResults ();

        Observable
            .EveryUpdate ()
            .Subscribe (_ => CheckForceInput ())
            .AddTo (Farm);
    }

    /// <summary>
    /// Keeps the upgrades that are global or that belong to a plot present in this farm's Plots
    /// dictionary.
    /// </summary>
    List<UpgradeItem> currentUpgrades (List<UpgradeItem> items) {
        return items.Where (itm => itm.isGlobal () || Plots.ContainsKey (itm.PlotName ())).ToList ();
    }

    public List<UpgradeItem> CashUpgradesForCurrentFarm () {
        return currentUpgrades (CashUpgrades.levels);
    }

    public List<UpgradeItem> SeedUpgradesForCurrentFarm () {
        return currentUpgrades (SeedUpgrades.levels);
    }

    /// <summary>
    /// Remembers that a hard press already opened the upgrade menu, so the menu opens once per
    /// press instead of on every frame.
    /// </summary>
    bool m_forcePlanting = false;

    /// <summary>
    /// Runs every frame. Pressure is force divided by maxforce, so force 3 with maxforce 4 gives
    /// 0.75 and triggers. Input is ignored during a sun or harvest event.
    /// </summary>
    void CheckForceInput () {
        if (InputManager.instance == null || InputManager.instance.touches == null)
            return;

        if (SunEventOn.Value || m_hm.HarvestEventOnGoing.Value)
            return;

        foreach (var touch in InputManager.instance.touches) {
            if (touch.maxforce >= 0) {
                var force = touch.force / touch.maxforce;
                if (force >= 0.75f) {
                    if (!m_forcePlanting)
                        StartForcePlanting ();

                    m_forcePlanting = true;
                    return;
                }
            }
        }

        // After a hard press, the menu stays until every touch is lifted, even if the pressure
        // drops below the threshold first.
        if (m_forcePlanting) {
            if (InputManager.instance.touches.Count == 0) {
                m_forcePlanting = false;
                StopForcePlanting ();
            }
        }
    }

    void StartForcePlanting () {
        Debug.Log ("Start Force planting");
        UI.ShowUpgradeMenuFrom3DTouch ();
    }

    void StopForcePlanting () {
        Debug.Log ("Stop force planting");
        UI.ForceHideUpgradeMenu ();
    }

    private UnityEngine.GameObject Farm;
    HarvestManager m_hm;
    float timer;

    public IEnumerable<PlotManager> PlotManagers () {
        return Plots.Values.Select (p => p.GetComponent<PlotManager> ());
    }

    /// <summary>
    /// A missing plot gets an empty state that is stored in FarmState straight away, so it persists
    /// with the player data.
    /// </summary>
    PlotState getOrCreatePlotState (string name) {
        if (!Player.FarmState.ContainsKey (name))
            Player.FarmState[name] = new PlotState (string.Empty);

        return Player.FarmState[name];
    }

    /// <summary>
    /// pos starts at 1. Saved names are used while the list is long enough; with 4 saved names,
    /// position 6 falls back to the default name.
    /// </summary>
    string getPlotName (int pos) {
        if (Player.CurrentPlotNames.Count > (pos - 1))
            return Player.CurrentPlotNames[pos - 1];

        return this.PlotData.getDefaultPlotNameForPosition (pos);
    }

    /// <summary>
    /// A plot discovered this season is preferred for the position, chosen at random among those
    /// discovered there. Otherwise a random pick is made from the position's names that already
    /// have a state in FarmState.
    /// </summary>
    string getNextSeasonPlotNameForPosition (int pos) {
        if (Player.NonDefaultPlotsDiscoveredThisSeason.Count > 0) {
            var namesForPosition = new List<string> ();

            foreach (var name in Player.NonDefaultPlotsDiscoveredThisSeason) {
                if (PlotData.NameToData[name].FarmPosition == pos) {
                    namesForPosition.Add (name);
                }
            }

            if (namesForPosition.Count > 0) {
                // The roll is used directly as an index into namesForPosition.
                var roll = GachaService.RandomNumber (0, namesForPosition.Count);
                Debug.Log ($"Giving newly discovered plot {namesForPosition[roll]} for position {pos}");
                return namesForPosition[roll];
            }
        }

        var plotNames = Player.FarmState.Keys.ToList ();
        var availableNames = this.PlotData.getPlotNamesForPosition (pos).Intersect (plotNames).ToList ();

        var randomIndex = GachaService.RandomNumber (0, availableNames.Count);
        return availableNames[randomIndex];
    }

    public void playerTapped () {
        Player.TapsInHarvest++;
        Player.TapsInSession++;
        Player.TapsInLifetime++;
    }

    /// <summary>
    /// Sums each plot's profit for the rounds it would produce in timeAway, with the rain overlap
    /// worked out from the current rain timer. It returns zero when Plots is null.
    /// </summary>
    public BigDouble calculateGoldGainedWhileAway (float timeAway) {
        BigDouble profitWhileAway = new BigDouble (0);

        var rainTime = RainDurationWhileGone (timeAway);

        if (Plots != null) {
            foreach (KeyValuePair<string, GameObject> plot in Plots) {
                var plotManager = plot.Value.GetComponent<PlotManager> ();
                float rounds = plot.Value.GetComponent<PlotManager> ().CalculateProductionRounds (timeAway, rainTime);

                profitWhileAway += plotManager.profit (rounds);
            }
        }

        return profitWhileAway;
    }

    /// <summary>
    /// Computes 1337 times (earnings / denominator) raised to root, rounds it with RoundSmall and
    /// adds the intersect. When earnings equal the denominator, the value before rounding is 1337.
    /// </summary>
    public BigDouble calculateNewPrestigePoints (BigDouble currentGenerationEarnings) {
        BigDouble denominator = m_prestigeDenominator;
        double root = settings.PrestigePointFormulaRoot;
        int intersect = settings.PrestigePointFormulaIntersect;
        BigDouble multiplier = new BigDouble (1337);
        var raw = (multiplier * BigDouble.Pow (currentGenerationEarnings / denominator, root));
        return raw.RoundSmall (200) + intersect;
    }

    /// <summary>
    /// Next season's names are chosen for positions 1 to 9 before the transition starts. The season
    /// reset itself waits until the load screen's transition has begun.
    /// </summary>
    public void DoPrestige () {
        Player.CurrentPlotNames.Clear ();

        for (int i = 1; i < 10; i++) {
            Player.CurrentPlotNames.Add (getNextSeasonPlotNameForPosition (i));
        }

        var loadScreen = instantiator.Instantiate ("loadingScreenCanvas");
        loadScreen.transform.SetParent (null, false);
        MainArguments args = new MainArguments {
            Transition = TransitionAnimator.FromGameObject (loadScreen)
        };

        args.Transition.OnceStarted ()
            .Subscribe (_ => {

                var data = Player;
                // Seeds must be computed before GenerationLifeTimeEarnings is zeroed below, or the
                // reward would be based on zero.
                this.seedsFromPrestige.Value = calculateNewPrestigePoints (data.GenerationLifeTimeEarnings.Value);

                data.PrestigePoints.Value += this.seedsFromPrestige.Value;

                data.CumulativePrestigePoints += this.seedsFromPrestige.Value;
                data.HarvestsDone.Value += 1;
                data.ShowHarvestEndEvent = true;
                data.Money.Value = 0;
                data.GenerationLifeTimeEarnings.Value = 0;
                data.CashUpgradeItems.Clear ();
                data.SeedUpgradeItems.Clear ();
                data.NonDefaultPlotsDiscoveredThisSeason.Clear ();

                foreach (var kvp in data.FarmState) {
                    kvp.Value.DoPrestige ();
                }

                UnlockedPlots.Clear ();
                FarmerCount.Value = 0;
                LowestPlanted.Value = 1;

                // Saving comes after every reset, so the saved file holds the new season's state
                // before Main reloads.
                m_IO.Save (data, "prestige", "saveGame.idl");
                SceneManager.LoadLevel ("Main", args);

            })
            .AddTo (Farm);

        args.Transition.StartTransition ();
    }

    public ReactiveProperty<BigDouble> seedsFromPrestige;

    /// <summary>
    /// Recomputes the projected prestige seeds whenever earnings or the unlocked plot count change.
    /// The count only triggers a recalculation; it is not used in the formula.
    /// </summary>
    public IObservable<BigDouble> NextHeritageObs () {
        return UnlockedPlots.ObserveCountChanged (true)
            .CombineLatest (Player.GenerationLifeTimeEarnings, (count, earnings) => {
                return calculateNewPrestigePoints (earnings);
            });

    }

    /// <summary>
    /// For example, 10 seeds with a base of 2 percent and no seed-bonus upgrades gives 1 + 0.01 ×
    /// 10 × 2 = 1.2.
    /// </summary>
    public BigDouble PrestigeMultiplier (BigDouble seeds) {
        return 1 + 0.01 * (seeds * (settings.PrestigeProfitMultiplierBasePercentage + CurrentSeedUpgrades.currentSeedBonusPercentage.Value + CurrentCashUpgrades.currentSeedBonusPercentage.Value));
    }

    /// <summary>
    /// Returns the settings factor while the rain or sun timer is running, otherwise 1.
    /// </summary>
    public float RainBonusCrop () {
        return Player.RainTimer.Value > 0 ? settings.RainBonusX : 1;
    }

    public float SunBonusMultiplier () {
        return Player.SunTimer.Value > 0 ? settings.SunBonusX : 1;
    }

    /// <summary>
    /// Runs its body at most once per load, guarded by SaveLoaded, and only when plots exist and
    /// saved farm state is present.
    /// </summary>
    public void OnLoad () {
        if (Plots != null && Player.FarmState != null && !Player.SaveLoaded && Player.FarmState.Count > 0) {


            if (Player.LastSaved > 0) {
                // LastSaved is compared in ticks of 100 ns, so a gap of 36,000,000,000 ticks
                // becomes 3600 seconds.
                float secs = (float) TimeSpan.FromTicks (UnbiasedTime.Instance.Now().Ticks - Player.LastSaved).TotalSeconds;

                AdvanceGame (secs);
            }

            if (settings.DebugBuild) {
                Debuggable.debug (this, "Farm state setup based on save.");
            }

            Player.SaveLoaded = true;
        }
    }

    public enum CurrencyType {
        coin,
        seed,
        gem
    };

    #region Time misc

    /// <summary>
    /// The rain overlap must be read before RainTimer is reduced. For example, with 100 s of rain
    /// left and 300 s away, plots get 100 rain seconds and the timer falls to 0. The sun timer is
    /// cleared no matter how long the player was away.
    /// </summary>
    public void AdvanceGame (float secs) {
        this.lastSecsAwayFromGame = secs;
        this.lastSecsAwayWithRain = RainDurationWhileGone (this.lastSecsAwayFromGame);

        AdvancePlots (this.lastSecsAwayFromGame, this.lastSecsAwayWithRain);

        Player.RainTimer.Value = Mathf.Max (0, Player.RainTimer.Value - this.lastSecsAwayFromGame);

        AdvancePayDayTimer (this.lastSecsAwayFromGame);

        AdvanceFixHarvestTimer (this.lastSecsAwayFromGame);

        AdvanceRudolfTimer (this.lastSecsAwayFromGame);

        Player.SunTimer.Value = 0;
    }

    public void AdvancePlots (float time, float timeWithRain = 0) {
        if (Plots != null) {
            foreach (KeyValuePair<string, GameObject> plot in Plots) {
                plot.Value.GetComponent<PlotManager> ().AdvanceFarmingRounds (time, timeWithRain);
            }
        }
    }

    /// <summary>
    /// Skips plots forward by the given time with no rain component, unlike AdvancePlots.
    /// </summary>
    public void AdvancePlotsFromTimeSkip(float time)
    {
        if (Plots != null)
        {
            foreach (KeyValuePair<string, GameObject> plot in Plots)
            {
                plot.Value.GetComponent<PlotManager>()
                                        .TimeSkip(time);
            }
        }
    }

    /// <summary>
    /// The timer helpers change a timer only while it is positive, and they clamp the result at
    /// zero.
    /// </summary>
    void AdvanceFixHarvestTimer (float secs) {
        if (Player.FixHarvestTimer.Value > 0) {
            Player.FixHarvestTimer.Value = Mathf.Max (0, Player.FixHarvestTimer.Value - secs);
        }
    }

    void AdvancePayDayTimer (float secs) {
        if (Player.PayDayTimer.Value > 0) {
            Player.PayDayTimer.Value = Mathf.Max (0, Player.PayDayTimer.Value - secs);
        }
    }

    /// <summary>
    /// Rain overlap is the smaller of the remaining rain time and the elapsed time, or 0 when no
    /// rain is running.
    /// </summary>
    public float RainDurationWhileGone (float time) {
        if (Player.RainTimer.Value > 0) {
            return Mathf.Min (Player.RainTimer.Value, time);
        } else {
            return 0;
        }
    }

    void AdvanceRudolfTimer (float secs) {
        if (Player.RudolfTimer.Value > 0) {
            Player.RudolfTimer.Value = Mathf.Max (0, Player.RudolfTimer.Value - secs);
        }
    }

    #endregion

    #region Purchasing

    /// <summary>
    /// The plot is unlocked and recorded only if the coin purchase succeeds.
    /// </summary>
    public void BuyPlot (PlotManager plot) {
        BigDouble price = plot.Data.Economy.IngredientUnlockPrice;

        if (SpendFunds (price, CurrencyType.coin)) {
            plot.Unlock ();
            UnlockedPlots.Add (plot);
        }
    }

    public bool BuyProductionStack (PlotManager plot) {
        BigDouble price = plot.StackPrice.Value;

        if (SpendFunds (price, CurrencyType.coin)) {
            plot.AddToProduction (1);

            // Once every plot is unlocked, LowestPlanted becomes the smallest production amount
            // among them; before that it is left unchanged.
            if (UnlockedPlots.Count () == settings.PlotAmount) {
                var level = UnlockedPlots.First ().State.ProductionAmount.Value;

                foreach (var p in UnlockedPlots) {
                    if (p.State.ProductionAmount.Value < level)
                        level = p.State.ProductionAmount.Value;
                }

                LowestPlanted.Value = level;
            }

            return true;
        }

        return false;
    }

    public void GainSunFunds (BigDouble funds) {
        SunEventProfit += funds;
    }

    /// <summary>
    /// Pays the accumulated sun profit as coins and leaves the accumulator as it is.
    /// </summary>
    public void ClaimSunEventFunds () {
       GainFunds (SunEventProfit, CurrencyType.coin);
    }

    /// <summary>
    /// An upgrade whose id is already owned is ignored without charge. With a null plot, the item
    /// is only recorded on the player.
    /// </summary>
    public void BuyCashUpgrade (UpgradeItem item, PlotManager plot) {
        var currentUpgrade = Player.CashUpgradeItems.FirstOrDefault (i => i.id == item.id);

        if (currentUpgrade != null) {
            return;
        }

        if (SpendFunds (item.price, CurrencyType.coin)) {
            if (plot != null) {
                plot.AddCashUpgrade (item);
            }
            Player.CashUpgradeItems.Add (item);
        }
    }

    public void BuySeedUpgrade (UpgradeItem itm, PlotManager plot) {
        var currentUpgrade = Player.SeedUpgradeItems.FirstOrDefault (i => i.id == itm.id);

        if (currentUpgrade != null) {
            return;
        }

        if (SpendFunds (itm.price, CurrencyType.seed)) {
            if (plot != null) {
                plot.AddSeedUpgrade (itm);
            }
            Player.SeedUpgradeItems.Add (itm);
        }
    }

    /// <summary>
    /// Only gem rewards are granted; any other reward type is logged and gives nothing.
    /// </summary>
    public void IAPBought (IAPItem itm) {
        IAPRewardType t = itm.Reward.RewardType;
        switch (t) {
            case IAPRewardType.gem:
                GainFunds (itm.Reward.RewardAmount, CurrencyType.gem, "IAP", itm.ProductID);
                UI.OpenThanksPopupMenu ();
                break;
            default:
                Debug.Log ("Invalid IAPReward type.");
                break;
        }
    }

    #endregion

    #region Funds

    //returns true if successful
    public bool SpendFunds (BigDouble price, CurrencyType c, string spendType = "not specified", string spendDetail = "not specified") {
        // Coins are the default balance, and seeds and gems replace it. For example, with Gems 50
        // and price 30 the call leaves 20 gems and returns true.
        var balance = this.Player.Money.Value;

        switch (c) {
            case CurrencyType.coin:
                break;
            case CurrencyType.seed:
                balance = this.Player.PrestigePoints.Value;
                break;
            case CurrencyType.gem:
                balance = this.Player.Gems.Value;
                break;
            default:
                Debug.Log ("Invalid currency type.");
                break;
        }

        if (balance >= price) {
            ChangeCurrencyBalance (-price, c);

            Spend.Value = new FundsSpent {
                price = price,
                    currency = c,
                    spendType = spendType,
                    spendDetail = spendDetail
            };
            return true;
        } else {
            Debuggable.debug (this, $"Insufficient funds, {balance} < {price}");
        }
        return false;
    }

    /// <summary>
    /// Coin income also adds to three earnings totals, one of which feeds the prestige formula. Gem
    /// income adds to CumulativeGems, and seed income changes only the balance.
    /// </summary>
    public void GainFunds (BigDouble funds, CurrencyType c, string incomeType = "not specified", string incomeDetail = "not specified") {
        switch (c) {
            case CurrencyType.coin:
                Player.GenerationLifeTimeEarnings.Value += funds;
                Player.SessionEarnings += funds;
                Player.LifetimeEarnings.Value += funds;
                break;
            case CurrencyType.gem:
                Player.CumulativeGems += funds;
                break;
        }

        ChangeCurrencyBalance (funds, c);

        Income.Value = new FundsGained {
            funds = funds,
                currency = c,
                incomeType = incomeType,
                incomeDetail = incomeDetail
        };
    }

    /// <summary>
    /// The single place where balances change: SpendFunds passes a negated price and GainFunds
    /// passes the amount as it is.
    /// </summary>
    private void ChangeCurrencyBalance (BigDouble value, CurrencyType c) {
        switch (c) {
            case CurrencyType.coin:
                Player.Money.Value += value;
                break;
            case CurrencyType.seed:
                Player.PrestigePoints.Value += value;
                break;
            case CurrencyType.gem:
                Player.Gems.Value += value;
                break;
            default:
                Debug.Log ("Invalid currency type.");
                break;
        }
    }

    #endregion

    #region Friendfarmers

    public void AddFriendFarmer (FriendFarmer f, PlotManager pm) {
        Debuggable.debug (this, $"Adding friendfarmer {f.Id} {f.Name} to plot {pm.Data.Name}");
        // The first friend farmer starts the pay-day timer. The pay-day button is shown only if
        // the friend-farmer toggle is on.
        if (Player.FriendFarmers.Count == 0) {

            Debuggable.debug (this, $"First friend farmer added. Setting Pay day timer to 7d.");

            // first friend farmer added. set the pay day timer.
            if (UI.FriendFarmerToggle.isOn)
                UI.PayDayButton.SetActive (true);

            Player.PayDayTimer.Value = settings.PayDayTime;
        }

        Player.FriendFarmers.Add (f.Id, f);
        pm.State.FriendFarmers.Add (f.Id);
    }

    #endregion

    #region Ads

    /// <summary>
    /// Called once from SetupFarm; each ad placement maps to its own reward, and every subscription
    /// ends with Farm.
    /// </summary>
    void bindAdResults () {
        Ads.AdsWatched
            .Where (w => w.placement == AdPlacement.cloud)
            .Subscribe (_ => Player.RainTimer.Value = settings.RainDuration)
            .AddTo (Farm);

        Ads.AdsWatched
            .Where (w => w.placement == AdPlacement.sun)
            .Do (_ => SunEventProfit = 0)
            .Subscribe (_ => Player.SunTimer.Value = settings.SunDuration)
            .AddTo (Farm);

        Ads.AdsWatched
            .Where (w => w.placement == AdPlacement.tractor)
            .Subscribe (_ => {
                Player.FixHarvestTimer.Value = 0;
                m_hm.StartHarvestEvent();
            })
            .AddTo (Farm);

        // The pay-day timer is refilled whether the pay-day ad was watched or failed.
        Ads.AdsWatched.Merge(Ads.AdsFailed)
            .Where (w => w.placement == AdPlacement.payday)
            .Subscribe (_ => Player.PayDayTimer.Value = settings.PayDayTime)
            .AddTo (Farm);

        // Every watched ad, whatever its placement, raises the three ad counters and records its
        // placement with a tick timestamp.
        Ads.AdsWatched
            .Subscribe (watched => {
                Player.AdsInHarvest++;
                Player.AdsInSession++;
                Player.AdsInLifetime++;
            })
            .AddTo (Farm);

        Ads.AdsWatched
            .Subscribe (watched => {
                Player.AdsWatched.Add (new AdHistory {
                    placement = watched.placement,
                        time = UnbiasedTime.Instance.Now().Ticks
                });
            })
            .AddTo (Farm);

    }

    #endregion
}
