/*
 * Reaches GachaService, which the game keeps internal, by reflection through GachaBoxManager's
 * injected gacha field, and calls its private methods by name. Give writes an UnlockPiece into the
 * service's UnlockedPieces reactive property. The asserts show that this adds the piece to the
 * card, levels full cards up and discovers crops. The tests cover opening a box, the image crop of
 * a masked piece, weighted random pieces, card levels and bonuses, the gift campaign and the
 * parsing of campaign dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Gacha boxes, puzzle pieces, cards, farm mastery, the gift campaign.
public class GachaTests
{
    /// <summary>
    /// These flags select instance members, public or not, so GachaService's private methods can be
    /// found.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // GachaService is internal to the game: reached through the box manager's injected field.
    static object Gacha()
    {
        return typeof(GachaBoxManager).GetField("gacha", All).GetValue(GameHost.Find("GachaBoxManager").GetComponent<GachaBoxManager>());
    }

    static object Invoke(object o, string method, params object[] args)
    {
        // The method is found by name alone, so args must match its parameters in order; the tests
        // cast the boxed result Invoke returns.
        return o.GetType().GetMethod(method, All).Invoke(o, args);
    }

    static CardData Card(string crop)
    {
        return Play.Get<GameService>().Player.CardDatas.First(c => c.IngredientName == crop);
    }

    // Gives a piece the way a box or the gift does: through GachaService.UnlockedPieces.
    static void Give(string crop, int position)
    {
        CardData card = Card(crop);
        // Gacha() is looked up twice here, once for the field's type and once for the instance;
        // both calls read the same field.
        var pieces = (ReactiveProperty<UnlockPiece>)Gacha().GetType().GetField("UnlockedPieces").GetValue(Gacha());
        // ToList copies the unlocked positions, so this snapshot does not change when the card
        // does.
        pieces.Value = new UnlockPiece { IngredientName = crop, PreviousLevel = card.CardLevels.Value, PreviousPlatinumLevel = card.PlatinumLevels.Value,
            PreviouslyUnlocked = card.UnlockedPieces.ToList(), Position = position };
    }

    [Fact]
    public void OpeningABoxPutsAPieceInACardAndShowsIt()
    {
        Play.Start();
        // One box is opened, then 6 s let the opening sequence run.
        Play.Cmd("call GachaBoxManager GachaBoxManager.OpenGachaBox", "wait 6");
        PlayerData player = Play.Get<GameService>().Player;
        // Four unopened boxes remain, and the manager's text shows the same count.
        Assert.Equal(4, player.UnopenedNormalGachaBoxes.Value);
        Assert.Contains("GachaBoxManager/UnopenedBoxesText: 4", GameHost.Show("GachaBoxManager"));
        // Exactly one card received one piece. A locked card shows the unknown-piece effect; any
        // other card has its crop named in the found text.
        CardData card = Assert.Single(player.CardDatas, c => c.UnlockedPieces.Count == 1);
        Assert.True(card.CardLevels.Value == CardLevel.Locked
            ? GameHost.Find("GachaBoxManager/PuzzleUnknownPieceDiscoveredEffect").activeSelf
            : GameHost.Find("GachaBoxManager/CropPieceFoundText").GetComponent<Text>().text.Contains(card.IngredientName));
        Assert.True(GameHost.Find("HUD/GachaboxOpenSequence").activeSelf);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void AMaskedPieceShowsThePartOfThePictureUnderIt()
    {
        // A 400 × 200 frame over a 512 × 256 picture; a centred 100 × 100 piece whose left edge is 100 and bottom
        // edge 50 from the frame's.
        GameObject frame = new GameObject("frame", typeof(RectTransform));
        ((RectTransform)frame.transform).sizeDelta = new Vector2(400, 200);
        GameObject piece = new GameObject("piece", typeof(RectTransform), typeof(Image));
        piece.transform.SetParent(frame.transform, false);
        // The piece's centre sits 50 left of the frame's. With its 100 × 100 size, its left edge
        // is 100 from the frame's left edge and its bottom edge 50 from the frame's bottom.
        piece.transform.localPosition = new Vector3(-50, 0, 0);
        piece.AddComponent<ParentMask>().sourceTexture.Value = Sprite.Create(new Texture2D(512, 256), new Rect(0, 0, 512, 256), new Vector2(0.5f, 0.5f));
        // The picture is 1.28 times the frame in both directions (512/400 and 256/200), so 100, 50
        // and 100 become 128, 64 and 128.
        Rect crop = piece.GetComponent<Image>().sprite.rect;
        Assert.Equal(new[] { 128f, 64f, 128f, 128f }, new[] { crop.x, crop.y, crop.width, crop.height });
        // The frame is destroyed so it does not stay in the world the later tests share.
        UnityEngine.Object.Destroy(frame);
    }

    [Fact]
    public void RandomPiecesFollowRarityWeightsAndUniqueOnesAreNew()
    {
        Play.Start();
        object gacha = Gacha();
        // crops table: nine common (weight 4), Pumpkins uncommon (3), Sheep rare (2): 41 in all.
        const int draws = 41000;
        // 41000 draws give 1000 per unit of weight: sheep should come near 2000, pumpkins near
        // 3000 and each common crop near 4000.
        var counts = new Dictionary<string, int>();
        for (int i = 0; i < draws; i++)
        {
            var piece = (UnlockPiece)Invoke(gacha, "RandomizePiece", 0, false);
            // Each position lies inside the grid size for that card's level.
            Assert.InRange(piece.Position, 0, (int)Invoke(gacha, "cardGridMaxAmount", Card(piece.IngredientName).CardLevels.Value) - 1);
            counts[piece.IngredientName] = counts.GetValueOrDefault(piece.IngredientName) + 1;
        }
        // The tolerances sit around 2/41, 3/41 and 4/41, which are about 0.049, 0.073 and 0.098.
        Assert.InRange(counts["Sheep"] / (double)draws, 2 / 41.0 - 0.004, 2 / 41.0 + 0.004);
        Assert.InRange(counts["Pumpkins"] / (double)draws, 3 / 41.0 - 0.005, 3 / 41.0 + 0.005);
        Assert.InRange(counts["Carrots"] / (double)draws, 4 / 41.0 - 0.006, 4 / 41.0 + 0.006);

        CardData carrots = Card("Carrots");
        // Carrot positions 0 to 2 are taken, so unique draws must skip them.
        carrots.UnlockedPieces.Add(0); carrots.UnlockedPieces.Add(1); carrots.UnlockedPieces.Add(2);
        for (int i = 0; i < 300; i++)
        {
            var piece = (UnlockPiece)Invoke(gacha, "RandomizePiece", 0, true);
            Assert.DoesNotContain(piece.Position, Card(piece.IngredientName).UnlockedPieces);
        }
        // Every card full: no unique piece is left, and the purchase fails.
        foreach (CardData card in Play.Get<GameService>().Player.CardDatas)
            for (int p = 0; p < (int)Invoke(gacha, "cardGridMaxAmount", card.CardLevels.Value); p++)
                if (!card.UnlockedPieces.Contains(p)) card.UnlockedPieces.Add(p);
        // With every grid full no unique piece exists, and the purchase returns false.
        Assert.False((bool)Invoke(gacha, "BuyUniquePiece"));
    }

    [Fact]
    public void FullCardsLevelUpRaiseTheBonusAndDiscoverCrops()
    {
        Play.Start();
        GameService game = Play.Get<GameService>();
        object gacha = Gacha();
        PlotManager carrots = game.Plots["Carrots"].GetComponent<PlotManager>();
        CardData card = Card("Carrots");
        // profit(1000) is taken before any card change, as the base the bonuses are compared with.
        Big.BigDouble before = carrots.profit(1000);

        // Four gifts with a repeated 1 fill three of the Bronze card's four places.
        Give("Carrots", 0); Give("Carrots", 1); Give("Carrots", 1); Give("Carrots", 2);
        Assert.Equal(CardLevel.Bronze, card.CardLevels.Value); // the duplicate is not added
        Assert.Equal(3, card.UnlockedPieces.Count);
        // The fourth place fills the Bronze grid. The card moves to Silver with an empty grid and
        // Bronze as its achieved level, worth 100 %, so profit doubles.
        Give("Carrots", 3);
        Assert.Equal(CardLevel.Silver, card.CardLevels.Value);
        Assert.Empty(card.UnlockedPieces);
        Assert.Equal(CardLevel.Bronze, card.AchievedLevel.Value);
        Assert.Equal(100, (int)Invoke(gacha, "BonusPercentage", card));
        Assert.True(carrots.profit(1000) == before * (Big.BigDouble)2);
        Play.Get<GameSettings>().PercentBonusForBronze = 50; // a bonus below 100 % counts too
        Assert.True(carrots.profit(1000) == before * (Big.BigDouble)1.5);

        // Platinum repeats: each full Platinum grid adds a platinum level and 100 %.
        card.CardLevels.Value = CardLevel.Platinum;
        // At Platinum, before any full grid, the bonus reads 600 %. The loop expects 1000 % after
        // the first 16-piece grid and 1100 % after the second.
        Assert.Equal(600, (int)Invoke(gacha, "BonusPercentage", card));
        for (int round = 1; round <= 2; round++)
        {
            for (int p = 0; p < 16; p++) Give("Carrots", p);
            Assert.Equal(CardLevel.Platinum, card.CardLevels.Value);
            Assert.Equal(round, card.PlatinumLevels.Value);
            Assert.Empty(card.UnlockedPieces);
            Assert.Equal(900 + 100 * round, (int)Invoke(gacha, "BonusPercentage", card));
        }

        // A full unlock puzzle of an undiscovered crop discovers it for the next season.
        for (int p = 0; p < 4; p++) Give("Sheep", p);
        // Four pieces fill the locked sheep puzzle. The card becomes Bronze with no bonus yet, and
        // the crop enters the farm state and this season's discovered plots.
        Assert.Equal(CardLevel.Bronze, Card("Sheep").CardLevels.Value);
        Assert.True(game.Player.FarmState.ContainsKey("Sheep"));
        Assert.Contains("Sheep", game.Player.NonDefaultPlotsDiscoveredThisSeason);
        Assert.Equal(0, (int)Invoke(gacha, "BonusPercentage", Card("Sheep")));
        // The 0.1 s wait lets the mastery view order its cards and show the carrot badge at +1100
        // %.
        Play.Cmd("wait 0.1");
        Transform cards = GameHost.Find("FarmMasteryManager/CardContainer").transform;
        Assert.Equal(new[] { "CardCarrots", "CardPumpkins", "CardCows", "CardSheep", "CardPigs" },
            Enumerable.Range(0, 5).Select(i => cards.GetChild(i).name));
        Assert.Contains(GameHost.Show("FarmMasteryManager"), l => l.EndsWith("CardCarrots/puzzleBonusBadge(Clone)/bonusAmount: +1100%"));
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void GiftCampaignGivesAPieceAtSessionStartOnlyWhileItRuns()
    {
        Play.Start();
        GameService game = Play.Get<GameService>();
        RudolfManager rudolf = GameHost.Find("RudolfManager").GetComponent<RudolfManager>();
        Assert.Contains(rudolf.CampaignData, c => c.PlotName == "Pumpkins" && c.CampaignEnd == new DateTime(2027, 7, 1));
        DateTime now = UnbiasedTime.Instance.Now();
        // A sheep campaign running from yesterday to tomorrow replaces the default data; 100 is
        // the value the gift timer is reset to, as asserted below.
        rudolf.CampaignData = new List<GiftBoxCampaignData> { new GiftBoxCampaignData("Sheep", CardLevel.Gold, now.AddDays(-1), now.AddDays(1), 100, "GachaGift.Topic.Autumn") };
        game.Player.MostPlotsUnlocked.Value = 9;
        game.Player.RudolfTimer.Value = 1;
        // The 1.5 s wait runs out the one-second timer, which stops at 0.
        Play.Cmd("wait 1.5");
        Assert.Equal(0f, game.Player.RudolfTimer.Value);
        game.Player.SessionNumber.Value++; // a new session starts
        // The session start gave sheep piece 0, set the timer back to 100 and shows the campaign's
        // topic text.
        Assert.Equal(new[] { 0 }, Card("Sheep").UnlockedPieces.ToArray());
        Assert.Equal(100f, game.Player.RudolfTimer.Value);
        Assert.Equal("Autumn gift: Sheep", rudolf.GachaGiftTopicText.text);

        // This campaign ended two days ago, so even with the timer at 0 a new session gives no
        // piece.
        rudolf.CampaignData = new List<GiftBoxCampaignData> { new GiftBoxCampaignData("Sheep", CardLevel.Gold, now.AddDays(-9), now.AddDays(-2), 100, "GachaGift.Topic.Autumn") };
        game.Player.RudolfTimer.Value = 0;
        game.Player.SessionNumber.Value++;
        Assert.Single(Card("Sheep").UnlockedPieces);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void CampaignDatesAndCooldownAreParsed()
    {
        Assert.Equal(new DateTime(2026, 12, 1), GiftBoxCampaignData.parseDateTime("2026-12-01"));
        // Text that is not a date gives a far-future fallback.
        Assert.Equal(new DateTime(3000, 1, 1), GiftBoxCampaignData.parseDateTime("soon"));
        // The count after X moves the start on by that many months, weeks or days: seven months,
        // two weeks, three days.
        Assert.Equal(new DateTime(2027, 7, 1), GiftBoxCampaignData.parseEndDate("2026-12-01", "monthX7"));
        Assert.Equal(new DateTime(2025, 10, 15), GiftBoxCampaignData.parseEndDate("2025-10-01", "weekX2"));
        Assert.Equal(new DateTime(2025, 10, 4), GiftBoxCampaignData.parseEndDate("2025-10-01", "dayX3"));
        // A period without X gives the start plus one day.
        Assert.Equal(new DateTime(2025, 10, 2), GiftBoxCampaignData.parseEndDate("2025-10-01", "fortnight"));
        // The cooldown is read in hours and returned in seconds: 24 gives 86400.
        Assert.Equal(24 * 3600f, GiftBoxCampaignData.parseCooldown("24"));
        // An unknown level name gives Locked.
        Assert.Equal(CardLevel.Locked, GiftBoxCampaignData.toCardLevel("Diamond"));
    }
}
