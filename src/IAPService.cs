/*
 * Runs Google Play billing for the game. Initialize loads the product catalogue from the "iap"
 * resource, registers the billing handlers and then starts billing. When billing is supported, the
 * inventory query attaches store listings to Items, sets ProductDataFetched and consumes leftover
 * purchases. A purchase goes through BuyIAP, purchase success, consume and consume success, which
 * grants the reward via game.IAPBought and publishes IAPCompleted. Purchase or consume failures
 * publish IAPNotCompleted instead. The blocking popup opened by BuyIAP or by the leftover consume
 * is closed by the consume handlers or by the purchase failure handler.
 */
using Prime31;
using Zenject;
using UnityEngine;
using UniRx;
using System;
using System.Linq;
using System.Collections.Generic;

public class IAPService : IDisposable, IInitializable
{
	[Inject]
	private GameService game;

	[Inject]
	protected readonly GameInstantiator instantiator;

	[Inject]
	private LocalizationService loc;

	[Inject("Root")]
	private GameObject root;
	/// <summary>
	/// Set by BuyIAP and reported by both failure handlers; it stays null until the first purchase,
	/// so a failure while consuming startup leftovers reports no item.
	/// </summary>
	private IAPItem m_currentlyActiveIAP;

	public Dictionary<string, IAPItem> Items = new Dictionary<string, IAPItem>();
	/// <summary>
	/// Built from a never-emitting source, these properties publish only values assigned later;
	/// each assignment is a new object, so every event reaches subscribers.
	/// </summary>
	public ReactiveProperty<IAPStarted> IAPStarted = Observable.Never<IAPStarted>().ToReactiveProperty();
	public ReactiveProperty<IAPNotCompleted> IAPNotCompleted = Observable.Never<IAPNotCompleted>().ToReactiveProperty();
	public ReactiveProperty<IAPTransactionState> IAPCompleted = Observable.Never<IAPTransactionState>().ToReactiveProperty();
	public ReactiveProperty<IAPTransactionState> IAPTransactionStateChanged = Observable.Never<IAPTransactionState>().ToReactiveProperty();
	/// <summary>
	/// Set true after each successful inventory query and never reset here.
	/// </summary>
	public ReactiveProperty<bool> ProductDataFetched = new ReactiveProperty<bool>();

	private UIManager m_UI;

	public static Dictionary<string, IAPItem> parseIAPs()
	{
		// Skip(1) drops the header row. Columns are 0 product ID, 2 name and 3 reward text, and
		// ToDictionary throws on a duplicate product ID.
		IEnumerable<string[]> values = TSVParser.parser.parseResource("iap").Skip(1);
		var valuesList = values.Select(
			line => new IAPItem(line[0], line[2], IAPReward.parseIAPReward(line[3]))
			).ToList();
		var items = valuesList.ToDictionary(t => t.ProductID, t => t);
		return items;
	}

	public void Initialize()
	{
		Debuggable.debug(this, "Initialising IAPService.");
		// Requires a "HUD" object carrying UIManager to exist when Initialize runs, otherwise this
		// throws.
		m_UI = GameObject.Find("HUD").GetComponent<UIManager>(); 
		Items = IAPService.parseIAPs();

		// Handlers are registered before init so the billing-supported callback that starts the
		// inventory fetch is not missed.
		SubscribeAndroid();

		SetupAndroidIAPs();
	}

	public void BuyIAP(IAPItem item, string placement)
	{
		GoogleIAB.purchaseProduct(item.ProductID);
		m_UI.OpenBlockingLoadingPopUp();
		IAPStarted.Value = new IAPStarted(item, placement);
		// Remembered so the failure handlers can report which item was being bought.
		m_currentlyActiveIAP = item;
	}

	public void Dispose()
	{
		UnsubscribeAndroid();
	}

	private void SetupAndroidIAPs()
	{
		string key = "your public key from the Android developer portal here";
		key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
		GoogleIAB.init(key);
	}

	private void FetchIAPItemsFromGoogle()
	{
		Debuggable.debug(this, "FetchIAPItemsFromGoogle");
		// Store signatures are checked automatically, and plugin logging is on only in debug
		// builds.
		GoogleIAB.setAutoVerifySignatures(true);

		if (game.settings.DebugBuild)
			GoogleIAB.enableLogging(true);

		var itemsForFetching = new string[Items.Count];

		var n = 0;
		// Every configured product ID is queried; the dictionary's keys are copied in enumeration
		// order.
		foreach (var item in Items)
		{
			itemsForFetching[n] = item.Key;
			n++;
		}

		GoogleIAB.queryInventory(itemsForFetching);
	}

