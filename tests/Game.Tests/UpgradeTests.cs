/*
 * Checks cash and seed upgrades: buying them through the office scene, the totals that
 * CurrentCashUpgrades and CurrentSeedUpgrades keep, and each booster type bought directly through
 * GameService. Seed purchases either go through at once or open the dangerous-seeds confirmation,
 * depending on the seeds held against the price. BigDouble values are compared as doubles through
 * D.
 */
using System.Globalization;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Cash and seed upgrades in the office (ImprovementManager, CashUpgradeItemMgr, the dangerous-seeds popup).
public class UpgradeTests
{
    const string Office = "ImprovementManager/";

    /// <summary>
    /// Converts through the invariant-culture string, so exponent forms such as 1.5E+3 also parse.
    /// </summary>
    static double D(BigDouble b) { return double.Parse(b.ToString(), CultureInfo.InvariantCulture); }

    static PlotManager Plot(string crop) { return Play.Get<GameService>().Plots[crop].GetComponent<PlotManager>(); }

    static string Text(string path) { return GameHost.Find(path).GetComponent<Text>().text; }

    /// <summary>
    /// A row counts as buyable when its Button is interactable.
    /// </summary>
    static bool Buyable(string row) { return GameHost.Find(Office + row).GetComponent<Button>().interactable; }

