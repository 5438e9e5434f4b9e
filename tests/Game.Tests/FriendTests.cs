/*
 * Each test instance writes a player file with one user and two friends and points FB_PLAYER_FILE
 * at it, and the asserts show that login reads that file. xUnit builds a new instance for every
 * test, so the constructor and Dispose wrap each one. Start logs out first. The tests then log in,
 * add friends through the HUD or GameService.AddFriendFarmer, and check the friend list, each
 * plot's state, the pay-day timer, the profit bonus and the HUD buttons. Dispose clears the
 * variable and restores internet reachability, since two tests change them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Friend farmers through the social login, pay day, invites.
public class FriendTests : IDisposable
{
    /// <summary>
    /// Each instance gets a fresh data directory, so one test's edits of the player file don't
    /// reach another.
    /// </summary>
    readonly string file = Path.Combine(Play.NewDataDir(), "player.json");

    public FriendTests()
    {
        File.WriteAllText(file, "{\"id\":\"501\",\"first_name\":\"Alex\",\"friends\":[{\"id\":\"502\",\"first_name\":\"Sam\"},{\"id\":\"503\",\"first_name\":\"Kim\"}]}");
        Environment.SetEnvironmentVariable("FB_PLAYER_FILE", file);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("FB_PLAYER_FILE", null);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    /// <summary>
    /// Uses activeSelf, the object's own flag, so an object whose parent is hidden still counts as
    /// active.
    /// </summary>
    static bool Active(string path) { return GameHost.Find(path).activeSelf; }

    static float Bonus(string crop)
    {
        // The plot's friend multiplier is 1 with no friends, and each friend adds 0.02. Two
        // friends give 1.04, not 1.02 squared.
        return Play.Get<GameService>().Plots[crop].GetComponent<PlotManager>().CurrentFriendFarmerUpgrades.currentProfitBonusMultiplier.Value;
    }

    // A friend as the login's selector makes them: with a picture (saves write it).
    static FriendFarmer Friend(string id, string name)
    {
        return new FriendFarmer(id, name) { ProfilePicture = new Texture2D(1, 1) };
    }

    // Starts the game and logs out a session an earlier start of this process may have left.
    static GameService Start(string dir = null)
    {
        Play.Start(dir);
        Play.Cmd("call FacebookManager FacebookManager.Logout", "wait 0.1");
        return Play.Get<GameService>();
    }

    [Fact]
    public void LoginAddFriendsToAPlotAndTheyComeBackNextStart()
    {
        string dir = Play.NewDataDir();
        GameService game = Start(dir);
        // The plot is tapped first, then the login runs from the farmers dialog; the 0.5 s wait
        // lets the login finish.
        Play.Cmd("tap Plot_Carrots", "call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.5");
        Assert.True(Play.Get<FacebookService>().IsLoggedToFacebook.Value);
        // Logged in but with no friends yet: the pay-day button stays hidden, and the friend
        // toggle replaces the connect button.
        Assert.False(Active("HUD/PayDayButton"));
        Assert.False(Active("HUD/FacebookConnectButton"));
        Assert.True(Active("HUD/FriendFarmerToggle"));
        Assert.Contains(GameHost.Show("notification"), l => l.EndsWith(": Logged in to Facebook."));

        // The carrots panel item adds both friends from the file to that plot.
        Play.Cmd("tap HUD/FriendFarmerToggle", "call HUD UIManager.ToggleFriendFarmerMenu",
            "call friendFarmerItem_Carrots/parent FriendPanelItem.AddAFriend", "wait 0.5");
        // Names and ids are sorted so the asserts don't depend on the order in which friends were
        // added.
        Assert.Equal(new[] { "Kim", "Sam" }, game.Player.FriendFarmers.Values.Select(f => f.Name).OrderBy(n => n));
        Assert.Equal(new[] { "502", "503" }, game.Plots["Carrots"].GetComponent<PlotManager>().State.FriendFarmers.OrderBy(i => i));
        // Adding friends starts the pay-day timer at PayDayTime, which has then run for at most 2
        // s.
        Assert.InRange(game.Player.PayDayTimer.Value, game.settings.PayDayTime - 2, game.settings.PayDayTime);
        Assert.True(Active("HUD/PayDayButton"));
        Assert.Equal(1.04f, Bonus("Carrots"), 5);
        Assert.Contains(GameHost.Show("notification"), l => l.EndsWith(": 2 friends now farm Carrots"));
        // With the menu closed, the first friend comes by boat and sends a heart to the plot.
        Play.Cmd("tap HUD/FriendFarmerToggle", "call HUD UIManager.ToggleFriendFarmerMenu", "wait 5.5");
        Assert.True(GameHost.Find("Plot_Carrots/HeartParticles").GetComponent<ParticleSystem>().isPlaying);
        Assert.NotNull(GameHost.Find("CharacterAnimator").GetComponent<FriendFarmerCharacter>().ProfilePicture.sprite);

        Play.Cmd("pause");
        // After the pause, a new start from the same directory finds both friends and their bonus
        // on the plot again.
        game = Start(dir);
        Assert.Equal(2, game.Player.FriendFarmers.Count);
        Assert.Equal(1.04f, Bonus("Carrots"), 5);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void LoginFailsWithoutPlayerFileOrInternetAndInvitesAreCounted()
    {
        Start();
        FacebookService facebook = Play.Get<FacebookService>();
        // Without the variable no player file is read, the login does not succeed and the connect
        // button stays shown.
        Environment.SetEnvironmentVariable("FB_PLAYER_FILE", null);
        Play.Cmd("call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.3");
        Assert.False(facebook.IsLoggedToFacebook.Value);
        Assert.True(Active("HUD/FacebookConnectButton"));

        Environment.SetEnvironmentVariable("FB_PLAYER_FILE", file);
        // The file is back but the device is offline, so the login fails with a notification.
        Application.internetReachability = NetworkReachability.NotReachable;
        Play.Cmd("call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.3");
        Assert.False(facebook.IsLoggedToFacebook.Value);
        Assert.Contains(GameHost.Show("notification"), l => l.EndsWith(": Facebook login failed."));

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        PlayerData player = Play.Get<GameService>().Player;
        // Invites are checked as an increase over the count taken before the two sends.
        int invites = player.InvitesSent;
        Play.Cmd("call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.3",
            "call FacebookManager FacebookManager.SendAppInvite", "wait 0.3", "call FacebookManager FacebookManager.SendAppInvite", "wait 0.3");
        Assert.Equal(invites + 2, player.InvitesSent);
        Play.Cmd("call FacebookManager FacebookManager.Logout", "wait 0.1");
        Assert.False(facebook.IsLoggedToFacebook.Value);
        Assert.Contains(GameHost.Show("notification"), l => l.EndsWith(": Logged out of Facebook."));
    }

    [Fact]
    public void EachFriendRaisesProfitPayDayRunsOutIsPaidOrLetsThemGo()
    {
        GameService game = Start();
        PlotManager cows = game.Plots["Cows"].GetComponent<PlotManager>();
        Play.Cmd("call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.3");
        // The first friend starts the timer at exactly PayDayTime and gives a 1.02 bonus.
        game.AddFriendFarmer(Friend("601", "Ann"), cows);
        Assert.Equal(game.settings.PayDayTime, game.Player.PayDayTimer.Value);
        Assert.Equal(1.02f, Bonus("Cows"), 5);
        game.Player.PayDayTimer.Value = 1;
        game.AddFriendFarmer(Friend("602", "Bob"), cows); // only the first one starts the timer
        Assert.Equal(1.04f, Bonus("Cows"), 5);
        Assert.Equal(1f, game.Player.PayDayTimer.Value);
        // Once the one second left has passed, the timer stops at 0 and does not go negative.
        Play.Cmd("wait 2.2");
        Assert.Equal(0f, game.Player.PayDayTimer.Value);
        // The pay-day popup stays hidden at zero until the friend menu opens.
        Assert.False(Active("HUD/m_payDayImminentPopup"));

        Play.Cmd("tap HUD/FriendFarmerToggle", "call HUD UIManager.ToggleFriendFarmerMenu");
        Assert.True(Active("HUD/m_payDayImminentPopup"));
        Assert.True(Active("HUD/PayDayButton"));
        // The pay-day ad restarts the timer and keeps both friends.
        Play.Cmd("call GameManager GameManager.ShowPaydayAd", "wait 0.3");
        Assert.InRange(game.Player.PayDayTimer.Value, game.settings.PayDayTime - 1, game.settings.PayDayTime);
        Assert.Equal(2, game.Player.FriendFarmers.Count);

        // Not paying lets every friend go: the player's and the plot's lists empty, the timer goes
        // back to -1, the button hides and the bonus returns to 1.
        Play.Cmd("call FriendFarmerManager FriendFarmerManager.SalariestNotPaid");
        Assert.Empty(game.Player.FriendFarmers);
        Assert.Empty(cows.State.FriendFarmers);
        Assert.Equal(-1f, game.Player.PayDayTimer.Value);
        Assert.False(Active("HUD/PayDayButton"));
        Assert.Equal(1f, Bonus("Cows"));
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void EachAddedFriendIsQueuedOnceAndVisitsGoOnAfterFriendsAreLetGo()
    {
        GameService game = Start();
        PlotManager carrots = game.Plots["Carrots"].GetComponent<PlotManager>();
        FriendFarmerManager manager = GameHost.Find("FriendFarmerManager").GetComponent<FriendFarmerManager>();
        // m_queue is private, so it is read by reflection as a collection to count waiting
        // friends.
        var queue = (ICollection)typeof(FriendFarmerManager).GetField("m_queue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        game.AddFriendFarmer(Friend("601", "Ann"), carrots); // comes at once
        game.AddFriendFarmer(Friend("602", "Bob"), carrots); // waits for Ann's visit
        // Only the second friend waits in the queue.
        Assert.Equal(1, queue.Count);
        // Bob is let go while waiting: when Ann has gone he makes no visit, and the next friend still comes.
        Play.Cmd("call FriendFarmerManager FriendFarmerManager.SalariestNotPaid", "wait 10.5");
        game.AddFriendFarmer(Friend("603", "Cid"), carrots);
        // The third friend is not queued behind the friend who was let go.
        Assert.Equal(0, queue.Count);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void LoginAsAnotherUserClearsTheOldUsersFriendFarmers()
    {
        GameService game = Start();
        PlotManager cows = game.Plots["Cows"].GetComponent<PlotManager>();
        // A different id stored before login makes the login count as another user's.
        game.Player.FBId = "999";
        game.AddFriendFarmer(Friend("601", "Ann"), cows);
        Play.Cmd("call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.3");
        // Logging in as 501 replaces that id and clears the old user's friends, the plot's list
        // and the pay-day timer.
        Assert.Equal("501", game.Player.FBId);
        Assert.Empty(game.Player.FriendFarmers);
        Assert.Empty(cows.State.FriendFarmers);
        Assert.Equal(-1f, game.Player.PayDayTimer.Value);
        Assert.False(Active("HUD/PayDayButton"));

        game.AddFriendFarmer(Friend("601", "Ann"), cows);
        Play.Cmd("call FacebookManager FacebookManager.Logout", "call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.3");
        Assert.Single(game.Player.FriendFarmers); // the same user keeps them

        // Another user's login after a logout fetches that user's own friend list.
        File.WriteAllText(file, "{\"id\":\"701\",\"first_name\":\"Lee\",\"friends\":[{\"id\":\"702\",\"first_name\":\"Max\"}]}");
        Play.Cmd("call FacebookManager FacebookManager.Logout", "call FacebookManager FacebookManager.LoginFromFarmersDialog", "wait 0.3");
        Assert.Equal("701", game.Player.FBId);
        // Each returned entry is a dictionary, and only the new user's friend id is there.
        Assert.Equal(new object[] { "702" }, Play.Get<FacebookService>().GetFriendsPlayingGame().Select(f => ((Dictionary<string, object>)f)["id"]));
    }
}
