/*
 * Tests buying a plot, collecting crops, levelling up and buying production stacks through the
 * host's scenes, then the price, milestone and profit formulas and spends refused for low funds.
 * Values are read from the running scene's services and UI text, and BigDouble amounts are turned
 * into doubles by D for the comparisons.
 */
using System;
using System.Globalization;
using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Buy a plot, farm and collect, level up, plant more (stacks and milestones).
public class PlotTests
{
    /// <summary>
    /// Parses the invariant string form, so amounts compare as plain doubles.
    /// </summary>
    static double D(BigDouble b) { return double.Parse(b.ToString(), CultureInfo.InvariantCulture); }

    /// <summary>
    /// Looks the plot up in GameService's plot map rather than by scene object name.
    /// </summary>
    static PlotManager Plot(string crop) { return Play.Get<GameService>().Plots[crop].GetComponent<PlotManager>(); }

    static string Text(string path) { return GameHost.Find(path).GetComponent<Text>().text; }

    [Fact]
    public void UnlockCarrotsWaitCollectThroughTheScenes()
    {
        Play.Start();
        PlayerData player = Play.Get<PlayerData>();
        // With no money the tap does nothing and Cows stays locked, while Carrots unlocks for
        // free.
        Play.Cmd("tap Plot_Cows");
        Assert.True(Plot("Cows").State.Locked.Value);
        Assert.Equal(0, D(player.Money.Value));

        Play.Cmd("tap Plot_Carrots", "wait 0.1");
        PlotManager carrots = Plot("Carrots");
        Assert.False(carrots.State.Locked.Value);
        Assert.True(carrots.State.Farming.Value);
        // A swipe before the 0.6 s crop is ready collects nothing.
        Play.Cmd("swipe Plot_Carrots");
        Assert.Equal(0, D(player.Money.Value));

        player.Experience.Value = 9; // one collect short of level 2 (player_xp: 0, 10, ...)
        // After 0.8 s the crop is ready, and the collect pays 1 coin and 1 experience, which
        // reaches level 2 and its reward of 10 gems.
        Play.Cmd("wait 0.8", "swipe Plot_Carrots", "wait 0.1");
        Assert.Equal(1, D(player.Money.Value));
        Assert.Equal(10, player.Experience.Value);
        Assert.Equal(2, Play.Get<GameService>().PlayerXp.PlayerLevel.Value);
        Assert.Equal(10, D(player.Gems.Value));
        Assert.True(carrots.State.Farming.Value);
        Assert.Equal(0f, carrots.State.AccumulatedCrop.Value);
        Assert.Contains("HUD/money/moneyText: 1", GameHost.Show("HUD/money"));
        Assert.Equal("2", Text("HUD/PlayerXP_CurrentLevel"));
        Assert.Equal("10", Text("HUD/gems/gemText"));
        player.Experience.Value = 2e12f; // past the last threshold (1e12): the last level, a full bar
        Assert.Equal(10, Play.Get<GameService>().PlayerXp.PlayerLevel.Value);
        // At the top level, NextLevel stays on the last threshold and the bar is full.
        Assert.Equal(1000000000000L, Play.Get<GameService>().PlayerXp.NextLevel.Value.level);
        Assert.Equal(1f, GameHost.Find("HUD").GetComponent<UIManager>().PlayerXPSlider.value);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void HoldingThePlantButtonBuysStacksUpToAMilestone()
    {
        Play.Start();
        GameService game = Play.Get<GameService>();
        Play.Cmd("tap Plot_Carrots", "wait 0.8", "swipe Plot_Carrots",
            "call HUD/menus/debugMenu DebugMenuManager.debugAddMoney",
            "tap HUD/PlantToggle", "call HUD UIManager.ToggleUpgradeMenu");
        // The one collected coin plus the debug grant leave 891.
        Assert.Equal(891, D(game.Player.Money.Value));
        Assert.True(game.UI.UpgradeMenu.activeSelf);
        Assert.True(game.UI.MenuOpen.Value);

        PlotManager carrots = Plot("Carrots");
        GameObject button = GameHost.Find("HUD/UpgradePanelTransform/upgradeItem_Carrots/parent/m_addStackButton");
        PointerEventData e = new PointerEventData(EventSystem.current);
        // Entering the add-stack button starts the hold, which buys repeatedly until the pointer
        // leaves.
        foreach (IPointerEnterHandler h in button.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(e);
        GameHost.Frames(0.2f);
        Assert.Equal(1f, carrots.State.ProductionAmount.Value); // the first buy comes after ~0.26 s
        GameHost.Frames(0.5f);
        foreach (IPointerExitHandler h in button.GetComponents<IPointerExitHandler>()) h.OnPointerExit(e);
        float held = carrots.State.ProductionAmount.Value;
        // The count depends on frame timing, so only a range is checked; after exit the amount
        // must not change.
        Assert.InRange(held, 3f, 9f);
        GameHost.Frames(0.2f);
        Assert.Equal(held, carrots.State.ProductionAmount.Value);

        // each stack cost round(3 × 1.1^(n-1)) for the amount n it was bought at
        double paid = Enumerable.Range(1, (int)held - 1).Sum(n => Math.Round(3 * Math.Pow(1.1f, n - 1), MidpointRounding.AwayFromZero));
        Assert.Equal(891 - paid, D(game.Player.Money.Value), 6);

        Assert.Equal(0.6f, carrots.IngredientReadyTime.Value, 4);
        UpgradeManager panel = button.transform.parent.GetComponent<UpgradeManager>();
        while (carrots.State.ProductionAmount.Value < 10) panel.AddToStack();
        Play.Cmd("wait 0.1");
        Assert.Equal(0.3f, carrots.IngredientReadyTime.Value, 4); // milestone 10: cutTimeX0.5
        Assert.Contains(GameHost.Show("notification/content"), l => l.Contains("Carrots milestone!"));
        // The price label shows the new stack price as an invariant number.
        Assert.Equal(D(carrots.StackPrice.Value).ToString(CultureInfo.InvariantCulture), Text("HUD/UpgradePanelTransform/upgradeItem_Carrots/parent/m_addToStackPrice"));
        Assert.Equal("10", Text("HUD/UpgradePanelTransform/upgradeItem_Carrots/parent/m_growingAmountText"));
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void StackPriceMilestonesProfitAndRefusedSpends()
    {
        Play.Start();
        GameService game = Play.Get<GameService>();
        PlayerData player = game.Player;
        Play.Cmd("tap Plot_Carrots");
        PlotManager carrots = Plot("Carrots");
        PlotEconomyData economy = carrots.Data.Economy;

        // stack price: initial × multiplier^(n-1) × the plot's price multiplier, rounded while small
        carrots.State.ProductionAmount.Value = 30;
        // At amount 30: 3 × 1.1^29 ≈ 52.3, giving 52. A price multiplier of 0.5 gives 26.2, which
        // rounds to 26.
        Assert.Equal(Math.Round(3 * Math.Pow(1.1f, 29), MidpointRounding.AwayFromZero), D(carrots.StackPrice.Value));
        carrots.State.PriceMultiplier.Value = 0.5f;
        Assert.Equal(Math.Round(1.5 * Math.Pow(1.1f, 29), MidpointRounding.AwayFromZero), D(carrots.StackPrice.Value));

        // milestones (10 cutTime x0.5, 25 profit x2, 50 cutTime x0.5, 100 profit x3, 250 profit x2) apply from their level on
        Assert.Equal(1f, economy.CurrentMilestoneProfitMultiplier(24));
        Assert.Equal(2f, economy.CurrentMilestoneProfitMultiplier(25));
        // At 250 the profit milestones multiply as 2 × 3 × 2 = 12, while below 25 the multiplier
        // is 1.
        Assert.Equal(12f, economy.CurrentMilestoneProfitMultiplier(250));
        Assert.Equal(0.6f, economy.MilestonedProductionTime(9), 4);
        // At 50 both time halvings apply: 0.6 × 0.5 × 0.5 = 0.15.
        Assert.Equal(0.15f, economy.MilestonedProductionTime(50), 4);
        Assert.Equal(25f, economy.NextMilestone(10));
        Assert.Equal(10f, economy.PreviousMilestone(24));

        // profit: seeds × milestone × plot and global upgrades × seed multiplier × gem bonus × mastery
        Assert.Equal(30, D(carrots.profit(15))); // milestone x2 at 30
        player.PrestigePoints.Value = 50;                      // 1 + 50 × 2% = 2
        carrots.State.SeedUpgradeProfitMultiplier.Value = 3;
        player.CashUpgradeItems.Add(game.CashUpgrades.IdToItem["Carrots_3"]);  // Carrots profit x2
        player.CashUpgradeItems.Add(game.CashUpgrades.IdToItem["player__1"]);  // all profits x2
        player.gemBonusMultiplier.Value = 3;
        player.CardDatas.First(c => c.IngredientName == "Carrots").CardLevels.Value = CardLevel.Silver; // Bronze done: +100 %
        // The factors are milestone 2, seeds 2, seed upgrade 3, Carrots_3 2, player__1 2, gem
        // bonus 3 and mastery 2, which multiply to 288.
        Assert.Equal(2 * 2 * 3 * 2 * 2 * 3 * 2, D(carrots.profit(1)));

        // spends refused on low funds: nothing bought, nothing taken
        player.Money.Value = 5;
        // 5 coins are below the 52-coin stack price, so the amount stays at 30.
        Assert.False(game.BuyProductionStack(carrots));
        Assert.Equal(30f, carrots.State.ProductionAmount.Value);
        game.BuyPlot(Plot("Cows"));
        Assert.True(Plot("Cows").State.Locked.Value);
        Assert.Equal(5, D(player.Money.Value));
        // 51 seeds exceed the 50 held, and a gem spend of 1 is refused. Spending exactly the 5
        // coins held succeeds and leaves 0.
        Assert.False(game.SpendFunds(51, GameService.CurrencyType.seed));
        Assert.False(game.SpendFunds(1, GameService.CurrencyType.gem));
        Assert.True(game.SpendFunds(5, GameService.CurrencyType.coin));
        Assert.Equal(0, D(player.Money.Value));
    }
}
