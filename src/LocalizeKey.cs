/*
 * Gathers every localization key the code looks up into one static class of string constants, so
 * callers refer to a named constant instead of a literal key. Keys reads those constants back by
 * reflection, which makes any new const string added here show up in Keys and DumpToConsole
 * without further changes. The key strings use several prefixes side by side, and each constant is
 * returned exactly as written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Static, so it has no instance fields; only its public const strings count as keys for Keys.
/// </summary>
public static class LocalizeKey
{
	public const string BoosterPlotProfitTitle = "CODE.Booster.Plot.Profit.Title";
	public const string BoosterPlotAddToStackTitle = "CODE.Booster.Plot.AddToStack.Title";
	public const string BoosterPlotUnlockAutomatorTitle = "CODE.Booster.Plot.UnlockAutomator.Title";
	public const string BoosterPlotCutPriceTitle = "CODE.Booster.Plot.CutPrice.Title";
	public const string BoosterPlotCutTimeTitle = "CODE.Booster.Plot.CutTime.Title";
	public const string BoosterPlotProfitText = "CODE.Booster.Plot.Profit.Text";
	public const string BoosterPlotAddToStackText = "CODE.Booster.Plot.AddToStack.Text";
	public const string BoosterPlotUnlockAutomatorText = "CODE.Booster.Plot.UnlockAutomator.Text";
	public const string BoosterPlotCutPriceText = "CODE.Booster.Plot.CutPrice.Text";
	public const string BoosterPlotCutTimeText = "CODE.Booster.Plot.CutTime.Text";
	public const string BoosterGlobalProfitTitle = "CODE.Booster.Global.Profit.Title";
	public const string BoosterGlobalCutTimeTitle = "CODE.Booster.Global.CutTime.Title";
	public const string BoosterGlobalSeedBoostTitle = "CODE.Booster.Global.SeedBoost.Title";
	public const string BoosterGlobalProfitText = "CODE.Booster.Global.Profit.Text";
	public const string BoosterGlobalCutTimeText = "CODE.Booster.Global.CutTime.Text";
	public const string BoosterGlobalSeedBoostText = "CODE.Booster.Global.SeedBoost.Text";
	public const string BoosterBannerGoldBought = "CODE.Booster.Banner.GoldBought.Text";
	public const string BoosterBannerSeedBought = "CODE.Booster.Banner.SeedBought.Text";
	public const string FacebookAddedFarmer = "CODE.Facebook.AddedFarmerForPlot.Text";
	public const string FacebookLoginFailed = "CODE.Facebook.LoginFailed.Text";
	public const string FacebookLoggedIn = "CODE.Facebook.LoggedIn.Text";
	public const string FacebookLoggedOut = "CODE.Facebook.LoggedOut.Text";
	public const string FacebookSelectFarmers = "CODE.Facebook.SelectFarmersForPlot.Text";
	public const string IAPItemBuy = "CODE.IapItem.Price.Text";
	public const string IAPItemAmountOfGems = "CODE.IapItem.AmountOfGems.Text";
	public const string MilestoneLevelUpProfit = "CODE.Milestones.Profit.Text";
	public const string MilestoneLevelUpCuttime = "CODE.Milestones.Cuttime.Text";
	public const string WelcomeBackButtonAdAvailable = "CODE.WelcomeBack.AdAvailable.Button.Text";
	public const string WelcomeBackButtonNoAdAvailable = "CODE.WelcomeBack.NoAdAvailable.Button.Text";
    public const string HarvestNewHarvestText = "CODE.Harvest.NewHarvest.Text";

	/// <summary>
	/// These two keys use the "boots." prefix rather than "CODE.", so a lookup must use the exact
	/// string; the prefix is not added anywhere.
	/// </summary>
	public const string purchaseWarningText01 = "boots.purchaseWarningText01";
	public const string purchaseWarningText02 = "boots.purchaseWarningText02";

	public const string tutorialgoal01 = "tutorial.goal.01";
	public const string tutorialgoal02 = "tutorial.goal.02";
	public const string tutorialgoal03 = "tutorial.goal.03";
	/// <summary>
	/// tutorialgoal032 is a separate key with the value "tutorial.goal.032" and sits between goal
	/// 03 and goal 04.
	/// </summary>
	public const string tutorialgoal032 = "tutorial.goal.032";
	public const string tutorialgoal04 = "tutorial.goal.04";
	public const string tutorialgoal05 = "tutorial.goal.05";
	public const string tutorialgoal06 = "tutorial.goal.06";
	public const string tutorialgoal07 = "tutorial.goal.07";
	public const string tutorialgoal08 = "tutorial.goal.08";

	public const string friendFarmerAdded = "Main.notification.friendFarmerAdded.Text";
	public const string gemsBought = "Main.notification.gemsBought";
	public const string checkConnection = "Main.notification.checkConnection";
	public const string addingFriendFarmerFailed = "Main.notification.friendFarmerAdded.Failed.Text";
	
	public const string forceUpdateBody = "ForceUpdate.Body";
	public const string forceUpdateButton = "ForceUpdate.Button";
	public const string forceUpdateTitle = "ForceUpdate.Title";

    public const string ShoeboxFoundText = "CODE.ShoeboxFound.Text";

    public const string CropNameLevelUp = "CODE.FarmMastery.CropNameLevelUp.text";
    public const string CropNameDiscovered = "CODE.FarmMastery.CropNameDiscovered.text";
    public const string CropNameFound = "CODE.FarmMastery.CropNameFound.text";

    public const string GemShoeboxBuy = "boots.purchaseThankYou07";

    /// <summary>
    /// Used by name as it stands; the value is a full dotted path and is passed through unchanged.
    /// </summary>
    public const string RudolfTimer = "Main.harvestMenuEntry.contentPanel.popupTable.watchToStartButton.eventTimer.eventTimer";

    /// <summary>
    /// Gets the public fields by reflection and keeps only literals, which means the const strings.
    /// GetValue(null) works because consts are static. Every literal here is a string, so the "as
    /// string" cast yields no nulls. Reflection does not promise declaration order, so callers
    /// should not depend on the order of the result.
    /// </summary>
    public static IEnumerable<string> Keys()
    {
        return typeof(LocalizeKey)
            .GetFields()
            .Where(p => p.IsLiteral)
            .Select(p => p.GetValue(null) as string);
    }

    /// <summary>
    /// Writes a single log entry: a "LOCALIZE KEYS" header line followed by one key per line, built
    /// from Keys().
    /// </summary>
    public static void DumpToConsole()
    {
        Debug.Log("LOCALIZE KEYS\n" + string.Join("\n", Keys().ToArray()));
    }
}
