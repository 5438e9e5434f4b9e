/*
 * Plays a harvest (prestige) end to end through the host's scenes, then tests offline progress
 * from a written save and after a pause, and finally the prestige formula, the production-round
 * maths and the session-start rules. Each test starts the game with Play.Start and drives it by
 * text commands. Services are read from the running scene's container, and scene objects are
 * looked up by name. The first test checks that the claim reloads the scene by waiting until the
 * container hands out a different GameService.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Big;
using UnityEngine;
using Xunit;

// The harvest (prestige) through the host's scenes, offline progress and welcome back.
public class HarvestTests
{
    /// <summary>
    /// The first six plots, in the order the player unlocks them; the harvest test needs all six
    /// unlocked.
    /// </summary>
    static readonly string[] Six = { "Carrots", "Cows", "Pigs", "Strawberries", "Blueberries", "Corn" };

    static PlotManager Plot(string crop)
    {
        // Finds the plot by scene object name, so it always returns the plot in the scene that is
        // running now.
        return GameHost.Find("Plot_" + crop).GetComponent<PlotManager>();
    }

    [Fact]
    public void HarvestWithSixPlotsPrestigesReloadsAndShowsTheEndAnimation()
    {
        Play.Start();
        Play.Cmd("tap Plot_Carrots", "wait 0.8", "swipe Plot_Carrots");
        // Four debug money grants give enough coins for the next five plot purchases.
        for (int i = 0; i < 4; i++) Play.Cmd("call HUD/menus/debugMenu DebugMenuManager.debugAddMoney");
        Play.Cmd(Six.Take(5).Select(c => "tap Plot_" + c).ToArray());
        Play.Cmd("back", "tap Plot_Corn"); // the fifth plot asks for a review
        GameService game = Play.Get<GameService>();
        HarvestManager hm = GameHost.Find("HarvestManager").GetComponent<HarvestManager>();
        // One cash upgrade and one seed upgrade are added so the test can later check that the
        // harvest reset empties both lists.
        game.Player.CashUpgradeItems.Add(game.CashUpgradesForCurrentFarm()[0]);
        game.Player.SeedUpgradeItems.Add(game.SeedUpgradesForCurrentFarm()[0]);
        Assert.Equal(6, game.UnlockedPlots.Count);
        // The fix-harvest timer has just been set at this point; the range allows up to 10 s to
        // have run off 86400.
        Assert.InRange(game.Player.FixHarvestTimer.Value, 86390f, 86400f);
        // After about 3 s the harvest menu button appears, offering the watch-to-fix route rather
        // than the start button.
        Play.Cmd("wait 3.1");
        Assert.True(hm.HarvestMenuButton.activeSelf);
        Assert.True(hm.WatchToFixButton.activeSelf);
        Assert.False(hm.StartHarvestButton.activeSelf);
        BigDouble earnings = game.Player.GenerationLifeTimeEarnings.Value;
        // The menu text must equal the seeds predicted from the lifetime earnings, prefixed with
        // "+"; that value is kept to compare against the points after the reset.
        BigDouble seeds = game.calculateNewPrestigePoints(earnings);
        Assert.Equal("+" + BigString.ToString(seeds), hm.m_prestigeNextPointText.text);

        // Starting the harvest must clear the fix timer and flag the event as ongoing.
        Play.Cmd("call HarvestManager HarvestManager.ViewToStart", "wait 0.1");
        Assert.True(hm.HarvestEventOnGoing.Value);
        Assert.Equal(0f, game.Player.FixHarvestTimer.Value);
        // Five swipes on each of the six plots, after which the done menu appears only after a
        // delay of about 1.2 s.
        foreach (string crop in Six)
            for (int i = 0; i < 5; i++) Play.Cmd("swipe Plot_" + crop);
        Assert.False(hm.HarvestDoneMenu.activeSelf);
        Play.Cmd("wait 1.2");
        Assert.True(hm.HarvestDoneMenu.activeSelf);

        Play.Cmd("call HarvestManager HarvestManager.ClaimHarvestProfits");
        // Claiming reloads the scene, so the loop steps frames until the container returns a new
        // GameService, stopping after 600 frames.
        for (int i = 0; i < 600 && Play.Get<GameService>() == game; i++) GameHost.Frame();
        Play.Cmd("wait 0.2");
        GameService next = Play.Get<GameService>();
        Assert.NotSame(game, next);
        PlayerData p = next.Player;
        // Prestige points carry over, while money, earnings, upgrades and plot unlocks are reset,
        // and the harvest counter rises to 1.
        Assert.Equal(seeds, p.PrestigePoints.Value);
        Assert.Equal(seeds, p.CumulativePrestigePoints);
        Assert.Equal(new BigDouble(0), p.Money.Value);
        Assert.Equal(new BigDouble(0), p.GenerationLifeTimeEarnings.Value);
        Assert.Empty(p.CashUpgradeItems);
        Assert.Empty(p.SeedUpgradeItems);
        Assert.All(p.FarmState.Values, s => Assert.True(s.Locked.Value));
        Assert.Equal(1, p.HarvestsDone.Value);
        // The end-event flag has already been consumed by the reloaded scene, and the save records
        // that the harvest end wrote it.
        Assert.False(p.ShowHarvestEndEvent);
        Assert.Equal("harvest_end", p.LastSavedBy);

        // The end animation runs (TractorSeedEntry → AnimationStartEvent); buttons come back after it.
        UIManager ui = GameHost.Find("HUD").GetComponent<UIManager>();
        TractorAnimator tractor = GameHost.Find("tractor").GetComponent<TractorAnimator>();
        // The rolling profit text shows and the first-level buttons hide while the end animation
        // plays; after 2.6 s this is reversed.
        Assert.True(tractor.RollingProfitText.gameObject.activeSelf);
        Assert.False(ui.firstLevelButtons.activeSelf);
        Play.Cmd("wait 2.6");
        Assert.True(ui.firstLevelButtons.activeSelf);
        Assert.False(tractor.RollingProfitText.gameObject.activeSelf);

        // Seeds raise profit: ×(1 + 2% per seed).
        Play.Cmd("tap Plot_Carrots");
        // With 50 seeds, for example, one carrot's profit is round(1 + 0.02 × 50) = 2; the
        // BigDouble is parsed through its invariant string to get a double.
        Assert.Equal(new BigDouble(Math.Round(1 + 0.02 * double.Parse(seeds.ToString(), CultureInfo.InvariantCulture))), Plot("Carrots").profit(1));
        Assert.Empty(Play.Exceptions);
    }

    // A save made awaySecs ago: Strawberries (54 s a round) unlocked with a farmer, 2 crops waiting.
    static string WriteSave(double awaySecs, float rainSecs)
    {
        // The save is written to a fresh data folder, and the returned path is passed to
        // Play.Start so the game loads it.
        string dir = Play.NewDataDir();
        PlayerData p = new PlayerData();
        p.PlayerGoalStep.Value = 11;
        p.SessionNumber.Value = 3;
        p.RainTimer.Value = rainSecs;
        p.FixHarvestTimer.Value = 1000;
        // Every time field comes from this one moment, so the time away equals awaySecs up to the
        // test's own run time.
        DateTime saved = DateTime.Now.AddSeconds(-awaySecs);
        PlotState s = new PlotState(string.Empty);
        s.Locked.Value = false;
        s.Farmer.Value = true;
        s.Farming.Value = true;
        s.FarmingStarted.Value = saved;
        // A FarmTimer equal to the 54 s round length means the round starts fresh at the save
        // time.
        s.FarmTimer.Value = 54;
        s.AccumulatedCrop.Value = 2;
        p.FarmState["Strawberries"] = s;
        p.LastSaved = saved.Ticks;
        // The JSON is encrypted with the same encryptor the game uses, under the file name the
        // game loads.
        File.WriteAllText(Path.Combine(dir, "saveGame.idl"), new EncryptorImpl().Encrypt(new SaveLoad().PlayerToJSON(p).ToString()));
        return dir;
    }

    [Fact]
    public void OfflineTimeFromASaveAndAfterPauseAdvancesFarmerPlotsAndWelcomesBack()
    {
        // 567 s away, 297 s of them with rain: 10 rounds plus 5 rain rounds (RainBonusX 2).
        Play.Start(WriteSave(567, 297), false);
        GameService game = Play.Get<GameService>();
        PlotManager straw = Plot("Strawberries");
        Assert.Equal(54f, straw.IngredientReadyTime.Value);
        // 567 / 54 gives 10 whole rounds and 297 / 54 gives 5 rain rounds; at one crop per round
        // that is 2 + 10 + 5 = 17.
        Assert.Equal(17f, straw.State.AccumulatedCrop.Value);
        // All 297 s of rain fall within the time away, so the rain timer is used up.
        Assert.Equal(0f, game.Player.RainTimer.Value);
        float away = game.lastSecsAwayFromGame;
        Assert.InRange(away, 567f, 580f);
        // The fix-harvest timer counts down by the time away, with 2 s of slack.
        Assert.InRange(game.Player.FixHarvestTimer.Value, 1000 - away - 2, 1000 - away);

        UIManager ui = GameHost.Find("HUD").GetComponent<UIManager>();
        WelcomeBackManager welcome = GameHost.Find("WelcomeBackManager").GetComponent<WelcomeBackManager>();
        Assert.True(ui.WelcomeBackPopup.activeSelf);
        Assert.Equal(BigString.ToString(straw.accumulatedProfit.Value, 2), welcome.GoldEarnedText.text);
        Assert.True(welcome.DoubleButton.activeSelf);
        Play.Cmd("call WelcomeBackManager WelcomeBackManager.DoubleButtonClicked", "wait 0.1");
        // Doubling the welcome-back reward doubles the waiting crop: 17 × 2 = 34.
        Assert.Equal(34f, straw.State.AccumulatedCrop.Value);
        Play.Cmd("call WelcomeBackManager WelcomeBackManager.FarmAwayButtonClicked");
        Assert.False(ui.WelcomeBackPopup.activeSelf);

        // Paused, then back 648 s later (the save's clock set back by that much): 12 more rounds.
        Play.Cmd("pause");
        Assert.Equal("app_pause", game.Player.LastSavedBy);
        // Moving LastSaved back 648 s makes the resume look like 648 s away: 648 / 54 = 12 rounds,
        // so 34 + 12 = 46.
        game.Player.LastSaved -= TimeSpan.FromSeconds(648).Ticks;
        int session = game.Player.SessionNumber.Value;
        Play.Cmd("resume", "wait 0.1");
        Assert.Equal(46f, straw.State.AccumulatedCrop.Value);
        // A resume after that gap counts as a new session, which shows welcome back again.
        Assert.Equal(session + 1, game.Player.SessionNumber.Value);
        Assert.True(ui.WelcomeBackPopup.activeSelf);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void PrestigeFormulaProductionRoundsAndSessionStartRules()
    {
        Play.Start();
        GameService game = Play.Get<GameService>();

        // 1337·(E/10^12)^0.36, rounded.
        Assert.Equal(new BigDouble(0), game.calculateNewPrestigePoints(0));
        // With E = 10^12 the ratio is 1, giving exactly 1337. With 10^15, 1000^0.36 ≈ 12.02 gives
        // about 16074.
        Assert.Equal(new BigDouble(1337), game.calculateNewPrestigePoints(1e12));
        Assert.Equal(new BigDouble(Math.Round(1337 * Math.Pow(1000, 0.36))), game.calculateNewPrestigePoints(1e15));
        // The multiplier is 1 + 2% per seed: 1 + 0.02 × 100 = 3.
        Assert.Equal(new BigDouble(3), game.PrestigeMultiplier(100));

        // Farmer plot, 54 s rounds, 2 per round, a fresh round: whole rounds, rain rounds on top.
        PlotManager pm = Plot("Strawberries");
        PlotState s = pm.State;
        s.Locked.Value = false;
        s.ProductionAmount.Value = 2;
        s.Farmer.Value = true;
        s.FarmTimer.Value = pm.IngredientReadyTime.Value;
        // The result is crops, not rounds: 593 / 54 gives 10 whole rounds × 2 = 20, and the 53 s
        // left over do not count.
        Assert.Equal(20f, pm.CalculateProductionRounds(540 + 53, 0));
        // 10 rounds plus 5 rain rounds (270 / 54), × 2 per round = 30.
        Assert.Equal(30f, pm.CalculateProductionRounds(540, 270));
        pm.AdvanceFarmingRounds(540 + 27, 270);
        Assert.Equal(30f, s.AccumulatedCrop.Value);
        // The 27 s left over are kept by moving FarmingStarted back, so the next round is already
        // half grown.
        Assert.InRange((DateTime.Now - s.FarmingStarted.Value).TotalSeconds, 26.5, 28);
        // Half-way through a round: that half counts toward the next one.
        s.FarmTimer.Value = 27;
        // With 27 s left on the round timer, 27 s away finish that round: 30 + 2 = 32.
        pm.AdvanceFarmingRounds(27, 0);
        Assert.Equal(32f, s.AccumulatedCrop.Value);

        // Without a farmer: one round at most, once the timer has run out, doubled with rain.
        s.Farmer.Value = false;
        s.FarmTimer.Value = 10;
        // Without a farmer, 5 s is less than the 10 s timer, so there is no round. Past the timer
        // there is one round of 2, or 4 if any rain falls.
        Assert.Equal(0f, pm.CalculateProductionRounds(5, 5));
        Assert.Equal(2f, pm.CalculateProductionRounds(600, 0));
        Assert.Equal(4f, pm.CalculateProductionRounds(600, 1));
        pm.AdvanceFarmingRounds(600, 600);
        // Advancing a plot without a farmer leaves the waiting crop at 32.
        Assert.Equal(32f, s.AccumulatedCrop.Value);
        s.Locked.Value = true;
        Assert.Equal(0f, pm.CalculateProductionRounds(600, 600));

        // Session start: welcome back / payday / gift, decided each time SessionNumber changes.
        SessionStartService session = Play.Get<SessionStartService>();
        PlayerData p = game.Player;
        p.PlayerGoalStep.Value = 11;
        Func<string> decide = () =>
        {
            // Each increment of SessionNumber makes the service decide again. The letters W, P and
            // G stand for welcome back, payday and gift, and "-" marks each one that is not shown.
            p.SessionNumber.Value++;
            return (session.ShowWelcomeBack.Value ? "W" : "-") + (session.ShowPayday.Value ? "P" : "-") + (session.CanGiveGachaGift.Value ? "G" : "-");
        };
        p.LastSaved = DateTime.Now.AddSeconds(-60).Ticks;
        // 60 s away with crops waiting gives welcome back and the gift. A payday timer of 30 or 0
        // shows payday in place of welcome back, while 90 does not.
        Assert.Equal("W-G", decide());
        p.PayDayTimer.Value = 30;
        Assert.Equal("-PG", decide());
        p.PayDayTimer.Value = 90;
        Assert.Equal("W-G", decide());
        p.PayDayTimer.Value = 0;
        Assert.Equal("-PG", decide());
        p.PayDayTimer.Value = -1;
        p.SunTimer.Value = 5;
        // Once a case shows none of the three, the gift is withheld as well. The cases are a
        // payday timer of -1 with a running sun timer, goal step 8, a save time in the future or
        // zero, and no crop waiting.
        Assert.Equal("---", decide());
        p.SunTimer.Value = 0;
        p.PlayerGoalStep.Value = 8;
        Assert.Equal("---", decide());
        p.PlayerGoalStep.Value = 11;
        p.LastSaved = DateTime.Now.AddSeconds(60).Ticks;
        Assert.Equal("---", decide());
        p.LastSaved = 0;
        Assert.Equal("---", decide());
        p.LastSaved = DateTime.Now.AddSeconds(-60).Ticks;
        s.AccumulatedCrop.Value = 0;
        Assert.Equal("---", decide());
        Assert.Empty(Play.Exceptions);
    }
}
