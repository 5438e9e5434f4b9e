using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The shipped tables (src/Resources/Config), parsed by the game's own code into the objects the jobs use.
public class TablesTests
{
    [Fact]
    public void EveryShippedTableParsesAndItsLinksHold()
    {
        Play.Start(); // a fresh data folder: nothing cached, so every table is the shipped one

        // crops → ingredients → milestones
        PlotDatas plots = Play.Get<PlotDatas>();
        string[] defaults = Enumerable.Range(1, 9).Select(p => plots.getDefaultPlotNameForPosition(p)).ToArray();
        Assert.All(defaults, (name, i) => Assert.Equal(i + 1, plots.NameToData[name].FarmPosition));
        Assert.Contains(plots.NameToData.Values, p => p.Rarity != PlotRarity.common);
        Assert.All(plots.NameToData.Values, p =>
        {
            Assert.Equal(p.Economy.ID, p.Economy.Milestones.Name);
            Assert.NotEmpty(p.Economy.Milestones.Levels);
        });

        // upgrades, cash_upgrades, seedUpgrades, seedUpgrades2: every plot upgrade names a crop; every crop can get a farmer
        List<UpgradeItem> cash = Play.Get<CashUpgrades>().levels, seeds = Play.Get<SeedUpgrades>().levels;
        Assert.All(cash.Concat(seeds).Where(u => !u.isGlobal()), u => Assert.Contains(u.PlotName(), plots.NameToData.Keys));
        Assert.All(plots.NameToData.Keys, crop => Assert.Contains(cash, u => u.PlotName() == crop && u.booster.BoosterType == BoosterType.unlockFarmer));
        Assert.Contains(cash, u => u.isGlobal());
        Assert.Contains(seeds, u => u.isGlobal());
        var boosters = cash.Concat(seeds).Select(u => u.booster.BoosterType)
            .Concat(plots.NameToData.Values.SelectMany(p => p.Economy.Milestones.Levels).Select(l => l.Booster.BoosterType));
        Assert.Equal(Enum.GetValues(typeof(BoosterType)).Cast<BoosterType>().OrderBy(b => b), boosters.Distinct().OrderBy(b => b));

        // player_xp: ascending from 0, as PlayerXp counts levels
        List<long> xp = PlayerXpLevel.parseLevels().Select(l => l.level).ToList();
        Assert.Equal(0, xp[0]);
        Assert.Equal(xp.OrderBy(x => x), xp);

        // iap, gems, achievements, localnotifications, gachagifts
        Assert.All(Play.Get<IAPService>().Items.Values, i => Assert.True(i.Reward.RewardAmount > 0));
        Dictionary<string, GemItem> gems = Play.Get<GemShopManager>().Items;
        Assert.Contains("gemPurchasePack06", gems.Keys);
        Assert.Contains("gemPurchasePack07", gems.Keys);
        Assert.Equal(Enum.GetValues(typeof(GemShopManager.RewardType)).Length, gems.Values.Select(g => g.rewardType).Distinct().Count());
        Assert.NotEmpty(Play.Get<AchievementService>().Items);
        Assert.NotEmpty(Play.Get<NotificationService>().Items);
        List<GiftBoxCampaignData> campaigns = GameHost.Find("RudolfManager").GetComponent<RudolfManager>().CampaignData;
        Assert.Equal(2, campaigns.Count);
        Assert.All(campaigns, c => Assert.Contains(c.PlotName, plots.NameToData.Keys));

        // Ads/frequencies, Ads/networks: every placement capped; every weighted network is a known one
        Assert.Equal(Enum.GetValues(typeof(AdPlacement)).Length - 1, FrequencyCaps.parse().Count);
        Assert.All(NetworkWeights.parseLevels().SelectMany(l => l).Where(w => w.weight > 0), w => Assert.NotEqual(AdNetwork.None, w.value));
        Assert.Empty(Play.Exceptions);
    }
}
