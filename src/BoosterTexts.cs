/*
 * Each booster type maps to a localization key, which is filled with the plot's localized name and
 * a number taken from the booster's multiplier. getTitle and getText choose the global or plot
 * variant through item.isGlobal(). For plot items they first resolve item.PlotKey() to text. Types
 * without a key fall back to the plot name plus the enum name. All output goes through the
 * injected localization field, so these methods need the container to have injected it first.
 */
using UnityEngine;
using Zenject;

/**
 * Localized titles and descriptions for global and plot boosters
 */
class BoosterTexts 
{
	[Inject]
	private LocalizationService localization;

	public string getTitle (UpgradeItem item)
	{
		// The plot variant gets the already localized plot name, not the raw key.
		return item.isGlobal() ? globalTitle( item.booster) : plotTitle( localization.Text( item.PlotKey()), item.booster);
	}

	public string plotTitle (string plot, Booster booster)
	{
		switch (booster.BoosterType) {
			case BoosterType.profit: 			return localization.Text( "CODE.Booster.Plot.Profit.Title", plot);
			case BoosterType.addToStack: 	return localization.Text( "CODE.Booster.Plot.AddToStack.Title", plot);
			case BoosterType.unlockFarmer: 	return localization.Text( "CODE.Booster.Plot.UnlockAutomator.Title", plot);
			case BoosterType.cutPrice: 		return localization.Text( "CODE.Booster.Plot.CutPrice.Title", plot);
			case BoosterType.cutTime: 		return localization.Text( "CODE.Booster.Plot.CutTime.Title", plot);
			// Unmapped types, such as seedBoost, produce text like "Carrots seedBoost" instead of
			// a localized string.
			default: 										return plot + " " + booster.BoosterType.ToString();
		}
	}

	public string plotText (string plot, Booster booster)
	{
		switch (booster.BoosterType) {
			// Profit and addToStack show the raw multiplier, while cutPrice and cutTime convert it
			// to a discount percentage.
			case BoosterType.profit: 			return localization.Text( "CODE.Booster.Plot.Profit.Text", plot, booster.Multiplier);
			case BoosterType.addToStack: 	return localization.Text( "CODE.Booster.Plot.AddToStack.Text", plot, booster.Multiplier);
			case BoosterType.unlockFarmer: 	return localization.Text( "CODE.Booster.Plot.UnlockAutomator.Text", plot);
			case BoosterType.cutPrice: 		return localization.Text( "CODE.Booster.Plot.CutPrice.Text", plot, toDiscountPercentage( booster.Multiplier));
			case BoosterType.cutTime: 		return localization.Text( "CODE.Booster.Plot.CutTime.Text", plot, toDiscountPercentage( booster.Multiplier));
			default: 										return plot + " " + booster.BoosterType.ToString();
		}
	}

	/// <summary>
	/// Global boosters are only mapped for profit, cutTime and seedBoost. Any other type shows just
	/// its enum name.
	/// </summary>
	public string globalTitle (Booster booster)
	{
		switch (booster.BoosterType) {
			case BoosterType.profit: 			return localization.Text( "CODE.Booster.Global.Profit.Title");
			case BoosterType.cutTime: 		return localization.Text( "CODE.Booster.Global.CutTime.Title");
			case BoosterType.seedBoost: 	return localization.Text( "CODE.Booster.Global.SeedBoost.Title");
			default: 										return booster.BoosterType.ToString();
		}
	}

	public string getText (UpgradeItem item)
	{
		return item.isGlobal() ? globalText( item.booster) : plotText( localization.Text( item.PlotKey()), item.booster);
	}

	public string globalText (Booster booster)
	{
		switch (booster.BoosterType) {
			case BoosterType.profit: 			return localization.Text( "CODE.Booster.Global.Profit.Text", booster.Multiplier);
			case BoosterType.cutTime: 		return localization.Text( "CODE.Booster.Global.CutTime.Text", toDiscountPercentage( booster.Multiplier));
			// A seed boost is shown as its gain over 1; for example, a multiplier of 1.5 displays
			// "50".
			case BoosterType.seedBoost: 	return localization.Text( "CODE.Booster.Global.SeedBoost.Text", seedBoostPercentage( booster.Multiplier));
			default: 										return booster.BoosterType.ToString();
		}
	}

	public string itemBought (Booster booster)
	{
		// The seed banner is used only for seed currency. Every other currency gets the gold
		// banner.
		if( booster.Currency == BoosterCurrency.currencySeeds)
		{
			return localization.Text( "CODE.Booster.Banner.SeedBought.Text");
		}
		return localization.Text( "CODE.Booster.Banner.GoldBought.Text");
	}

	protected string seedBoostPercentage (float multiplier)
	{
		// For example, 1.25 becomes (0.25 × 100) = 25, shown as "25". Mathf.Round sends exact
		// halves to the even integer.
		return Mathf.Round( (multiplier - 1f) * 100f).ToString();
	}

	protected string toDiscountPercentage (float multiplier)
	{
		// For example, 0.8 becomes (1 − 0.8) × 100 = 20, shown as "20". A multiplier above 1 gives
		// a negative number.
		return Mathf.Round( (1f - multiplier) * 100f).ToString();
	}

	public string levelUpText (string plotKey, Booster booster)
	{
		switch (booster.BoosterType) {
			case BoosterType.profit:
				return localization.Text( "CODE.Milestones.Profit.Text", localization.Text( plotKey), booster.Multiplier);
			case BoosterType.cutTime:
			// cutTime and every type other than profit share the Cuttime text. It scales the
			// multiplier by 100 directly (0.5 shows 50) and does not invert it the way
			// toDiscountPercentage does.
			default:
				return localization.Text( "CODE.Milestones.Cuttime.Text", localization.Text( plotKey), booster.Multiplier * 100f);
		}
	}
}
