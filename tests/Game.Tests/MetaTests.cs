/*
 * Tests achievements, local notifications, the enable-notifications and review prompts, retention
 * sessions and analytics by reading the captured console log and the player data. Each test boots
 * the game through Play, and some restart it on the same data folder to check what carries over.
 * EditSave rewrites that folder's save so that a restart sees older times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Area730.Notifications;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;

// Achievements, local notifications, the enable-notifications and review prompts, analytics.
public class MetaTests
{
    /// <summary>
    /// Achievement IDs, matched only as text in the log lines and the player's unlocked list.
    /// </summary>
    const string FirstThree = "CgkIoqDV5csfEAIQAQ", Millionaire = "CgkIoqDV5csfEAIQBA", Billionaire = "CgkIoqDV5csfEAIQBQ";

    /// <summary>
    /// Resolved from the current scene's container on every read, so after a restart it returns the
    /// new GameService.
    /// </summary>
    static GameService Game { get { return Play.Get<GameService>(); } }

    // Rewrites the save in dir with these (string-valued) fields changed, as an earlier session would have left it.
    public static void EditSave(string dir, params string[] fieldValuePairs)
    {
        // Starts from the running player's JSON. Each name/value pair replaces a quoted string
        // field; a name that is absent leaves the JSON unchanged, and an odd count throws on the
        // missing value.
        string json = Play.Get<SaveLoad>().PlayerToJSON(Game.Player).ToString();
        for (int i = 0; i < fieldValuePairs.Length; i += 2)
            json = Regex.Replace(json, "\"" + fieldValuePairs[i] + "\":\"[^\"]*\"", "\"" + fieldValuePairs[i] + "\":\"" + fieldValuePairs[i + 1] + "\"");
        // Encrypted with the container's encryptor and written under the file name the game loads,
        // so the next Play.Start(dir) reads the edited fields.
        File.WriteAllText(Path.Combine(dir, "saveGame.idl"), Play.Get<Encryptor>().Encrypt(json));
    }

    [Fact]
    public void UnlockingThreePlotsReportsTheFirstAchievementAndPauseSchedulesNotifications()
    {
        Play.Start();
        Game.Player.Money.Value = 100000;
        // With enough money, the three taps unlock three plots, which meets the first
        // achievement's criterion.
        Play.Cmd("tap Plot_Carrots", "tap Plot_Cows", "tap Plot_Pigs", "wait 0.1");

        Assert.Contains("[Social] achievement " + FirstThree + " at 100%", Play.Log);
        Assert.Contains("[Flurry] Achievement_Unlocked {Achievement_Name=" + FirstThree, Play.Log);
        Assert.Contains("[Flurry] Plot_Unlocked {PlotID=3, PlotType=Pigs, FirstTime=True", Play.Log);
        // The ID is stored once on the player, and the most-plots count follows the unlocks.
        Assert.Equal(new[] { FirstThree }, Game.Player.UnlockedAchievementIDs.ToArray());
        Assert.Equal(3, Game.Player.MostPlotsUnlocked.Value);

        Play.Cmd("tap ImprovementManager/GoogleAchievementsButton");
        Assert.Contains("[Social]   " + FirstThree + " 100% (completed)", Play.Log);

        Play.Cmd("pause");
        // Pausing saves and schedules eleven notifications, and resuming cancels all of them.
        Assert.Equal(11, AndroidNotifications.Scheduled.Count);
        Assert.Equal("app_pause", Game.Player.LastSavedBy);
        Play.Cmd("resume");
        Assert.Empty(AndroidNotifications.Scheduled);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void AchievementCriteriaAddEachIdOnceAndTheSavedOnesAreReportedOnceOnTheNextStart()
    {
        string dir = Play.Start();
        AchievementService achis = Play.Get<AchievementService>();
        // 999999 is below the first earnings threshold, while 1e9 meets both. The repeated call
        // adds nothing, so each ID appears once.
        achis.CheckForAchievements(AchievementType.farmEarnings, 999999);
        Assert.Empty(Game.Player.UnlockedAchievementIDs);
        achis.CheckForAchievements(AchievementType.farmEarnings, 1e9);
        achis.CheckForAchievements(AchievementType.farmEarnings, 1e9);
        Assert.Equal(new[] { Millionaire, Billionaire }, Game.Player.UnlockedAchievementIDs.ToArray());
        Play.Cmd("pause");

        // On another device (a platform that has none of them), both come from the save and are reported at sign-in...
        Social.Active = new Local();
        Play.Start(dir);
        Assert.Contains("[Social] achievement " + Millionaire + " at 100%", Play.Log);
        Assert.Contains("[Social] achievement " + Billionaire + " at 100%", Play.Log);
        // ...and once only: the next start finds them completed there.
        Play.Start(dir);
        // No achievement report with the prefix shared by all three IDs appears on the next start.
        Assert.DoesNotContain("[Social] achievement C", Play.Log);
    }

    [Fact]
    public void NotificationsFollowTheTimingsTheGoldAndTheRain()
    {
        Play.Start();
        NotificationService notifications = Play.Get<NotificationService>();
        notifications.SetLocalNotifications();
        // Delays of one to seven days, then 14, 30, 60 and 90 days, with IDs 0 to 10 in the same
        // order.
        int[] hours = { 24, 48, 72, 96, 120, 144, 168, 336, 720, 1440, 2160 };
        Assert.Equal(hours, AndroidNotifications.Scheduled.Select(n => (int)n.delay.TotalHours));
        Assert.Equal(Enumerable.Range(0, 11), AndroidNotifications.Scheduled.Select(n => n.id));
        // Nothing to afford and nothing earned: only the generic text fits (and friends met on Facebook in an earlier run).
        string[] idle = (Play.Get<FacebookService>().GetFriendsPlayingGame() ?? new List<object>()).Cast<Dictionary<string, object>>()
            .Select(f => f["first_name"] + " is working hard on your farm").Append("Your crops miss you!").ToArray();
        Assert.All(AndroidNotifications.Scheduled, n => Assert.Contains(n.body, idle));

        Game.Player.Money.Value = 2000;
        Game.Player.RainTimer.Value = 600;
        notifications.SetLocalNotifications();
        // A running rain timer adds a twelfth notification at the end, 570 s out for 600 s of
        // rain.
        Assert.Equal(12, AndroidNotifications.Scheduled.Count);
        Notification rain = AndroidNotifications.Scheduled.Last();
        Assert.Equal(TimeSpan.FromSeconds(570), rain.delay);
        Assert.Equal("The rain is over. Time to check your farm!", rain.body);
        string[] fitting = new[] { "Your crops miss you!", "2K coins are waiting on your farm", "You can unlock 2 new fields", // Carrots (0) and Pigs (720); Cows costs 6000
            "2 upgrades are ready to buy", "You can now buy Carrots farmer" }.Concat(idle).ToArray();
        // Only the first eleven, the timed ones, have to use one of the texts that fit this money.
        Assert.All(AndroidNotifications.Scheduled.Take(11), n => Assert.Contains(n.body, fitting));

        notifications.CancelLocalNotifications();
        Assert.Empty(AndroidNotifications.Scheduled);
    }

    [Fact]
    public void FourthUnlockAsksForNotificationsAndFifthAsksForAReview()
    {
        Play.Start();
        EnableNotificationsManager asker = GameHost.Find("EnableNotificationsManager").GetComponent<EnableNotificationsManager>();
        Game.Player.Money.Value = 1e8;
        Game.Player.HarvestsDone.Value = 0;                    // (0-2)%5 != 0: no prompt at the 4th
        Play.Cmd("tap Plot_Carrots", "tap Plot_Cows", "tap Plot_Pigs", "tap Plot_Strawberries");
        Assert.False(asker.AskForNotificationsPopup.activeSelf || Game.UI.MenuOpen.Value);
        // Removing and re-adding the fourth plot fires the unlock check again, now with
        // HarvestsDone 7, so the prompt opens.
        Game.UnlockedPlots.RemoveAt(3);
        Game.Player.HarvestsDone.Value = 7;                    // (7-2)%5 == 0
        Game.UnlockedPlots.Add(GameHost.Find("Plot_Strawberries").GetComponent<PlotManager>());
        Assert.True(asker.AskForNotificationsPopup.activeSelf && Game.UI.MenuOpen.Value);
        // A slider at 0.5 keeps the decision false; only the full value of 1 turns it on and
        // closes the menu.
        asker.AskForNotifcationsPopupSlider.GetComponent<Scrollbar>().value = 0.5f;
        asker.SliderMoved();
        Assert.False(Game.Player.NotificationDecision.Value);
        asker.AskForNotifcationsPopupSlider.GetComponent<Scrollbar>().value = 1;
        asker.SliderMoved();
        Assert.True(Game.Player.NotificationDecision.Value);
        Assert.False(Game.UI.MenuOpen.Value);

        Game.Player.HarvestsDone.Value = 1;                    // 7 would not fit (7%5 != 0, != 1)
        Play.Cmd("tap Plot_Blueberries");
        Assert.True(Game.UI.ReviewMenu.activeSelf && Game.UI.MenuOpen.Value);
        ReviewPopupManager review = GameHost.Find("ReviewPopupManager").GetComponent<ReviewPopupManager>();
        // The review state moves from NeedsImprovement to Reviewed, and reviewing opens the store
        // link, which the log records.
        review.NeedsImprovement();
        Assert.Equal(PlayerData.ReviewStates.NeedsImprovement, Game.Player.ReviewState.Value);
        review.ReviewGame();
        Assert.Equal(PlayerData.ReviewStates.Reviewed, Game.Player.ReviewState.Value);
        Assert.True(Game.Player.HasReviewed.Value);
        Assert.Contains("OpenURL: market://details?id=com.selnevan.boots", Play.Log);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void ASessionCountsOnlyAfterTheGapAndRetainedDaysFollowTheInstallTime()
    {
        string dir = Play.Start();
        Assert.Equal(1, Game.Player.SessionNumber.Value);
        long now = DateTime.Now.Ticks;
        // The previous save is set 2 hours back and the install time 3 days back, so the restart
        // sees a gap long enough to count.
        EditSave(dir, "LastSaved", (now - TimeSpan.FromHours(2).Ticks).ToString(), "InstallTime", (now - TimeSpan.FromDays(3).Ticks).ToString());
        Play.Start(dir);
        // The 2-hour gap starts session 2, and days retained follow the install time: 3.
        Assert.Equal(2, Game.Player.SessionNumber.Value);
        Assert.Equal(3, Game.Player.DaysRetained.Value);
        Assert.Contains("[Flurry] Retained_Day {DaysSinceLastSession=0, HoursSinceLastSession=2, Day=3", Play.Log);
        Assert.Contains(Play.Log.Split('\n'), l => l.StartsWith("[Flurry] Session_Started") && l.Contains("HoursSinceLastSession=2"));

        // Back within the gap (the pause has just saved): the same session goes on.
        Play.Cmd("pause", "resume");
        Assert.Equal(2, Game.Player.SessionNumber.Value);
        Play.Start(dir);
        Assert.Equal(2, Game.Player.SessionNumber.Value);
    }
}
