/*
 * Drives the game through Play commands and checks the player data, services and HUD objects that
 * ads change. The first test plays a cloud ad, two sun events and a pay-day ad in order, so each
 * step starts from the state the last one left. The second adds AdHistory entries by hand and
 * watches the capping observable switch on and off. The third loads a network-weight table through
 * the config cache and then shows one ad for each table row.
 */
using System;
using Big;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Rain, sun and pay-day ads through the host's scenes; frequency caps; network weights; failed/skipped ads.
public class AdTests
{
    // A player who played once and has these texts in the config cache (as a fetched remote config leaves them).
    internal static void StartWithCached(string key, string text)
    {
        // Play.Start returns the data directory, and the debug menu's Save writes the first run
        // there. The cache entry is written before the restart so that the second start, in the
        // same directory, reads both the save and the cache at launch.
        string dir = Play.Start();
        Play.Cmd("call HUD/menus/debugMenu DebugMenuManager.Save");
        new StringCache().Cache(key, text);
        Play.Start(dir);
    }

    [Fact]
    public void RainSunAndPaydayAdsThroughTheHud()
    {
        // SunDuration 2 makes the sun event end within the 2.1 s wait further down.
        StartWithCached("Settings", "{\"SunDuration\": 2}");
        GameService game = Play.Get<GameService>();
        PlayerData player = game.Player;
        UIManager ui = GameHost.Find("HUD").GetComponent<UIManager>();
        // The cloud ad is shown only once this wait has made the cloud button pressable.
        Play.Cmd("tap Plot_Carrots", "wait 0.6");
        Assert.True(ui.CloudAnimator.GetComponent<Button>().interactable);

        Play.Cmd("call GameManager GameManager.ShowCloudAd", "wait 0.1");
        // The rain timer starts at 14400 s and has lost at most a second after the 0.1 s wait.
        Assert.InRange(player.RainTimer.Value, 14399f, 14400f);
        Assert.True(ui.RainCountdownHUD.gameObject.activeInHierarchy);
        // The countdown label is the timer passed through formatSeconds, and while it rains the
        // crop bonus equals the settings' RainBonusX.
        Assert.Equal(ui.formatSeconds(player.RainTimer.Value), ui.RainCountdownHUD.text);
        Assert.Equal(game.settings.RainBonusX, game.RainBonusCrop());
        // The finished ad is the only history entry, with placement cloud, and the first ad of the
        // session.
        Assert.Equal(AdPlacement.cloud, Assert.Single(player.AdsWatched).placement);
        Assert.Equal(1, player.AdsInSession);
        Assert.False(ui.CloudAnimator.GetComponent<Button>().interactable); // cool-down
        Play.Cmd("wait 1.1");
        // After 1.1 s more the timer is about one whole second below its start, so it counts down
        // in real seconds.
        Assert.InRange(player.RainTimer.Value, 14398f, 14399f);

        BigDouble money = player.Money.Value;
        Play.Cmd("back", "call GameManager GameManager.ShowSunAd", "wait 0.1"); // the rain popup closed
        Assert.True(game.SunEventOn.Value);
        // The money display is hidden while the sun event runs.
        Assert.False(GameHost.Find("HUD/money").activeSelf);
        Play.Cmd("swipe Plot_Carrots");
        BigDouble total = game.SunEventProfit;
        Assert.True(total > 0);
        // The swipe's profit collects in SunEventProfit and is not yet added to the player's
        // money.
        Assert.Equal(money, player.Money.Value);
        Play.Cmd("wait 2.1");
        // Once SunDuration has passed, the success panel shows the total with two decimals, as
        // BigString formats it.
        Assert.True(ui.m_sunEventSuccessfull.activeSelf);
        Assert.Equal(BigString.ToString(total, 2), ui.SunCollectedProfitText.text);
        // Claiming pays the total; the 2.6 s wait lets the rolling counter on the sun button reach
        // it.
        Play.Cmd("call HUD UIManager.ClaimSunProfits", "wait 2.6");
        Text counter = GameHost.Find("HUD/sunStartButton").GetComponent<SunEventAnim>().RollingProfitText;
        Assert.Equal(BigString.ToString(total, 2), counter.text);
        Assert.Equal(money + total, player.Money.Value);
        Assert.True(GameHost.Find("HUD/money").activeSelf);

        // A second sun event counts and pays its own total only.
        Play.Cmd("call GameManager GameManager.ShowSunAd", "tap Plot_Carrots", "wait 0.7", "swipe Plot_Carrots", "wait 1.5");
        BigDouble second = game.SunEventProfit;
        Assert.True(second > 0);
        Play.Cmd("call HUD UIManager.ClaimSunProfits", "wait 2.6");
        // The counter shows the second total alone while the money holds both, so SunEventProfit
        // began again from zero for the second event.
        Assert.Equal(BigString.ToString(second, 2), counter.text);
        Assert.Equal(money + total + second, player.Money.Value);

        // No pay day has run yet in this test, and the timer holds -1.
        Assert.Equal(-1f, player.PayDayTimer.Value);
        Play.Cmd("call GameManager GameManager.ShowPaydayAd", "wait 0.1");
        // The pay-day ad sets the timer to PayDayTime, less at most a second.
        Assert.InRange(player.PayDayTimer.Value, game.settings.PayDayTime - 1, game.settings.PayDayTime);
        // The session now has four ads: the cloud ad, both sun ads and the pay-day ad.
        Assert.Equal(4, player.AdsInSession);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void FrequencyCapsFollowMinutesPlayedDailyCapAndCoolDown()
    {
        Play.Start();
        FrequencyCaps caps = Play.Get<FrequencyCaps>();
        PlayerData player = Play.Get<PlayerData>();
        // Below 60 minutes played, the cloud cap allows 10 ads a day with a one-minute cool-down.
        // From 60 minutes it allows 20 ads with five minutes, so 59 and 60 test the boundary.
        Assert.Equal(10, caps.CurrentCap(59, AdPlacement.cloud).capSize);
        Assert.Equal(TimeSpan.FromMinutes(1), caps.CurrentCap(59, AdPlacement.cloud).coolDown);
        Assert.Equal(20, caps.CurrentCap(60, AdPlacement.cloud).capSize);
        Assert.Equal(TimeSpan.FromMinutes(5), caps.CurrentCap(60, AdPlacement.cloud).coolDown);

        bool enabled = false;
        // The callback runs at once with the current state, so enabled is already true. It runs
        // again on each history change, which the asserts below check without waiting.
        caps.placementEnabledByCapping(AdPlacement.cloud).Subscribe(e => enabled = e);
        Assert.True(enabled);
        DateTime now = UnbiasedTime.Instance.Now();
        // Cool-down: an ad 59.5 s ago hides the placement until its minute is over.
        player.AdsWatched.Add(new AdHistory { placement = AdPlacement.cloud, time = now.AddSeconds(-59.5).Ticks });
        Assert.False(enabled);
        // 0.7 s more takes the ad past 60 s, and the placement is enabled again.
        Play.Cmd("wait 0.7");
        Assert.True(enabled);

        // Daily cap: yesterday's ads and other placements don't count; the tenth cloud ad today does.
        player.AdsWatched.Clear();
        player.AdsWatched.Add(new AdHistory { placement = AdPlacement.cloud, time = now.AddDays(-1).Ticks });
        player.AdsWatched.Add(new AdHistory { placement = AdPlacement.sun, time = now.AddMinutes(-6).Ticks });
        // Ads six minutes back are outside both cool-downs, so only the daily count decides: nine
        // enable the placement and the tenth disables it.
        for (int i = 0; i < 9; i++) player.AdsWatched.Add(new AdHistory { placement = AdPlacement.cloud, time = now.AddMinutes(-6).Ticks });
        Assert.True(enabled);
        player.AdsWatched.Add(new AdHistory { placement = AdPlacement.cloud, time = now.AddMinutes(-6).Ticks });
        Assert.False(enabled);

        // A session started after 60 minutes played has the larger cap.
        player.MinutesInGame = 60;
        // Raising the session number chooses the cap again with 60 minutes played; ten ads against
        // a cap of 20 enable the placement.
        player.SessionNumber.Value++;
        Assert.True(enabled);

        // At the cap, a new day's empty list of today's ads enables the placement again.
        for (int i = 0; i < 10; i++) player.AdsWatched.Add(new AdHistory { placement = AdPlacement.cloud, time = now.AddMinutes(-6).Ticks });
        Assert.False(enabled);
        player.AdsWatched.Clear();
        Assert.True(enabled);
    }

    [Fact]
    public void NetworkWeightsPickTheProviderAndFailedOrSkippedAdsShowTheirPopups()
    {
        // Level 0: AppLovin only; level 1: Unity Ads only; level 2: no network.
        StartWithCached("Config/Ads/networks", "adWeights\t\t\t\nad\tAdColony\tUnityAds\tAppLovin\n1\t0\t0\t1\n2\t0\t1\t0\n3\t0\t0\t0\n");
        AdService ads = Play.Get<AdService>();
        PlayerData player = Play.Get<PlayerData>();
        UIManager ui = GameHost.Find("HUD").GetComponent<UIManager>();
        // After 0.6 s an ad is ready.
        Play.Cmd("wait 0.6");
        Assert.True(ads.AdReady.Value);

        // The player closes AppLovin's video before the reward.
        Play.Cmd("call GameManager GameManager.ShowSunAd",
            "call AppLovinListener AppLovinListener.onAppLovinEventReceived HIDDENREWARDED", "wait 0.1");
        // The listener's HIDDENREWARDED event ends the ad as Skipped. The skip popup shows, the
        // sun timer stays at 0 and no history entry is made.
        Assert.Equal(AdNetwork.AppLovin, ads.AdResults.Value.network);
        Assert.Equal(AdService.GARLEFENShowResult.Skipped, ads.AdResults.Value.result);
        Assert.True(ui.adSkipped.activeSelf);
        Assert.False(ui.adFailed.activeSelf);
        Assert.Equal(0f, player.SunTimer.Value);
        Assert.Empty(player.AdsWatched);

        // The second ad uses the second row's network, so the skipped ad still moved the table on
        // by one row.
        Play.Cmd("call GameManager GameManager.ShowCloudAd", "wait 0.1");
        Assert.Equal(AdNetwork.UnityAds, ads.AdResults.Value.network);
        Assert.Equal(AdService.GARLEFENShowResult.Finished, ads.AdResults.Value.result);

        // The third row has all weights at zero: the ad fails with no network and the failure
        // popup shows.
        Play.Cmd("call GameManager GameManager.ShowCloudAd", "wait 0.1");
        Assert.Equal(AdNetwork.None, ads.AdResults.Value.network);
        Assert.Equal(AdService.GARLEFENShowResult.Failed, ads.AdResults.Value.result);
        Assert.True(ui.adFailed.activeSelf);

        // Pay day pays even when the ad failed.
        float payDayTime = Play.Get<GameSettings>().PayDayTime;
        Play.Cmd("call GameManager GameManager.ShowPaydayAd", "wait 0.1");
        Assert.Equal(AdService.GARLEFENShowResult.Failed, ads.AdResults.Value.result);
        Assert.InRange(player.PayDayTimer.Value, payDayTime - 1, payDayTime);
        // The single history entry is the finished cloud ad; the skipped and failed ads added
        // none.
        Assert.Single(player.AdsWatched);
    }
}
