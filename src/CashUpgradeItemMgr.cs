/*
 * This drives one upgrade button. Init fills the title, description and price, instantiates the
 * background image, shows the seed icon for seed-priced items and binds the button's interactable
 * state to an affordability stream. buy charges the item's currency, or routes a risky seed
 * purchase through the confirmation popup. Awake finds that popup by a fixed scene path, so the
 * object must exist when this component wakes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using Zenject;

public class CashUpgradeItemMgr : MonoBehaviour 
{
	[Inject] protected GameService game;
	[Inject] private BoosterTexts boosterTexts;
	[Inject] private GameInstantiator instantiator;
	
	public UpgradeItem item;
	public Text UpgradePrice;
	public Text UpgradeValue;
	public Text UpgradeTitle;
	public GameObject coinIcon;
	public GameObject seedIcon;
	public GameObject ImageParent;
	/// <summary>
	/// This is assigned in Init and stays null until then.
	/// </summary>
	public IObservable<bool> ItemBuyable;
    private DangerousSeedsPopupMgr m_dangerousSeedsPopupMgr;
	
	private void Awake() {
		m_dangerousSeedsPopupMgr = GameObject.Find("HUD/menus/seedPurchaseConfirmation").GetComponent<DangerousSeedsPopupMgr>();
	}

	public void Init (UpgradeItem item)
	{
		this.item = item;
		
		UpgradeTitle.text = boosterTexts.getTitle( item);
		UpgradeValue.text = boosterTexts.getText( item);
		UpgradePrice.text = Big.BigString.ToString( item.price, 2);
		
		GameObject bg = instantiator.Instantiate( "UpgradeItems/upgradeImg"+upgradeBgName());
		bg.transform.SetParent (ImageParent.transform, false);
		
		// Only seed currency swaps the icons. Otherwise the prefab's icon state is left as it is.
		if( item.booster.Currency == BoosterCurrency.currencySeeds)
		{
			coinIcon.SetActive( false);
			seedIcon.SetActive( true);
		}
		
		Button button = GetComponent<Button>();
		// The stream starts with false, so the button is disabled until the item becomes
		// available. Each availability signal then switches to the matching money stream and
		// compares it to the price, and DistinctUntilChanged drops repeated values. itemAvailable
		// emits at most once, so only one money subscription is made.
		ItemBuyable = Observable.Return(false)
			.Concat( itemAvailable()
				.SelectMany( moneyObservable())
				.Select( money => money >= item.price)
				.DistinctUntilChanged());
        // AddTo ties the subscription to this GameObject, so it ends when the object is destroyed.
        ItemBuyable.SubscribeToInteractable(button)
			.AddTo( this);
	}

	private string upgradeBgName()
	{
		if( item.isGlobal()) 
		{
			return globalBgName();
		}
		return plotBgName();
	}

	private string globalBgName ()
	{
		switch (item.booster.BoosterType) {
			case BoosterType.profit: 			return "AllProfits";
			case BoosterType.cutTime: 		return "AllTimes";
			case BoosterType.seedBoost: 	return "SeedBoost";
			default: 											return "AllProfits";
		}
	}

	private string plotBgName ()
	{
		switch (item.booster.BoosterType) {
			case BoosterType.profit: 				return "ProfitX";
			case BoosterType.addToStack: 	return "AddToStack";
			case BoosterType.cutTime: 			return "CutTime";
			case BoosterType.cutPrice: 			return "CutPrice";
			case BoosterType.seedBoost:		return "SeedBoost";
			case BoosterType.unlockFarmer: 	return "UnlockFarmer";
			default:														  return "ProfitX";
		}
	}

	protected IObservable<Big.BigDouble> moneyObservable ()
	{
		// Cash items watch Money; any other currency watches PrestigePoints.
		return item.booster.Currency == BoosterCurrency.currencyCash ? game.Player.Money : game.Player.PrestigePoints;
	}
	
	protected PlotManager plotManager()
	{
		GameObject plot;
		// The plot is looked up by name in game.Plots. An unknown name yields null, which is
		// passed on to the purchase calls.
		if( game.Plots.TryGetValue( item.PlotName(), out plot))
		{
			return plot.GetComponent<PlotManager>();
		}
		return null;
	}

	protected IObservable<bool> itemAvailable ()
	{
		if( item.isGlobal()) {
			return Observable.Return( true);
		}
		PlotManager manager = plotManager();
		if( manager != null) {
			// A plot item becomes available the first time Locked emits false. Take(1) then
			// completes, so a later relock does not disable the button again.
			return manager.State.Locked.Where( l => !l) .Take( 1);
		}
		// If the plot is not found, Never keeps ItemBuyable at its initial false.
		return Observable.Never<bool>();
	}
	
	public void buy ()
	{
		if( item.booster.Currency == BoosterCurrency.currencyCash) {
			game.BuyCashUpgrade( item, plotManager());
		}
		else if (game.Player.PrestigePoints.Value > (item.price * 2)) 
		{
			// Direct purchase happens only when PrestigePoints exceed twice the price. With a
			// price of 10, a balance of 25 buys at once, while 20 opens the popup.
			game.BuySeedUpgrade( item, plotManager());
		}
		else
		{
			//Confirmation Popup
			m_dangerousSeedsPopupMgr.setItemToBePurchased (item);
			// The popup has just received the item, so its confirm buys this upgrade.
			game.UI.OpenDangerousSeedsPopup();
		}
	}
}
