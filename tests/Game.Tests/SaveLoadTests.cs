/*
 * Checks that a player survives SaveLoad's JSON round trip. The plot, cash-upgrade and
 * seed-upgrade tables are parsed and bound in a Zenject container together with EncryptorImpl, and
 * then injected into a SaveLoad. A new player built from an empty JSON object gets money, gems,
 * two plot states, upgrades from both tables, a friend farmer with a picture and a pay-day timer.
 * It is then written to text and read back. The test checks that rewriting gives identical text
 * and that upgrade items come back as the tables' own objects.
 */
using System;
using System.Linq;
using Big;
using UnityEngine;
using Xunit;
using Zenject;

// The save's JSON: SaveLoad.PlayerToJSON and JSONToPlayer over the shipped tables.
public class SaveLoadTests
{
    [Fact]
    public void PlayerWithPlotsUpgradesAndFriendFarmersSurvivesTheSaveJson()
    {
        Application.persistentDataPath = Play.NewDataDir(); // shipped tables; friend pictures go here
        PlotDatas plots = PlotDatas.parse();
        CashUpgrades cash = CashUpgrades.parse(plots);
        SeedUpgrades seeds = SeedUpgrades.parse(plots);
        // The tables must be bound before Inject, because SaveLoad takes them from this container
        // to turn upgrade ids back into items.
        DiContainer container = new DiContainer();
        container.Bind<PlotDatas>().ToInstance(plots);
        container.Bind<CashUpgrades>().ToInstance(cash);
        container.Bind<SeedUpgrades>().ToInstance(seeds);
        container.Bind<Encryptor>().ToInstance(new EncryptorImpl());
        SaveLoad saveLoad = new SaveLoad();
        container.Inject(saveLoad);

        // An empty JSON object yields a fresh player with defaults, including a generated playerId
        // that the round trip must keep.
        PlayerData player = saveLoad.JSONToPlayer(new JSONObject()); // a new player, as DoLoad makes one
        player.Money.Value = BigDouble.create(1.5, 400);
        player.Gems.Value = 42L;
        PlotState carrots = new PlotState();
        carrots.Locked.Value = false;
        carrots.Farming.Value = true;
        carrots.FarmingStarted.Value = new DateTime(2026, 12, 1, 10, 30, 0);
        carrots.ProductionAmount.Value = 25;
        carrots.Farmer.Value = true;
        carrots.FriendFarmers.Add("f1");
        player.FarmState["Carrots"] = carrots;
        // A default PlotState is stored for Cows so the reload can be checked to restore its
        // default locked state, while Carrots was explicitly unlocked.
        player.FarmState["Cows"] = new PlotState();
        player.CashUpgradeItems.Add(cash.IdToItem["Carrots_1"]);
        // One global cash upgrade and one non-global seed upgrade are picked so that both kinds of
        // id are written and resolved again.
        player.CashUpgradeItems.Add(cash.levels.First(u => u.isGlobal()));
        player.SeedUpgradeItems.Add(seeds.levels.First(u => !u.isGlobal()));
        player.FriendFarmers["f1"] = new FriendFarmer("f1", "Ann", true) { ProfilePicture = new Texture2D(2, 2) };
        player.PayDayTimer.Value = 3600;

        string text = saveLoad.PlayerToJSON(player).ToString();
        PlayerData back = saveLoad.JSONToPlayer(JSONObject.Create(text));

        // Writing the reloaded player must give byte-identical text, so any field the reader drops
        // or changes would show up here.
        Assert.Equal(text, saveLoad.PlayerToJSON(back).ToString());
        Assert.Equal(player.playerId, back.playerId);
        Assert.Equal(player.Money.Value, back.Money.Value);
        Assert.Equal(player.CashUpgradeItems, back.CashUpgradeItems); // the tables' own items, found again by id
        // Assert.Same needs reference identity: the reader must look the id up in SeedUpgrades
        // rather than build a new item.
        Assert.Same(player.SeedUpgradeItems[0], back.SeedUpgradeItems[0]);
        Assert.False(back.FarmState["Carrots"].Locked.Value);
        Assert.True(back.FarmState["Cows"].Locked.Value);
        Assert.Equal(new[] { "f1" }, back.FarmState["Carrots"].FriendFarmers);
        Assert.Equal("Ann", back.FriendFarmers["f1"].Name);
        Assert.NotNull(back.FriendFarmers["f1"].ProfilePicture);
        // CardDatas come back with one entry per plot in the table, even though the test player
        // set none.
        Assert.Equal(plots.NameToData.Count, back.CardDatas.Count);
    }
}
