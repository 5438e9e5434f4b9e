/*
 * One entry in the gem shop. SetupGemItem fills the title, reward text, price and images from a
 * GemItem, and Buy passes its product ID to GemShopManager. Start then keeps the reward text in
 * step with the player's gem bonus multiplier. It also hides the badge once the item's
 * world-object name is among the unlocked golden item IDs. Start reads m_item, so SetupGemItem
 * must be called before Unity runs Start, for example in the same frame as instantiation.
 */
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using UniRx;
using Zenject;

public class GemMenuItem : MonoBehaviour
{
	[Inject]
	private GameService game;

	[Inject] private GemShopManager gemShopManager;
	[Inject] private LocalizationService localization;
	[Inject] private GameInstantiator instantiator;

	public Text PriceString = null;
	public Text RewardText = null;
	public Text Title = null;

	public GameObject Badge = null;

	public GameObject ImageParent;
	public GameObject BadgeImageParent;

	private GemItem m_item;

	// Use this for initialization
	private void Start()
	{
		// A ReactiveProperty sends its current value on subscribe, so updateText runs once here.
		// AddTo(this) ends each subscription when this object is destroyed.
		game.Player.gemBonusMultiplier.Subscribe(_ => { updateText(); }).AddTo(this);

		//are we already collected?
		if (this.game.Player.UnlockedGoldenItemIDs.Contains(m_item.worldObject.ToString()))
		{
			Badge.SetActive(false);
		}

		//runtime collect
		this.game.Player.UnlockedGoldenItemIDs
			.ObserveAdd()
			.Where(newItem => newItem.Value.CompareTo(m_item.worldObject.ToString()) == 0) //this compares the type of the added obType against this items
			.Subscribe(_ => Badge.SetActive(false)).AddTo(this);
	}

	public void Buy()
	{
		gemShopManager.BuyGemItem(m_item.ProductID);
	}

	private void updateText()
	{
		// Only pack01's text carries the multiplier; for other items the text written by
		// SetupGemItem stays as it is.
		if (m_item.RewardText.CompareTo("boots.gemPurchasePack01.text") == 0)
		{
			// A multiplier of 1 is shown as 0 and any other value as itself, so 3 shows 3.
			int suffixVal = game.Player.gemBonusMultiplier.Value == 1
				? 0
				: game.Player.gemBonusMultiplier.Value;
			RewardText.text = localization.Text(m_item.RewardText, suffixVal);
		}
	}

	public void SetupGemItem(GemItem itm)
	{
		int suffixVal = game.Player.gemBonusMultiplier.Value == 1
			? 0
			: game.Player.gemBonusMultiplier.Value;

		this.m_item = itm;

		this.Title.text = localization.Text(itm.Title);

		if (itm.RewardText.CompareTo("boots.gemPurchasePack01.text") == 0)
		{
			
			this.RewardText.text = localization.Text(itm.RewardText, suffixVal);
		}	
		else if (itm.RewardText.CompareTo("boots.gemPurchasePack06.text") == 0)
		{
			// Pack06's text shows the configured GachaBoxesWithGemPurchase, which is 3 by default.
			this.RewardText.text = localization.Text(itm.RewardText, game.settings.GachaBoxesWithGemPurchase);
		}
		else
		{
			this.RewardText.text = localization.Text(itm.RewardText);
		}

		this.PriceString.text = itm.Price.ToString();
		//the image name is formatted as "GemItems/" + ProductID
		string resourcePath = "GemItems/" + this.m_item.ProductID;
		GameObject newGoImage = this.instantiator.Instantiate(resourcePath);
		// Passing false keeps the local transform, so the image lays out inside ImageParent rather
		// than keeping its world position.
		newGoImage.transform.SetParent(ImageParent.transform, false);
		
		// Only items with a world object get a bonus image, loaded from "GemItems/bonusImg"
		// followed by the ObType name.
		if (itm.worldObject != GemShopManager.ObType.None)
		{
			resourcePath = "GemItems/" + "bonusImg" + itm.worldObject;
			GameObject newBadgeImage = this.instantiator.Instantiate(resourcePath);
			newBadgeImage.transform.SetParent(BadgeImageParent.transform, false);
		}
	}
}
