/*
 * A confirmation popup that holds one pending purchase, either an upgrade item or a gem item. Each
 * setter clears the other and sets the matching warning text. confirm buys whichever item is set
 * and closes the popup with an event name.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using Zenject;

public class DangerousSeedsPopupMgr : MonoBehaviour
{
	[Inject]
	private GameService game;

    [Inject]
    private GemShopManager gemShopManager;

    [Inject]
    private LocalizationService loc;

    private UpgradeItem cashItemToBePurchased;
    private GemItem gemItemToBePurchased;

	public Text WarningText;

    public void setItemToBePurchased(UpgradeItem itm)
    {
        cashItemToBePurchased = itm;
        // Clearing the other field stops confirm from buying an item left over from an earlier
        // opening.
        gemItemToBePurchased = null;
        WarningText.text = loc.Text("boots.purchaseWarningText01");
    }

    public void setGemItemToBePurchased(GemItem itm)
    {
        gemItemToBePurchased = itm;
        cashItemToBePurchased = null;
        WarningText.text = loc.Text("boots.purchaseWarningText02");
    }

    public void confirm()
	{
        // The upgrade item is checked first, but the setters make sure that at most one of the two
        // is set.
        if (cashItemToBePurchased != null)
        {
            // This path buys without the twice-the-price check that CashUpgradeItemMgr.buy
            // applies.
            game.BuySeedUpgrade (cashItemToBePurchased, plotManager ());
            game.UI.CloseDangerousSeedsPopup("DangerousSeedItemPurchased");
        }
        else if(gemItemToBePurchased != null)
        {
            gemShopManager.BuyGemItem(gemItemToBePurchased, true);
            game.UI.CloseDangerousSeedsPopup("DangerousGemItemPurchased");
        }
        else
        {
            Debug.Log("Dangerous Seed Item Not Recognized");
        }
	}

	private PlotManager plotManager()
	{
		GameObject plot;
		// This is only reached from confirm's first branch, where cashItemToBePurchased is known
		// to be set.
		if( game.Plots.TryGetValue( cashItemToBePurchased.PlotName(), out plot))
		{
			return plot.GetComponent<PlotManager>();
		}
		return null;
	}
}