    [Fact]
    public void OfficeBuysCashAndSeedUpgradesThroughTheScenes()
    {
        Play.Start();
        GameService game = Play.Get<GameService>();
        PlayerData player = game.Player;
        // Two swipes and two debugAddMoney presses are interleaved; the exact product asserted
        // below depends on this order.
        Play.Cmd("tap Plot_Carrots", "wait 0.8", "swipe Plot_Carrots", "call HUD/menus/debugMenu DebugMenuManager.debugAddMoney",
            "wait 0.7", "swipe Plot_Carrots", "call HUD/menus/debugMenu DebugMenuManager.debugAddMoney",
            "call HUD UIManager.OpenImprovementsMenu false", "wait 0.1");
        Assert.Equal(892 * 891, D(player.Money.Value));

        // the cheapest 20 unowned upgrades by price, global and per plot, plus the quick slot
        Assert.Equal(20, GameHost.Find(Office + "CashUpgradeContainer").transform.childCount);
        Assert.Equal("Carrots farmer", Text(Office + "CashUpgradeContainer/UpgradeItem_Carrots_1/UpgradeTitle"));
        Assert.Equal("1K", Text(Office + "CashUpgradeContainer/UpgradeItem_Carrots_1/UpgradePrice"));
        Assert.Equal("All profits x2", Text(Office + "CashUpgradeContainer/UpgradeItem_player__1/UpgradeValue"));
        Assert.NotNull(GameHost.Find(Office + "QuickUpgradeItem_Carrots_1"));
        Assert.True(Buyable("CashUpgradeContainer/UpgradeItem_Carrots_1"));
        // A row for a locked plot is shown but not buyable, even when the price is affordable.
        Assert.False(Buyable("CashUpgradeContainer/UpgradeItem_Cows_1")); // 50K affordable, but Cows is locked

        // a cash upgrade: the Carrots farmer
        Play.Cmd("call " + Office + "CashUpgradeContainer/UpgradeItem_Carrots_1 CashUpgradeItemMgr.buy", "wait 0.1");
        Assert.Equal(892 * 891 - 1000, D(player.Money.Value));
        Assert.True(Plot("Carrots").State.Farmer.Value);
        Assert.Equal(1, game.FarmerCount.Value);
        Assert.Null(GameHost.Find(Office + "CashUpgradeContainer/UpgradeItem_Carrots_1"));
        // The bought row leaves, and the next cheapest unowned upgrade fills its place, keeping 20
        // rows.
        Assert.Equal(20, GameHost.Find(Office + "CashUpgradeContainer").transform.childCount);
        // The quick slot moves on to the next upgrade, player__1.
        Assert.NotNull(GameHost.Find(Office + "QuickUpgradeItem_player__1"));
        Assert.Contains(GameHost.Show("notification/content"), l => l.EndsWith("Upgrade bought!"));

        // the farmer collects round after round by itself (0.6 s each); one swipe takes them all
        Play.Cmd("back", "wait 1.5");
        float crop = Plot("Carrots").State.AccumulatedCrop.Value;
        // About 1.5 s at 0.6 s per round gives two or so rounds; the range leaves room for frame
        // timing.
        Assert.InRange(crop, 2f, 4f);
        Play.Cmd("swipe Plot_Carrots");
        // The swipe adds the collected crop to the money, one coin per unit at this point.
        Assert.Equal(892 * 891 - 1000 + crop, D(player.Money.Value));

        // seed upgrades: with more than twice the price in seeds, bought at once
        Play.Cmd("call HUD/menus/debugMenu DebugMenuManager.debugAddSeeds",
            "call " + Office + "SeedUpgradeContainer/UpgradeItem_Carrots_1 CashUpgradeItemMgr.buy", "wait 0.1");
        // The debug seeds minus the Carrots_1 seed price leave 9.
        Assert.Equal(9, D(player.PrestigePoints.Value));
        Assert.Equal(11f, Plot("Carrots").State.ProductionAmount.Value);
        // The expected bonus text fits 2% per seed times 9 seeds.
        Assert.Equal("18%", Text("HUD/CurrentSeedBonusText"));

        // otherwise the dangerous-seeds confirmation opens, and confirm buys
        GameObject popup = GameHost.Find("HUD/menus/seedPurchaseConfirmation");
        // player_2 costs 5 seeds; 9 is not more than twice that, so the confirmation opens.
        Play.Cmd("call " + Office + "SeedUpgradeContainer/UpgradeItem_player_2 CashUpgradeItemMgr.buy");
        Assert.True(popup.activeSelf);
        Assert.NotEqual("", Text("HUD/menus/seedPurchaseConfirmation/WarningText"));
        // While the popup is open nothing is spent.
        Assert.Equal(9, D(player.PrestigePoints.Value));
        Play.Cmd("call HUD/menus/seedPurchaseConfirmation DangerousSeedsPopupMgr.confirm", "wait 0.1");
        Assert.False(popup.activeSelf);
        // Confirming spends the 5 seeds: 9 − 5 = 4.
        Assert.Equal(4, D(player.PrestigePoints.Value));
        Assert.Contains(player.SeedUpgradeItems, i => i.id == "player_2");
        Assert.Equal("52%", Text("HUD/CurrentBonusPerSeedText"));
        // 208% is the 52% per-seed bonus times the 4 seeds held.
        Assert.Equal("208%", Text("HUD/CurrentSeedBonusText"));
        // a row that comes in while the confirmation is closed finds it too
        Play.Cmd("call " + Office + "CashUpgradeContainer/UpgradeItem_player__1 CashUpgradeItemMgr.buy", "wait 0.1");
        Assert.Equal(20, GameHost.Find(Office + "CashUpgradeContainer").transform.childCount);

        // With fewer than 20 left unowned, each is shown once.
        UpgradeItem[] all = game.CashUpgradesForCurrentFarm().ToArray();
        // Marks all but the last five current-farm upgrades as owned, so only five stay unowned.
        foreach (UpgradeItem item in all.Take(all.Length - 5).Where(i => !player.CashUpgradeItems.Contains(i))) player.CashUpgradeItems.Add(item);
        Play.Cmd("wait 0.1");
        // With fewer than 20 unowned, each remaining one gets exactly one row.
        Assert.Equal(5, GameHost.Find(Office + "CashUpgradeContainer").transform.childCount);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void CurrentUpgradeTotals()
    {
        // Builds an item at price 1 with a booster parsed from the given name.
        UpgradeItem Item(string id, string booster) { return new UpgradeItem(id, 1, Booster.parseBooster(booster)); }
        // The same checks run against CurrentCashUpgrades and CurrentSeedUpgrades, which must
        // total upgrades in the same way.
        foreach (bool seeds in new[] { false, true })
        {
            ReactiveCollection<UpgradeItem> items = new ReactiveCollection<UpgradeItem>();
            ReactiveProperty<float> profit, cutTime, seedBonus;
            if (seeds) { CurrentSeedUpgrades s = new CurrentSeedUpgrades(items); profit = s.currentProfitMultiplier; cutTime = s.currentCutTimeMultiplier; seedBonus = s.currentSeedBonusPercentage; }
            else { CurrentCashUpgrades c = new CurrentCashUpgrades(items); profit = c.currentProfitMultiplier; cutTime = c.currentCutTimeMultiplier; seedBonus = c.currentSeedBonusPercentage; }
            Assert.Equal(1f, profit.Value);
            Assert.Equal(1f, cutTime.Value);
            Assert.Equal(0f, seedBonus.Value);

            items.Add(Item("player__1", "profitX2"));
            items.Add(Item("player__4", "profitX1.5"));
            items.Add(Item("Carrots_3", "profitX4"));      // a plot's profit: not global
            items.Add(Item("player__2", "cutTimeX0.9"));
            items.Add(Item("player__3", "seedBoostX1.1"));
            items.Add(Item("Carrots_9", "seedBoostX1.2"));  // seed bonus counts plot items too
            // Only global profits multiply: 2 × 1.5 = 3, while Carrots_3's x4 is left out.
            Assert.Equal(3f, profit.Value, 4);
            Assert.Equal(0.9f, cutTime.Value, 4);
            // The seed bonus sums each boost's excess as a percentage: (1.1 − 1) × 100 + (1.2 − 1)
            // × 100 = 30.
            Assert.Equal(30f, seedBonus.Value, 3);

            items.RemoveAt(0);
            // Removing player__1 recomputes the total from the remaining items: only x1.5 is left.
            Assert.Equal(1.5f, profit.Value, 4);
        }
    }

    [Fact]
    public void EachBoosterTypeOnAPlotAndTheConfirmationBranch()
    {
        string dir = Play.Start();
        GameService game = Play.Get<GameService>();
        PlayerData player = game.Player;
        Play.Cmd("tap Plot_Carrots");
        PlotManager carrots = Plot("Carrots");
        UpgradeItem Cash(string id) { return game.CashUpgrades.IdToItem[id]; }
        UpgradeItem Seed(string id) { return game.SeedUpgrades.IdToItem[id]; }
        // A large balance makes sure price never blocks the purchases that follow.
        player.Money.Value = 1e9;

        game.BuyCashUpgrade(Cash("Carrots_2"), carrots);                   // addToStackX10
        // A stack of 1 plus 10 gives 11.
        Assert.Equal(11f, carrots.State.ProductionAmount.Value);
        double price = D(carrots.StackPrice.Value);
        game.BuyCashUpgrade(Cash("Carrots_4"), carrots);                   // cutPriceX0.9
        Assert.Equal(0.9f, carrots.State.PriceMultiplier.Value, 4);
        // The new stack price is the old one times 0.9, rounded with midpoints away from zero.
        Assert.Equal(System.Math.Round(price * 0.9f, System.MidpointRounding.AwayFromZero), D(carrots.StackPrice.Value));
        game.BuyCashUpgrade(Cash("Carrots_3"), carrots);                   // the plot's profitX2
        Assert.Equal(2f, carrots.CurrentPlotUpgradeProfitMultiplier.Value);
        // The plot's profit upgrade applies only to Carrots; Cows stays at 1.
        Assert.Equal(1f, Plot("Cows").CurrentPlotUpgradeProfitMultiplier.Value);
        game.BuyCashUpgrade(Cash("player__2"), null);                      // all times x0.9
        Assert.Equal(0.3f * 0.9f, carrots.IngredientReadyTime.Value, 4);   // 11 crops: milestone 10 halves 0.6
        Assert.Equal(6f * 0.9f, Plot("Cows").IngredientReadyTime.Value, 4);
        game.BuyCashUpgrade(Cash("player__3"), null);                      // seed bonus +10 %
        // player__3 adds 10 to the 2% per seed, so 100 seeds give 1 + 0.01 × 100 × 12 = 13.
        Assert.Equal(1 + 0.01 * 100 * 12, D(game.PrestigeMultiplier(100)), 4);
        double money = D(player.Money.Value);

        // owned already, or too few coins: nothing
        game.BuyCashUpgrade(Cash("Carrots_2"), carrots);
        Assert.Equal(11f, carrots.State.ProductionAmount.Value);
        Assert.Equal(money, D(player.Money.Value));
        player.Money.Value = 999;
        // The Carrots farmer costs 1000 coins, so with 999 nothing happens.
        game.BuyCashUpgrade(Cash("Carrots_1"), carrots);
        Assert.False(carrots.State.Farmer.Value);
        Assert.Equal(999, D(player.Money.Value));

        // seed upgrades on the plot: profit goes to the plot's seed multiplier; a farmer
        player.PrestigePoints.Value = 100;
        game.BuySeedUpgrade(Seed("Carrots_2"), carrots);
        Assert.Equal(2f, carrots.State.SeedUpgradeProfitMultiplier.Value);
        Assert.Equal(2f, carrots.CurrentPlotUpgradeProfitMultiplier.Value);
        game.BuySeedUpgrade(Seed("Carrots_3"), carrots);
        Assert.True(carrots.State.Farmer.Value);
        // Carrots_2 and Carrots_3 together cost 13 of the 100 seeds.
        Assert.Equal(87, D(player.PrestigePoints.Value));

        // more than twice the price in seeds: bought at once, no confirmation asked
        Text warning = GameHost.Find("HUD/menus/seedPurchaseConfirmation/WarningText").GetComponent<Text>();
        player.PrestigePoints.Value = 11;
        // player_2 costs 5; 11 is more than twice that, so it is bought at once and 6 seeds
        // remain.
        GameHost.Find(Office + "SeedUpgradeContainer/UpgradeItem_player_2").GetComponent<CashUpgradeItemMgr>().buy();
        Assert.Equal("", warning.text);
        Assert.Equal(6, D(player.PrestigePoints.Value));
        Assert.Contains(player.SeedUpgradeItems, i => i.id == "player_2");

        // exactly twice: the confirmation opens; closing it leaves all as it was
        player.PrestigePoints.Value = 4;
        // player_1 costs 2, and 4 is exactly twice that, which is not more, so the popup opens.
        GameHost.Find(Office + "SeedUpgradeContainer/UpgradeItem_player_1").GetComponent<CashUpgradeItemMgr>().buy();
        Assert.NotEqual("", warning.text);
        Assert.True(game.UI.SeedsWarningPopup.activeSelf);
        // Cancelling closes the popup and neither takes seeds nor adds the item.
        game.UI.CloseDangerousSeedsPopup("cancel");
        Assert.False(game.UI.SeedsWarningPopup.activeSelf);
        Assert.Equal(4, D(player.PrestigePoints.Value));
        Assert.DoesNotContain(player.SeedUpgradeItems, i => i.id == "player_1");

        // a saved farmer counts once when the game loads again
        Assert.Equal(1, game.FarmerCount.Value);
        Play.Cmd("pause");
        Play.Start(dir);
        Assert.True(Plot("Carrots").State.Farmer.Value);
        // On reload the saved farmer is counted once, not added again on top of the saved count.
        Assert.Equal(1, Play.Get<GameService>().FarmerCount.Value);
        Assert.Empty(Play.Exceptions);
    }
}
