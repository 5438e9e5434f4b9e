/*
 * Drives one store button. SetupIAP fills the title, gem amount and image from the configured
 * item. Once the service reports store data fetched, the store's title and price replace the
 * localized text. Buy starts a purchase tagged "store".
 */
using UnityEngine;
using DG.Tweening;
using Zenject;
using CouchLib;
using CouchLib.Base;
using UnityEngine.UI;
using LocalizationKeys;
using ASUI;
using UniRx;
using UniRx.Triggers;

public class IAPMenuItem : MonoBehaviour
{
	[Inject]
	private IAPService IAPs;

	[Inject]
	private LocalizationService localization;

	[Inject]
	private GameService game;

	public Text PriceString;
	public Text RewardText;
	public Text Title;
	public GameObject ImageParent;

	[Inject]
	private GameInstantiator instantiator;

	private IAPItem m_item;

	void Start()
	{
		PriceString.text = localization.Text("CODE.IapItem.Price.Text");
		// ProductDataFetched is a ReactiveProperty, so if data is already fetched this fires at
		// once; SetupIAP must have run first because m_item is read.
		IAPs.ProductDataFetched
			.Where(fetched => fetched)
			.Subscribe(_ => { SetupIAPFromAppStore(); })
			.AddTo(this);
	}

	public void Buy()
	{
		IAPs.BuyIAP(m_item, "store");
	}

	public void SetupIAP(IAPItem itm)
	{
		m_item = itm;
		Title.text = localization.Text(itm.Name);
		RewardText.text = localization.Text("CODE.IapItem.AmountOfGems.Text", itm.Reward.RewardAmount.ToString());
		if(ImageParent != null)
		{
			// Loads a prefab named after the item, e.g. Name "Pack1" gives "IAPItems/IAPImgPack1".
			var path = "IAPItems/IAPImg" + itm.Name;
			GameObject go = instantiator.Instantiate(path);
			go.transform.SetParent(ImageParent.transform, false);
		}
	}
		
	public void SetupIAPFromAppStore()
	{
		var dic = m_item.asDictionary();
		// Keys are absent when asDictionary caught an error, which leaves the localized text in
		// place.
		if(dic.ContainsKey("Title"))
		Title.text = dic["Title"];
		if(dic.ContainsKey("Price"))
		PriceString.text = dic["Price"];

	}

	public void closeNotEnoughGemsPopup(string exitReason)
	{
		game.UI.CloseNotEnoughGemsPopUp(exitReason);
	}
}
