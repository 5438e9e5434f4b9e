using System;
using System.Linq;
using Big;
using Prime31;
using UnityEngine;
using Xunit;

// The gem shop, golden items and in-app purchases through the host's scenes.
public class ShopTests
{
    /// <summary>
    /// Each call presses the debug menu's add-gems button once; SettingsTests expects one press to
    /// give 150 gems.
    /// </summary>
    static void AddGems(int times)
    {
        for (int i = 0; i < times; i++) Play.Cmd("call HUD/menus/debugMenu DebugMenuManager.debugAddGems");
    }

    // The gems as the HUD shows them.
    static string Gems()
    {
        return GameHost.Find("HUD/gems/gemText").GetComponent<UnityEngine.UI.Text>().text;
    }

    /// <summary>
    /// Returns the reward text of the IAP pack shown in the contextual offer slot, for example "550
    /// gems".
    /// </summary>
    static string Offered(UIManager ui)
    {
        return ui.ContextualIAPOfferPlaceholderPosition.GetComponent<IAPMenuItem>().RewardText.text;
    }

    [Fact]
    public void GemShopGoldenItemAndGemPackPurchase()
    {
        Play.Start();
        UIManager ui = GameHost.Find("HUD").GetComponent<UIManager>();
        PlayerData player = Play.Get<PlayerData>();
        IAPService iaps = Play.Get<IAPService>();
        GoldenItemManager golden = GameHost.Find("GoldenItemManager").GetComponent<GoldenItemManager>();
        // Gem items and IAP packs are built into these containers at start: five gem rows and
        // three packs.
        Assert.Equal(5, GameHost.Find("HUD/GemItemTransform").transform.childCount);
        Assert.Equal(3, GameHost.Find("HUD/IAPTransform").transform.childCount);

        AddGems(1);
        Play.Cmd("call HUD UIManager.OpenImprovementsMenu true",
            "call HUD/GemItemTransform/GemItemBanner(Clone) GemMenuItem.Buy", "wait 0.1");
        // The first gem banner costs 50 of the 150 added gems, leaving 100, and buying it sets the
        // profit multiplier to 3 and unlocks the golden doghouse.
        Assert.Equal("100", Gems());
        Assert.Equal(3, player.gemBonusMultiplier.Value);
        Assert.Contains("Doghouse", player.UnlockedGoldenItemIDs);
        Assert.True(golden.m_goldenDoghouse.activeSelf);
        Assert.False(golden.m_normalDoghouse.activeSelf);
        // The bought item's badge is hidden after the purchase.
        Assert.False(GameHost.Find("HUD/GemItemTransform/GemItemBanner(Clone)").GetComponent<GemMenuItem>().Badge.activeSelf);
        Assert.Contains("notification/content/NotificationBanner(Clone)/NotificationText: Thank you! Your profits are now x3", GameHost.Show("notification"));
        // Once the doghouse is owned, the gem offer slot moves on to the golden tractor.
        Assert.Equal("Golden tractor", ui.GemOfferPlaceholderPosition.GetComponent<GemMenuItem>().Title.text);

        // 250 gems for the bird with 100 held: nothing is bought, the 550 pack is offered.
        Assert.False(ui.NotEnoughGemsPopup.activeSelf);
        Play.Get<GemShopManager>().BuyGemItem("gemPurchasePack04");
        Assert.True(ui.NotEnoughGemsPopup.activeSelf);
        Assert.Equal("100", Gems());
        Assert.DoesNotContain("Bird", player.UnlockedGoldenItemIDs);
        // 150 gems are missing, so the offer is the 550 pack.
        Assert.Equal("550 gems", Offered(ui));

        // The billing stand-in answers unpaid.
        IAPMenuItem offer = ui.ContextualIAPOfferPlaceholderPosition.GetComponent<IAPMenuItem>();
        // Buying shows the loading popup at once; the billing answer arrives on a later frame,
        // which hides the popup again.
        offer.Buy();
        Assert.True(ui.LoadingPopUp.activeSelf);
        Play.Cmd("wait 0.1");
        Assert.False(ui.LoadingPopUp.activeSelf);
        Assert.Equal("100", Gems());
        // An unpaid answer leaves the gems at 100, reports "Failed" through IAPNotCompleted and
        // shows no thanks popup.
        Assert.Equal("Failed", iaps.IAPNotCompleted.Value.Status);
        Assert.False(ui.ThanksPopup.activeSelf);

        // AnswerPaid is reset in finally so that a failing step cannot leave later tests with paid
        // purchases.
        GoogleIAB.AnswerPaid = true;
        try
        {
            offer.Buy();
            Play.Cmd("wait 0.2");
        }
        finally
        {
            GoogleIAB.AnswerPaid = false;
        }
        // 650 is the 100 held plus the 550 pack, reported as product "gems_medium".
        Assert.Equal("650", Gems());
        Assert.True(ui.ThanksPopup.activeSelf);
        Assert.False(ui.LoadingPopUp.activeSelf);
        Assert.Equal("gems_medium", iaps.IAPCompleted.Value.Item.ProductID);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void GemItemKindsApplyTheirRewards()
    {
        string dir = Play.Start();
        Play.Cmd("tap Plot_Carrots");
        GameService game = Play.Get<GameService>();
        GemShopManager shop = Play.Get<GemShopManager>();
        PlayerData player = game.Player;
        // Five presses give 750 gems.
        AddGems(5);

        shop.BuyGemItem("gemPurchasePack01");
        shop.BuyGemItem("gemPurchasePack01");
        // Each pack01 purchase adds 3 to the multiplier, so two purchases make 6.
        Assert.Equal(6, player.gemBonusMultiplier.Value);

        // Time skips move an unlocked plot's farming back; locked plots stay.
        PlotState carrots = game.Plots["Carrots"].GetComponent<PlotManager>().State;
        DateTime cows = game.Plots["Cows"].GetComponent<PlotManager>().State.FarmingStarted.Value;
        // Each pair is a gem item and the hours that item moves FarmingStarted back: 4, 24 and
        // 168.
        foreach (var skip in new[] { Tuple.Create("gemPurchasePack02", 4), Tuple.Create("gemPurchasePack03", 24), Tuple.Create("gemPurchasePack04", 168) })
        {
            DateTime started = carrots.FarmingStarted.Value;
            shop.BuyGemItem(skip.Item1);
            Assert.Equal(started.AddHours(-skip.Item2), carrots.FarmingStarted.Value);
        }
        // Cows is still locked here, so its FarmingStarted must be unchanged by all three skips.
        Assert.Equal(cows, game.Plots["Cows"].GetComponent<PlotManager>().State.FarmingStarted.Value);
        Assert.Equal("320", Gems());

        // Seeds without a reset: at once while they are more than half the seeds held, else after the warning.
        player.GenerationLifeTimeEarnings.Value = new BigDouble(1e12);
        BigDouble seeds = game.calculateNewPrestigePoints(player.GenerationLifeTimeEarnings.Value);
        // With held = 2s − 1, the s new seeds are more than half of what is held, so the first
        // purchase goes through without asking.
        BigDouble held = seeds * 2 - 1;
        player.PrestigePoints.Value = held;
        shop.BuyGemItem("gemPurchasePack05");
        Assert.Equal(held + seeds, player.PrestigePoints.Value);
        Assert.Equal("220", Gems());
        Play.Cmd("call HUD UIManager.closeMenus test");
        // After that purchase held is 3s − 1, and s is no longer more than half of it, so the
        // warning popup opens and no gems are spent yet.
        shop.BuyGemItem("gemPurchasePack05");
        Assert.True(game.UI.SeedsWarningPopup.activeSelf);
        Assert.Equal("220", Gems());
        Play.Cmd("call HUD/menus/seedPurchaseConfirmation DangerousSeedsPopupMgr.confirm");
        // Confirming pays 100 gems, adds another s seeds and unlocks the golden boat.
        Assert.Equal(held + seeds + seeds, player.PrestigePoints.Value);
        Assert.Equal("120", Gems());
        Assert.False(game.UI.SeedsWarningPopup.activeSelf);
        Assert.Contains("Boat", player.UnlockedGoldenItemIDs);

        // Packs 06 and 07 are listed once nine plots were unlocked: gacha boxes and a golden piece.
        player.MostPlotsUnlocked.Value = 9;
        Play.Cmd("call HUD/menus/debugMenu DebugMenuManager.Save");
        Play.Start(dir, skipTutorial: false);
        Assert.Equal(7, GameHost.Find("HUD/GemItemTransform").transform.childCount);
        // After Play.Start the player and shop are new objects, so both are fetched again.
        player = Play.Get<PlayerData>();
        shop = Play.Get<GemShopManager>();
        int boxes = player.UnopenedNormalGachaBoxes.Value;
        // Unlocked pieces are summed over all cards, because pack07 adds exactly one piece to some
        // card.
        int pieces = player.CardDatas.Sum(c => c.UnlockedPieces.Count);
        shop.BuyGemItem("gemPurchasePack06");
        Assert.Equal(boxes + 3, player.UnopenedNormalGachaBoxes.Value);
        shop.BuyGemItem("gemPurchasePack07");
        Assert.Equal(pieces + 1, player.CardDatas.Sum(c => c.UnlockedPieces.Count));
        Assert.Contains("Sickle", player.UnlockedGoldenItemIDs);
        // Packs 06 and 07 together cost 110 of the 120 gems.
        Assert.Equal("10", Gems());
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void NotEnoughGemsOffersTheSmallestPackCoveringTheMissingGems()
    {
        Play.Start();
        UIManager ui = GameHost.Find("HUD").GetComponent<UIManager>();
        // The popup offers the smallest pack covering the missing gems: 50 missing gives the 100
        // pack, and 600 missing gives the 1200 pack.
        ui.OpenNotEnoughGemsPopup(50);
        Assert.Equal("100 gems", Offered(ui));
        ui.OpenNotEnoughGemsPopup(600);
        Assert.Equal("1200 gems", Offered(ui));
        // When no pack covers 5000, the largest, 1200, is offered.
        ui.OpenNotEnoughGemsPopup(5000);
        Assert.Equal("1200 gems", Offered(ui));
        AddGems(1);
        // With the 150 gems from one press held, only 50 of the 200 are missing, so the 100 pack
        // is offered.
        ui.OpenNotEnoughGemsPopup(200);
        Assert.Equal("100 gems", Offered(ui));
    }
}