	// Events occur after you make billing requests. These handlers are necessary to guarantee a proper
	// billing flow.
	public void SubscribeAndroid()
	{
		// Each handler added here is removed in UnsubscribeAndroid, which Dispose calls; a new
		// handler needs a line in both.
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
	}

	public void UnsubscribeAndroid()
	{
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
	}

	void billingSupportedEvent()
	{
		Debug.Log("billingSupportedEvent");
		FetchIAPItemsFromGoogle();
	}

	void billingNotSupportedEvent(string error)
	{
		// There is no retry here, so ProductDataFetched stays false and menu items keep their
		// localized title and price.
		Debug.Log("billingNotSupportedEvent: " + error);
	}

	void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count,
			skus.Count));
		Prime31.Utils.logObject(purchases);
		Prime31.Utils.logObject(skus);

		// Retrieve IAP item (SKU) info
		foreach (var sku in skus)
		{
			// Listings for IDs absent from the configuration are only logged.
			if (Items.ContainsKey(sku.productId))
			{
				Debug.Log("Added: " + sku.ToString() + "\n");
				Items[sku.productId].StoreProduct = sku;
			}
			else
			{
				Debug.Log("Product ID : " + sku.productId + " does not exist in our configuration.");
			}
		}
		// Set before leftovers are consumed, so menu items update even while consumption is
		// pending.
		ProductDataFetched.Value = true;

		// Consume purchases that were made but not consumed yet.
		if (purchases.Count() > 0)
		{
			// Purchases still owned from earlier sessions are consumed now; the consume handlers
			// close this popup and grant the rewards.
			m_UI.OpenBlockingLoadingPopUp();
			var itemsPurchased = new string[purchases.Count()];
			for (int i = 0; i < purchases.Count(); i++)
			{
				itemsPurchased[i] = purchases[i].productId;
			}
			GoogleIAB.consumeProducts(itemsPurchased);
		}
	}

	void queryInventoryFailedEvent(string error)
	{
		Debug.Log("queryInventoryFailedEvent: " + error);

		// Retries once: when offline, on the first report of connectivity; when online, after a
		// single 30-second tick. Both subscriptions live as long as the Root object, and a further
		// failure schedules another retry.
		if (!game.InternetConnectionAvailable.Value)
		{
			game.InternetConnectionAvailable
				.Where(available => available)
				.Take(1)
				.Subscribe(_ => { FetchIAPItemsFromGoogle(); })
				.AddTo(root);
		}
		else
		{
			Observable.Interval(TimeSpan.FromSeconds(30))
				.Take(1)
				.Subscribe(_ => { FetchIAPItemsFromGoogle(); })
				.AddTo(root);
		}
	}

	void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
	{
		Debug.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
	}

	void purchaseSucceededEvent(GooglePurchase purchase)
	{
		Debug.Log("purchaseSucceededEvent: " + purchase.ToString());
		// The reward is not granted here; it follows only when consumption succeeds.
		GoogleIAB.consumeProduct(purchase.productId);
	}

	void purchaseFailedEvent(string error, int response)
	{
		Debug.Log("purchaseFailedEvent: " + error + ", response: " + response);
		// Closes the popup, publishes the failure and shows the check-connection banner, as
		// consumePurchaseFailedEvent also does.
		m_UI.CloseBlockingLoadingPopUp();
		IAPNotCompleted.Value = new IAPNotCompleted(m_currentlyActiveIAP, "Failed", error);
		m_UI.MakeNotificationBannerObject(loc.Text("Main.notification.checkConnection"));
	}

	void consumePurchaseSucceededEvent(GooglePurchase purchase)
	{
		Debug.Log("consumePurchaseSucceededEvent: " + purchase);
		m_UI.CloseBlockingLoadingPopUp();
		IAPItem item;
		// A consumed product missing from Items closes the popup without granting anything or
		// publishing IAPCompleted.
		if (Items.TryGetValue(purchase.productId, out item))
		{
			
			// The reward is granted before IAPCompleted is published.
			game.IAPBought(item);
			IAPCompleted.Value = new IAPTransactionState()
			{
				Item = item,
				State = purchase
			};
			m_UI.MakeNotificationBannerObject(loc.Text("Main.notification.gemsBought", item.Reward.RewardAmount.ToString()));
		}
	}

	void consumePurchaseFailedEvent(string error)
	{
		Debug.Log("consumePurchaseFailedEvent: " + error);
		m_UI.CloseBlockingLoadingPopUp();
		IAPNotCompleted.Value = new IAPNotCompleted(m_currentlyActiveIAP, "Failed", error);
		m_UI.MakeNotificationBannerObject(loc.Text("Main.notification.checkConnection"));
	}
}
