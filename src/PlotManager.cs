/*
 * Runs one farm plot: its locked or unlocked look, the grow timer, crop pickup, the multi-swipe
 * harvest during a harvest event, and the profit and price values shown for it. Awake caches scene
 * objects, SetupFarm then binds the plot to its PlotData and PlotState and builds the reactive
 * values through SetupPlotObjects, and Start wires the subscriptions that read them, so SetupFarm
 * must run before Start. Nearly all logic reacts to PlotState properties and the shared
 * HarvestManager's HarvestEventOnGoing flag. Round completion is detected by polling elapsed time
 * every frame against FarmingStarted, so any write to FarmingStarted restarts or shifts the
 * current round.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using EnumerableExtensions;
using Zenject;
using Big;

public class PlotManager : UIBehaviour {
	[Inject]
	protected readonly GameInstantiator instantiator;
	[Inject]
	private GameService game;
	[Inject]
	private BoosterTexts boosterTexts;
	[Inject]
	private GachaService gacha;

	/// <summary>
	/// Swipes still needed in the current harvest; StartHarvest sets it to m_harvestingSteps and
	/// each HarvestCrop call takes one off, and 0 means no harvest in progress.
	/// </summary>
	private ReactiveProperty<int> m_harvestingState = new ReactiveProperty<int>();
	private int m_harvestingSteps = 5;
	public ReactiveProperty<bool> Harvesting = new ReactiveProperty<bool>();

	public float plotHarvestedClipDelay = 0.2f;
	public PlotData Data { get; protected set; }
	public PlotState State { get; private set; }

	public DynamicClip m_unlockPlotSFX;

	public GameObject NotificationBanner;
	private Transform m_notificationTransform;

	public Slider m_slider;
	public GameObject m_collectParticles;
	private Animator m_coinParticleUIHitAnimator;

	public ParticleSystem m_collectPlotParticles;
	public GameObject m_collectableParticle;
	public GameObject m_unlockParticles;
	public GameObject m_collectSeedParticles;

	private GameObject m_background;

	public Text m_readyProfit;
	public TextMesh m_readyProfit2;
	public Text m_lockedPrice;
	public TextMesh m_lockedPrice2;

	public Color LockedActive;
	public Color LockedInactive;
	public SpriteRenderer LockedPlotButtonRenderer;

	public ParticleSystem HeartParticles;

	public GameObject m_ingredient;
	private GameObject m_ingredientReady;
	private GameObject m_lockedPlot;
	public Animator m_ingredientAnim;

	public CurrentFriendFarmerUpgrades CurrentFriendFarmerUpgrades;

	private ReactiveProperty<bool> cropReady;
	public ReactiveProperty<Big.BigDouble> accumulatedProfit;
	public ReactiveProperty<Big.BigDouble> StackPrice;
	public IObservable<float> PlotProgress;
	public ReactiveProperty<float> IngredientReadyTime;
	public ReactiveProperty<float> CurrentPlotUpgradeProfitMultiplier;
	public ReactiveProperty<Color> LockedColor;

	/// <summary>
	/// Price grows geometrically with production: initial price times multiplier^(amount-1), e.g.
	/// initial 10, multiplier 1.1, amount 3 gives 10*1.21 = 12.1.
	/// </summary>
	private Big.BigDouble toStackPrice(float prodAmount) {
		return Data.Economy.IngredientInitialPrice*Big.BigDouble.Pow((Big.BigDouble)Data.Economy.IngredientPriceMultiplier, prodAmount-1f);
	}

	/// <summary>
	/// Needs Awake to have cached m_ingredientReady and m_lockedPlot. The ingredient is
	/// instantiated once from a prefab named after the plot and reused if SetupFarm runs again.
	/// </summary>
	public void SetupFarm(PlotData data, PlotState state) {
		Data = data;
		State = state;
		if(m_ingredient == null) {
			m_ingredient = instantiator.Instantiate(data.Name + "IngredientBase", transform.position, Quaternion.Euler(30f, 45f, 0f));
			m_ingredient.transform.parent = transform;
			m_ingredient.name = "Ingredient";
		}
		m_ingredient.SetActive(false);

		m_ingredientReady.SetActive(false);
		m_lockedPlot.SetActive(true);
		GameObject farmTextCanvas = GameObject.Find("FarmTextCanvas");
		m_readyProfit.GetComponent<MoveAfterStart>().FutureParent = farmTextCanvas;
		m_lockedPrice.GetComponent<MoveAfterStart>().FutureParent = farmTextCanvas;
		m_ingredientAnim = m_ingredient.transform.Find("parent").GetComponent<Animator>();
		gameObject.name = "Plot_" + Data.Name;
		CurrentFriendFarmerUpgrades = new CurrentFriendFarmerUpgrades(game, State.FriendFarmers, Data.Name);

		if (!State.Locked.Value) {
			game.UnlockedPlots.Add(this);
		}

		// Keeps the game-wide LowestPlanted at the minimum production amount over all plots set up
		// so far.
		if(State.ProductionAmount.Value < game.LowestPlanted.Value) {
			game.LowestPlanted.Value = State.ProductionAmount.Value;
		}

		// First throws if the player has no card for this ingredient; m_cardData must be set
		// before SetupPlotObjects because profit reads it for the gacha bonus.
		m_cardData = game.Player.CardDatas.First( (d) => { return d.IngredientName == data.Name; } );
		SetupPlotObjects();

		Transform coinPoolParent = game.UI.transform.Find("objectPools/coins");

		m_background = transform.Find("Ingredient/background").gameObject;

		m_coinPooler = new PoolManager(m_collectParticles, 3, instantiator, coinPoolParent);

		// Each card level change swaps the plot background; Locked or unknown levels give null and
		// keep whatever background is already there.
		m_cardData.AchievedLevel.Select(cl => bgResource(cl)).Subscribe (res => {
			changeBackground(res);
		}).AddTo(this);
	}

	private string bgResource(CardLevel cl) {
		switch (cl) {
		case CardLevel.Locked:
			return null;
		case CardLevel.Bronze:
			return "FarmMastery/PlotLevels/bronzePlotLevel";
		case CardLevel.Silver:
			return "FarmMastery/PlotLevels/silverPlotLevel";
		case CardLevel.Gold:
			return "FarmMastery/PlotLevels/goldPlotLevel";
		case CardLevel.Platinum:
			return "FarmMastery/PlotLevels/platinumPlotLevel";
		default:
			return null;
		}
	}

	/// <summary>
	/// The new background is instantiated before the loop but parented only after it, so the
	/// child-destroy loop cannot remove it.
	/// </summary>
	private void changeBackground(string bgResource) {
		if (bgResource == null) {
			return;
		}

		var bg = instantiator.Instantiate(bgResource);

		// clear
		foreach(Transform child in m_background.transform) {
			Destroy(child.gameObject);
		}

		bg.transform.SetParent(m_background.transform, false);
	}

	protected override void Awake () {
		m_ingredientReady = transform.Find("ingredientReadyIndicator").gameObject;
		m_lockedPlot = transform.Find("lockedPlot").gameObject;
		m_notificationTransform = GameObject.Find("notification").transform.Find("content");
		m_coinParticleUIHitAnimator = GameObject.Find("coinIcon").GetComponentInChildren<Animator>();
		m_hm = GameObject.Find("HarvestManager").GetComponent<HarvestManager>();
		m_sunTransform = GameObject.Find("HUD").transform.Find("sunStartButton");
	}

	/// <summary>
	/// Start runs after SetupFarm, so Data is set; the particle material and the collectable prefab
	/// are both looked up by the plot's name.
	/// </summary>
	protected override void Start () {
		m_collectPlotParticles.GetComponent<Renderer>().material = Resources.Load("Materials/" + Data.Name + "_particle") as Material;
		m_collectableParticle = Resources.Load("collectables/collect" + Data.Name) as GameObject;
		Transform harvestPoolParent = game.UI.transform.Find("objectPools/harvestParticles");
		m_harvestParticlePooler = new PoolManager(m_collectableParticle, 2, instantiator, harvestPoolParent);
		BindSubscribers();
	}

	private void bindLock() {
		State.Locked.Subscribe(locked => {
			m_lockedPlot.SetActive(locked);
		});
	}

	/// <summary>
	/// The ingredient is visible exactly while the plot is unlocked.
	/// </summary>
	private void bindIngredient() {
		State.Locked.Subscribe(locked => m_ingredient.SetActive(!locked)).AddTo(this);
	}

	/// <summary>
	/// The ready indicator shows only while crop is waiting and no harvest event hides it.
	/// </summary>
	private void bindIngredientReady() {
		cropReady
			.CombineLatest(m_hm.HarvestEventOnGoing, (ready, harvesting) => ready && !harvesting)
			.Subscribe(active => m_ingredientReady.SetActive(active))
			.AddTo(this);
	}

	private void bindSlider() {
		State.Farming
			.CombineLatest(m_hm.HarvestEventOnGoing, (farming, harvesting) => {
				return farming && !harvesting;
			})
			.Subscribe(active => {
				m_slider.gameObject.SetActive(active);
			});
	}

	/// <summary>
	/// Profit text is formatted with two decimals and pushed only when the formatted string
	/// changes, to each of the two optional text targets.
	/// </summary>
	private void bindReadyProfit() {
		if (m_readyProfit != null)
			accumulatedProfit.Select(profit => Big.BigString.ToString(profit, 2)).DistinctUntilChanged().SubscribeToText(m_readyProfit).AddTo(this);

		if (m_readyProfit2 != null)
			accumulatedProfit.Select(profit => Big.BigString.ToString(profit, 2)).DistinctUntilChanged().SubscribeToText(m_readyProfit2).AddTo(this);
	}

	/// <summary>
	/// Hovering the pointer over the plot collects the crop, but only when there is crop and no
	/// harvest event is running.
	/// </summary>
	private void bindCollectCrop() {
		this.OnPointerEnterAsObservable().Where(_ => cropReady.Value && !m_hm.HarvestEventOnGoing.Value).Subscribe(_ => {
			CollectCrop();
		}).AddTo(this);
	}

	private void bindHarvestCrop() {
		this.OnPointerEnterAsObservable().Where(_ => m_hm.HarvestEventOnGoing.Value).Subscribe(_ => {
			HarvestCrop();
		}).AddTo(this);

		// Emits a particle to the tractor for states 1 to 4, i.e. after each swipe except the
		// last; the initial set to m_harvestingSteps is filtered out, and the final swipe to 0
		// sends its particle from HarvestCrop, so 5 swipes give 5 particles.
		this.m_harvestingState.Where(state => state > 0 && state < m_harvestingSteps).Subscribe(_ => {
			SlerpParticlesToWorld(m_collectableParticle, m_hm.TractorKartPos, m_hm.TractorAnimator, "Tractorhit");
		}).AddTo(this);
	}

	private void bindLockedPlotColor() {
		// Button colour is active only when money covers the unlock price and no harvest event
		// runs; TakeUntil ends updates once the plot is unlocked.
		LockedColor = game.Player.Money
			.Select(m => m >= Data.Economy.IngredientUnlockPrice)
			.DistinctUntilChanged()
			.Select(canAfford => canAfford)
			.CombineLatest(m_hm.HarvestEventOnGoing, (canAfford, harvesting) => {
				return canAfford && !harvesting ? LockedActive : LockedInactive;
			})
			.TakeUntil(State.Locked.Where(l => !l))
			.ToReactiveProperty();

		LockedColor.Subscribe(color => {
			LockedPlotButtonRenderer.color = color;
		}).AddTo(this);
	}
	
	/// <summary>
	/// The argument is not used. Example: ready time 30 s and 12 s since FarmingStarted give 18;
	/// once past the ready time it stays at 0.
	/// </summary>
	private float farmingTimeLeft(float productionAmount) {
		float timePassed =  (float)UnbiasedTime.Instance.Now().Subtract(State.FarmingStarted.Value).TotalSeconds;
		return Mathf.Max(0, IngredientReadyTime.Value-timePassed);
	}


	/// <summary>
	/// While Farming is true, emits the time left every frame; Switch drops the previous frame loop
	/// each time Farming turns true again.
	/// </summary>
	private void bindFarmerTime() {
		IObservable<float> after = State.Farming.Where(f => f).Select(_ => {
			return Observable.EveryUpdate().Select(t => farmingTimeLeft(0));
		}).Switch().DistinctUntilChanged();

		// Each new FarmingStarted while farming starts a frame poll that fires once when the time
		// left reaches 0; Switch cancels the pending poll if FarmingStarted is reset first.
		IObservable<float> become1 = State.FarmingStarted.Where(_ => State.Farming.Value)
			.Select(_ => {
				return Observable.EveryUpdate().Select(t => farmingTimeLeft(0)).Where(t => t <= 0).Take(1);
			}
		).Switch();

		// When farming stops or a round completes, switches to IngredientReadyTime, so FarmTimer
		// jumps back to the full round length and PlotProgress reads 0.
		IObservable<float> from0to1 = State.Farming
			.Where(f => !f)
			.Merge(become1.Select(_ => true))
			.Select(_ => IngredientReadyTime.AsObservable())
			.Switch();

		var between = after.Merge(from0to1);

		become1.Subscribe(_ => RoundReady()).AddTo(this);
		// FarmTimer holds the remaining seconds; zero is never written, since the full-length
		// value from from0to1 takes over at round end.
		between.Where(time => time > 0).DistinctUntilChanged().Subscribe(time => State.FarmTimer.Value = time).AddTo(this);
	}

	private void bindMilestone() {
		// Skip(1) drops the value emitted on subscription so only milestones crossed later raise a
		// banner; the booster is looked up from the previous milestone of the new amount.
		this.NextMileStone().Skip(1).Subscribe(_ => {
			float prevM = Data.Economy.PreviousMilestone(State.ProductionAmount.Value);
			MilestoneLevel next = Data.Economy.Milestones.NextMilestoneLevel(prevM);
			MakeLevelUpNotification(next.Booster);
		});
	}

	/// <summary>
	/// Depends on the reactive values built in SetupPlotObjects, so it must run after SetupFarm.
	/// </summary>
	public void BindSubscribers() {
		bindLock();
		bindIngredient();
		bindIngredientReady();
		bindSlider();
		bindReadyProfit();
		bindLockedPlotColor();
		bindCollectCrop();
		bindHarvestCrop();
		bindFarmerTime();
		bindMilestone();
	}

	


	/// <summary>
	/// The banner sits under the cached notification content and is destroyed after 3 seconds.
	/// </summary>
	private void MakeLevelUpNotification(Booster b) {
		var notification = instantiator.Instantiate(NotificationBanner);
		notification.transform.SetParent(m_notificationTransform, false);
		notification.GetComponent<NotificationItem>().SetupNotification(boosterTexts.levelUpText(Data.NameKey(), b), milestoneReached);
		Destroy(notification.gameObject, 3f);
	}

	/// <summary>
	/// Product of the multipliers of this plot's profit-type cash upgrades, starting at 1, e.g. 2
	/// and 3 give 6; with none it is 1.
	/// </summary>
	private float calculateProfitMultiplier() {
		return game.Player.CashUpgradeItems.Where(item => item.PlotName() == Data.Name)
			.Where(item => item.booster.BoosterType == BoosterType.profit)
			.Select(item => item.booster.Multiplier)
			.Aggregate(1f, (a, b) => a*b);
	}

	public void SetupPlotObjects() {
		if (m_lockedPrice != null) m_lockedPrice.text = Big.BigString.ToString(Data.Economy.IngredientUnlockPrice, 2);
		if (m_lockedPrice2 != null) m_lockedPrice2.text = Big.BigString.ToString(Data.Economy.IngredientUnlockPrice, 2);
		// cropReady is true while any crop is accumulated and emits only on change.
		cropReady = State.AccumulatedCrop.Select(accumulated => accumulated > 0).DistinctUntilChanged().ToReactiveProperty();

		// Built before accumulatedProfit because profit reads its Value when accumulatedProfit is
		// first computed; ObserveCountChanged(true) emits at once so the value is there from the
		// start.
		CurrentPlotUpgradeProfitMultiplier = game.Player.CashUpgradeItems.ObserveCountChanged(true)
			.Select(_ => calculateProfitMultiplier()).ToReactiveProperty();

		// Recomputed only when the crop amount or the sun event changes; sunOn itself is unused,
		// but the sun state still triggers a recompute with the current sun multiplier.
		accumulatedProfit = State.AccumulatedCrop
			.Select(p => profit(p))
			.CombineLatest(game.SunEventOn, (profits, sunOn) => {
				return profits * (Big.BigDouble)game.SunBonusMultiplier();
			}).ToReactiveProperty();

		// Stack price times the plot's price multiplier, e.g. base 12.1 with a cut-price
		// multiplier of 0.5 gives about 6.05 before rounding.
		StackPrice = State.ProductionAmount
			.Select(amount => toStackPrice(amount))
			.CombineLatest(State.PriceMultiplier, (stackPrice, multiplier) => (stackPrice*(Big.BigDouble)multiplier).RoundSmall()).ToReactiveProperty();

		// Round length is the milestone production time for the current amount scaled by the
		// game-wide cut-time multiplier, e.g. 40 s and 0.75 give 30 s.
		IngredientReadyTime = game.CurrentCashUpgrades.currentCutTimeMultiplier.CombineLatest(State.ProductionAmount.Select(prodAmount =>  {
			return Data.Economy.MilestonedProductionTime(prodAmount);
		}), (multiplier, baseTime) => multiplier*baseTime).ToReactiveProperty();


		// Progress 0 to 1, e.g. 18 s left of 30 gives 1 - 0.6 = 0.4.
		PlotProgress = State.FarmTimer.CombineLatest(IngredientReadyTime, (farmTimer, maxTime) => 1.0f-farmTimer/maxTime);

		// Profit of one round (ProductionAmount crops), recomputed whenever any of the five listed
		// factors changes, and emitted only when the result changes.
		CycleProfit = Observable.Merge(
			State.ProductionAmount.Select(_ => true),
			CurrentPlotUpgradeProfitMultiplier.Select(_ => true),
			game.Player.PrestigePoints.Select(_ => true),
			game.CurrentCashUpgrades.currentProfitMultiplier.Select(_ => true),
			State.SeedUpgradeProfitMultiplier.Select(_ => true)
		).Select(_ => profit(State.ProductionAmount.Value)).DistinctUntilChanged();

		this.OnPointerClickAsObservable().Subscribe(_ => {PlotClicked();}).AddTo(this);
	}

	/// <summary>
	/// Clicks are ignored during this plot's harvest and during a harvest event; a locked plot is
	/// offered for purchase and an idle unlocked plot starts a round.
	/// </summary>
	private void PlotClicked() {
		if (Harvesting.Value) {
			return;
		}

		if (m_hm.HarvestEventOnGoing.Value) {
			return;
		}

		if (State.Locked.Value) {
			if(m_hm.HarvestEventOnGoing.Value == false) {
				game.BuyPlot(this);
			}
		} else if (!Farming()) {
			StartFarming();
		}
	}

	/// <summary>
	/// Each swipe costs one state step; intermediate swipes replay the harvest animation, and the
	/// last swipe sends the final particle, plays the clip after plotHarvestedClipDelay and ends
	/// the harvest.
	/// </summary>
	private void HarvestCrop() {
		if (m_harvestingState.Value > 0) {
			game.UI.HarvestSwipes.SetValueAndForceNotify(Data.Name);
			m_harvestingState.Value--;
			
			if (m_harvestingState.Value > 0) {
				m_ingredientAnim.SetTrigger("Harvest");
			} else if (m_harvestingState.Value == 0) {
				SlerpParticlesToWorld(m_collectableParticle, m_hm.TractorKartPos, m_hm.TractorAnimator, "Tractorhit");

				Observable.Return(true).Delay(TimeSpan.FromSeconds(plotHarvestedClipDelay)).Subscribe(_ => {
					plotHarvestedClip.Play();
				}).AddTo(this);
				
				m_ingredientAnim.SetTrigger("HarvestDone");

				Harvesting.Value = false;	
			}
		}
	}

	public void StartHarvest() {
		Harvesting.Value = true;
		m_harvestingState.Value = m_harvestingSteps;
	}

	public void AddToProduction(float amount) { 
		State.ProductionAmount.Value+=amount;
	}

	/// <summary>
	/// If the plot was waiting for pickup, the timer restarts at once and the waiting crop stays
	/// accumulated until collected; setting Farmer afterwards makes later rounds add crop instead
	/// of stopping.
	/// </summary>
	public void AddFarmer() {
		if (!Farming()) {
			StartFarming();
		} else if (cropReady.Value) {
			State.FarmingStarted.Value = UnbiasedTime.Instance.Now();
			m_slider.gameObject.SetActive(true);
		}
		State.Farmer.Value = true;
	}

	public void AddSeedUpgrade(UpgradeItem itm) {
		switch (itm.booster.BoosterType) {
		case BoosterType.addToStack:
			AddToProduction(itm.booster.Multiplier);
			break;
		case BoosterType.profit:
			// Multipliers compose by product, so two 0.5 upgrades give 0.25.
			State.SeedUpgradeProfitMultiplier.Value *= itm.booster.Multiplier;
			break;
		case BoosterType.unlockFarmer:
			AddFarmer();
			break;
		case BoosterType.cutPrice:
			State.PriceMultiplier.Value *= itm.booster.Multiplier;
			break;
		default:
			Debuggable.debug (this, "Trying to add invalid seed upgrade to a plot: " + itm.id + ".");
			break;
		}
	}

	public void AddCashUpgrade(UpgradeItem itm) {
		switch (itm.booster.BoosterType) {
		case BoosterType.addToStack:
			AddToProduction(itm.booster.Multiplier);
			break;
		case BoosterType.unlockFarmer:
			AddFarmer();
			break;
		case BoosterType.cutPrice:
			State.PriceMultiplier.Value *= itm.booster.Multiplier;
			break;
		// Cash profit upgrades need no work here: CurrentPlotUpgradeProfitMultiplier recomputes
		// from the cash upgrade list when its count changes.
		case BoosterType.profit:
			break;
		default:
			Debuggable.debug (this, "Trying to add invalid cash upgrade to a plot: " + itm.id + ".");
			break;
		}
	}

	/// <summary>
	/// Unlocking starts the first round immediately.
	/// </summary>
	public void Unlock() {
		State.Locked.Value = false;
		m_lockedPlot.SetActive(false);
		Vector3 position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		instantiator.Instantiate(m_unlockParticles, position, m_unlockParticles.transform.rotation);
		this.m_unlockPlotSFX.Play();
		StartFarming();
	}

	
	private HarvestManager m_hm;

	/// <summary>
	/// Skipped while a harvest event runs. With a farmer the crop adds up and the next round starts
	/// via FarmingStarted; without one the crop is replaced, not added, and the plot waits to be
	/// collected.
	/// </summary>
	private void RoundReady() {
		if (!m_hm.HarvestEventOnGoing.Value) {
			if (State.Farmer.Value) {
				AccumulateCrop();
				m_slider.gameObject.SetActive(true);
			} else {
				State.AccumulatedCrop.Value = game.RainBonusCrop() * State.ProductionAmount.Value;
				if (m_slider != null) {
					m_slider.gameObject.SetActive(false);
				}
			}

			if(m_ingredient != null) {
				m_ingredientReady.SetActive(true);
			}
		}
	}

	/// <summary>
	/// FarmTimer is the remaining time, so ready time minus FarmTimer is the time already spent in
	/// the round. Example: round 30 s, FarmTimer 20, time 100 gives 110, 3 rounds, and 20 s carried
	/// over, so FarmingStarted is set 20 s back and 10 s remain.
	/// </summary>
	public void AdvanceFarmingRounds(float time, float timeWithRain) {
		if (State.Farmer.Value) {
			float timeUntilRound = IngredientReadyTime.Value - State.FarmTimer.Value;
			time += timeUntilRound;
			timeWithRain += timeUntilRound;

			State.AccumulatedCrop.Value += CalculateProductionRounds(time, timeWithRain);

			int rounds = Mathf.FloorToInt(time / IngredientReadyTime.Value);
			float timeOnCurrentRound = time - (rounds * IngredientReadyTime.Value);
			State.FarmingStarted.Value = UnbiasedTime.Instance.Now().AddSeconds(-timeOnCurrentRound);
		}
	}

	/// <summary>
	/// Without a farmer a running round is advanced by moving FarmingStarted back; the frame poll
	/// in bindFarmerTime then completes the round if it is due.
	/// </summary>
	public void TimeSkip(float time) {
		if (State.Farmer.Value) {
			this.AdvanceFarmingRounds(time, 0);
		} else if (!State.Locked.Value && State.FarmTimer.Value>0) {
			State.FarmingStarted.Value = State.FarmingStarted.Value.AddSeconds(-time);
		}
	}

	/// <summary>
	/// Farmer example: round 30 s, time 110, rain time 40, production 2, RainBonusX 3 gives 3*2 +
	/// 1*2*2 = 10. Without a farmer at most one round counts, once time reaches FarmTimer, plus the
	/// rain bonus rounds if any rain time is given.
	/// </summary>
	public float CalculateProductionRounds(float time, float timeWithRain) {
		if (State.Farmer.Value) {
			int baseRounds = Mathf.FloorToInt(time / IngredientReadyTime.Value);
			int rainRounds = Mathf.FloorToInt(timeWithRain / IngredientReadyTime.Value);

			float baseProduction = baseRounds * State.ProductionAmount.Value;
			float rainProduction = rainRounds * State.ProductionAmount.Value * (Math.Max(1, game.settings.RainBonusX-1));
			return baseProduction + rainProduction;
		} else if (!State.Locked.Value && State.FarmTimer.Value > 0) {
			int remainingTimeRound = State.FarmTimer.Value>time ? 0 : 1;
			int rainBonusRound = remainingTimeRound == 1 && timeWithRain > 0 ? Mathf.FloorToInt(Math.Max(1, game.settings.RainBonusX-1)) : 0;
			return (remainingTimeRound + rainBonusRound) *State.ProductionAmount.Value;
		}
		return 0;
	}

	/// <summary>
	/// Pays the accumulated profit, already including the sun multiplier, as coins or sun funds.
	/// Without a farmer, Farming goes false then StartFarming sets it true again, which resets
	/// FarmTimer and begins a new round.
	/// </summary>
	private void CollectCrop() {
		if (!State.Farmer.Value) {
			State.Farming.Value = false;
		}

		m_ingredientReady.SetActive(false);

		if(game.SunEventOn.Value == false) {
			game.GainFunds(accumulatedProfit.Value, GameService.CurrencyType.coin);
		} else {
			game.GainSunFunds(accumulatedProfit.Value);
		}

		game.Player.Experience.Value += Data.Economy.CollectExperiencePoints;
		game.UI.CollectSwipes.SetValueAndForceNotify(Data.Name);

		State.AccumulatedCrop.Value = 0;
		SlerpCoinsToUI(m_coinParticleUIHitAnimator, "Coinhit", game.SunEventOn.Value);
		m_collectPlotParticles.Emit(1);
		m_ingredientAnim.SetTrigger("Harvest");

		if (!State.Farmer.Value) {
			StartFarming();
		}
	}

	/// <summary>
	/// Resetting FarmingStarted here re-arms the round-completion poll for the next round.
	/// </summary>
	private void AccumulateCrop() {
		State.AccumulatedCrop.Value += game.RainBonusCrop() * State.ProductionAmount.Value;
		State.FarmingStarted.Value = UnbiasedTime.Instance.Now();
	}

	public bool Farming() {
		return State.Farmer.Value || State.Farming.Value;
	}

	private void StartFarming() {
		State.Farming.Value = true;
		m_ingredientReady.SetActive(false);
		m_slider.gameObject.SetActive(true);
		m_slider.value = 0;
		State.FarmingStarted.Value = UnbiasedTime.Instance.Now();
	}

	/// <summary>
	/// Fraction of the way from the previous to the next milestone, e.g. previous 25, next 50,
	/// amount 30 gives 0.2.
	/// </summary>
	public IObservable<float> NextMileStoneObs() {
		return State.ProductionAmount.Select(amount => {
			float prev = Data.Economy.PreviousMilestone(amount);
			float next = Data.Economy.NextMilestone(amount);
			return ((amount-prev)/(next-prev));
		});
	}

	public IObservable<MilestoneLevel> NextMileStone() {
		return State.ProductionAmount
			.Select(amount => Data.Economy.Milestones.NextMilestoneLevel(amount))
			.DistinctUntilChanged();
	}

	/// <summary>
	/// Multiplies the base profit per crop by every active bonus; the gacha bonus is a percentage,
	/// so 25 becomes 1.25. Reads CurrentPlotUpgradeProfitMultiplier, CurrentFriendFarmerUpgrades
	/// and m_cardData, so it is valid only after SetupFarm has set them.
	/// </summary>
	public Big.BigDouble profit(float crops) {
		return
			(game.PrestigeMultiplier(game.Player.PrestigePoints.Value) *Data.Economy.IngredientInitialProfit
			* (Big.BigDouble)crops
			* (Big.BigDouble)Data.Economy.CurrentMilestoneProfitMultiplier(State.ProductionAmount.Value)
			* (Big.BigDouble)CurrentPlotUpgradeProfitMultiplier.Value
			* (Big.BigDouble)State.SeedUpgradeProfitMultiplier.Value
			* (Big.BigDouble)CurrentFriendFarmerUpgrades.currentProfitBonusMultiplier.Value
			* (Big.BigDouble)game.CurrentCashUpgrades.currentProfitMultiplier.Value
			* (Big.BigDouble)game.CurrentSeedUpgrades.currentProfitMultiplier.Value
			* (Big.BigDouble)game.Player.gemBonusMultiplier.Value
			* (Big.BigDouble)(1 + gacha.BonusPercentage(m_cardData)/100.0)).RoundSmall();
	}

	/// <summary>
	/// True while the plot is unlocked and has no farmer.
	/// </summary>
	public IObservable<bool> FarmerObs() {
		return State.Locked.CombineLatest(State.Farmer, (locked, farmer) => {
			return !locked && !farmer;
		});
	}

	public void EmitHeartParticles() {
		HeartParticles.Play();
	}

	private PoolManager m_coinPooler;
	private PoolManager m_harvestParticlePooler;

	private Transform m_sunTransform;

	/// <summary>
	/// When the pool hands back null no coin is shown. Sun funds fly to the sun button with no hit
	/// animation; coins fly to the coin icon and trigger its animator.
	/// </summary>
	private void SlerpCoinsToUI(Animator hitAnimator, string trigger, bool toSun) {
		GameObject slerp = m_coinPooler.GetPooledObject();

		if (slerp == null) {
			return;
		}

		if (!toSun) {
			slerp.GetComponent<SlerpParticle>().SlerpParticlesToUI(m_ingredient.transform.position, hitAnimator.gameObject.transform.position, 0.5f, hitAnimator, trigger);
		} else {
			slerp.GetComponent<SlerpParticle>().SlerpParticlesToUI(m_ingredient.transform.position, m_sunTransform.position, 0.5f, null, trigger);
		}
	}

	/// <summary>
	/// Like SlerpCoinsToUI, a null from the harvest pool means no particle is shown for that swipe.
	/// </summary>
	private void SlerpParticlesToWorld(GameObject particle, Transform t, Animator hitAnimator, string trigger) {
		GameObject slerp = m_harvestParticlePooler.GetPooledObject();

		if (slerp == null) {
			return;
		}


		slerp.GetComponent<SlerpParticle>().SlerpParticlesToWorld(m_ingredient.transform.position, t.position, 0.5f, hitAnimator, trigger);
	}

	private CardData m_cardData;

	public IObservable<Big.BigDouble> CycleProfit;
	public RandomClip milestoneReached;
	public RandomClip plotHarvestedClip;
}
