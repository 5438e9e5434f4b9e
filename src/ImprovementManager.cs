/*
 * Runs the upgrade screen. Start builds cash and seed UpgradeDelegate objects from the current
 * farm's upgrades and the player's owned items. It then drives a badge that lights when more
 * upgrades are buyable than the lowest count seen since the office screen last closed. It also
 * shows a banner for each newly owned cash or seed item and binds the achievements button.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;
using UnityEngine.UI;
using UniRx.Triggers;
using LocalizationKeys;
using Zenject;
using System;
using System.Linq;

public class ImprovementManager : MonoBehaviour
{
	[Inject]
	protected readonly GameInstantiator instantiator;

	[Inject]
	private GameService game;

	[Inject]
	private BoosterTexts boosterTexts;

	[Inject]
	private PlayerData player;

	[Inject]
	private AchievementService achis;

	public int SeedUpgradesShown = 20;
	public int CashUpgradesShown = 20;

	public GameObject SeedUpgradeContainer;
	public GameObject CashUpgradeItem;
	public GameObject CashUpgradeContainer;
	public GameObject QuickCashUpgradeItem;
	public GameObject QuickSeedUpgradeItem;
	public GameObject AvailableUpgradesNotification;
	public GameObject ImprovementOffice;
	public GameObject GoogleAchievementsButton;

	private UpgradeDelegate CashDelegate;
	private UpgradeDelegate SeedDelegate;

	private UIManager m_UI;

	void Start()
	{
		m_UI = GameObject.Find("HUD").GetComponent<UIManager>();

		// Both delegates share the CashUpgradeItem prefab and root; they differ in container,
		// quick item, count shown, owned list and upgrade source.
		CashDelegate = new UpgradeDelegate
		{
			instantiator = instantiator
			, root = gameObject
			, CashUpgradeItem = CashUpgradeItem
			, UpgradeContainer = CashUpgradeContainer
			, QuickUpgradeItem = QuickCashUpgradeItem
			, UpgradesShown = CashUpgradesShown
			, UpgradeItems = game.Player.CashUpgradeItems
			, AllUpgrades = game.CashUpgradesForCurrentFarm()
		};

		SeedDelegate = new UpgradeDelegate
		{
			instantiator = instantiator
			, root = gameObject
			, CashUpgradeItem = CashUpgradeItem
			, UpgradeContainer = SeedUpgradeContainer
			, QuickUpgradeItem = QuickSeedUpgradeItem
			, UpgradesShown = SeedUpgradesShown
			, UpgradeItems = game.Player.SeedUpgradeItems
			, AllUpgrades = game.SeedUpgradesForCurrentFarm()
		};

		// Both delegates are initialized before InitializeUpgradeAvailable reads their UpgradeMgrs
		// streams.
		CashDelegate.Initialize();
		SeedDelegate.Initialize();

		InitializeUpgradeAvailable();

		// Fires for each item added to either owned list and names its booster.
		Observable.Merge(
			player.CashUpgradeItems.ObserveAdd(),
			player.SeedUpgradeItems.ObserveAdd()
		).Subscribe(ev =>
		{
			m_UI.MakeNotificationBannerObject(boosterTexts.itemBought(ev.Value.booster));
		}).AddTo(this);

		bindGoogleAchievementsButton();
	}

	void bindGoogleAchievementsButton()
	{
		GoogleAchievementsButton.GetComponent<Button>().OnClickAsObservable()
			.Subscribe(_ =>
			{
				achis.ShowAchievementsUI();
			})
			.AddTo(this);
	}

	IObservable<int> itemsAvailable(IObservable<System.Collections.Generic.List<CashUpgradeItemMgr>> mgrsObs)
	{
		// Each new manager list replaces the last one through Switch. Its ItemBuyable flags are
		// combined and counted, e.g. true, false, true gives 2, and repeated counts are dropped.
		return mgrsObs
			.Select(mgrs =>
				mgrs.Select(m => m.ItemBuyable)
					.CombineLatest()
					.Select(availables => availables.Aggregate(0, (a, b) => a + (b ? 1 : 0))))
			.Switch()
			.DistinctUntilChanged();
	}

	IObservable<bool> anyItemAvailable(IObservable<System.Collections.Generic.List<CashUpgradeItemMgr>> mgrsObs)
	{
		return itemsAvailable(mgrsObs).Select(i => i > 0);
	}

	public void InitializeUpgradeAvailable()
	{
		// Sums the cash and seed counts, emitting only once both sides have a count.
		var availableCounts = itemsAvailable(CashDelegate.UpgradeMgrs).CombineLatest(itemsAvailable(SeedDelegate.UpgradeMgrs), (a, b) => a + b).ToReactiveProperty();

		var minimumSeen = new ReactiveProperty<int>(0);

		// Lowering the baseline when the count drops lets a later rise relight the badge: with
		// baseline 3, buying down to 1 sets it to 1, and a new upgrade making 2 shows the badge.
		availableCounts.Where(a => a < minimumSeen.Value)
			.Subscribe(m => { minimumSeen.Value = m; }).AddTo(this);

		ImprovementOffice.OnDisableAsObservable().Subscribe(_ =>
		{
			// Closing the office makes the current count the baseline, which hides the badge until
			// more upgrades become buyable.
			minimumSeen.Value = availableCounts.Value;
		}).AddTo(this);

		// Since the baseline starts at 0, any buyable upgrade shows the badge before the office is
		// first closed.
		var AvailableUpgrades = availableCounts.CombineLatest(minimumSeen, (avail, min) => avail > min).DistinctUntilChanged();

		AvailableUpgrades.Subscribe(isActive =>
		{
			AvailableUpgradesNotification.SetActive(isActive);
		}).AddTo(this);
	}
}
