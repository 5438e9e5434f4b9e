/*
 * Drives the running game through Play commands and checks settings, language, back/quit handling,
 * the tutorial goals, autosave timing and each debug-menu button. Each test starts the game in a
 * data folder and acts through scene paths and component calls. Most tests then restart in the
 * same folder to prove that the change was saved. Play.Exceptions is expected to stay empty where
 * checked.
 */
using System;
using System.IO;
using System.Linq;
using Area730.Notifications;
using UnityEngine;
using Xunit;

// Settings, language, tutorial and goals, debug menu, back/quit, more games, autosave.
public class SettingsTests
{
    /// <summary>
    /// Looked up on every access, because Play.Start builds a new game and a cached GameService
    /// would point at the old one.
    /// </summary>
    static GameService Game { get { return Play.Get<GameService>(); } }

    /// <summary>
    /// Finds a scene object by its hierarchy path and returns the requested component from it.
    /// </summary>
    static T Find<T>(string path) { return GameHost.Find(path).GetComponent<T>(); }

    [Fact]
    public void SettingsAndLanguageAreKeptAndTheQuitMenuSavesAndEnds()
    {
        string dir = Play.Start();
        SettingsMenuManager settings = Find<SettingsMenuManager>("SettingsMenuManager");
        settings.SoundToggle.isOn = true;                       // checked = off
        Play.Cmd("call SettingsMenuManager SettingsMenuManager.ToggleSounds");
        settings.MusicToggle.isOn = true;
        Play.Cmd("call SettingsMenuManager SettingsMenuManager.ToggleMusic");
        // Both toggles were set to checked before their handlers ran, so each handler reads
        // checked as off and both flags must end false.
        Assert.False(Game.Player.SoundsOn.Value || Game.Player.MusicOn.Value);
        DynamicAudioSource[] sources = EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<DynamicAudioSource>(true)).ToArray();
        Assert.NotEmpty(sources);
        // Every DynamicAudioSource, including inactive ones, must be muted once sound is off.
        Assert.All(sources, s => Assert.True(s.source.mute));
        Play.Cmd("call SettingsMenuManager SettingsMenuManager.OpenAchievementUI");
        Assert.Contains("[Social] achievements:", Play.Log);

        // The wait gives the language change time to refresh the HUD texts before they are read.
        Play.Cmd("call debugMenu DebugMenuManager.ChangeLanguage German", "wait 0.5");
        Assert.Equal("German", Game.Player.Language);
        Assert.Equal("Saison 1", Find<UnityEngine.UI.Text>("HUD/m_harvestSeasonText").text);
        Assert.Equal("Seedling", Find<UnityEngine.UI.Text>("HUD/PlayerXP_Title").text);   // no German text: English

        UIManager ui = Game.UI;
        Play.Cmd("call HUD UIManager.OpenMoreGamesMenu");
        Assert.True(ui.moreGamesPopup.activeSelf && ui.MenuOpen.Value);
        // The quit call is routed through the back handling: with the more-games menu open it only
        // closes the menu, and the quit menu stays hidden.
        Play.Cmd("call HUD UIManager.OpenAndroidQuitMenu");   // back with a menu open: only closes
        Assert.False(ui.MenuOpen.Value || ui.AndroidQuitMenu.activeSelf);
        // With no menu open, the same call now opens the quit menu.
        Play.Cmd("call HUD UIManager.OpenAndroidQuitMenu");
        Assert.True(ui.AndroidQuitMenu.activeSelf && ui.MenuOpen.Value);
        Play.Cmd("call HUD UIManager.QuitApplicationFromAndroidQuitMenu");
        Assert.True(EngineHost.QuitRequested);
        // QuitRequested is cleared through reflection so that the restart below, and later tests
        // in the same process, do not see a pending quit.
        typeof(EngineHost).GetProperty("QuitRequested").SetValue(null, false);
        Assert.Equal("app_quit", Game.Player.LastSavedBy);
        // Quitting saves with the tag "app_quit" and leaves 11 local notifications scheduled.
        Assert.Equal(11, AndroidNotifications.Scheduled.Count);
        Assert.Empty(Play.Exceptions);

        // The restart in the same folder shows that the sound, music and language choices were
        // saved and applied again at start.
        Play.Start(dir);
        Assert.False(Game.Player.SoundsOn.Value || Game.Player.MusicOn.Value);
        Assert.Equal("Saison 1", Find<UnityEngine.UI.Text>("HUD/m_harvestSeasonText").text);
    }

    [Fact]
    public void TutorialStepsAdvanceOnWhatTheyAskAndSkippingEndsItForGood()
    {
        // skipTutorial false keeps the tutorial, so the goal step starts at -1 with the entry menu
        // shown.
        string dir = Play.Start(skipTutorial: false);
        TutorialManager tutorial = Find<TutorialManager>("TutorialManager");
        Assert.Equal(-1, Game.Player.PlayerGoalStep.Value);
        Assert.True(tutorial.TutorialEntryMenu.activeSelf);
        Play.Cmd("call TutorialManager TutorialManager.FarmAwayPressed");
        Assert.Equal(0, Game.Player.PlayerGoalStep.Value);
        Assert.Equal("Unlock the Carrots field", tutorial.GoalText.text);
        // Tapping a plot other than the one the goal names leaves the step unchanged.
        Play.Cmd("tap Plot_Cows");                               // not what it asks
        Assert.Equal(0, Game.Player.PlayerGoalStep.Value);
        Play.Cmd("tap Plot_Carrots");
        Assert.Equal(1, Game.Player.PlayerGoalStep.Value);
        // The "Collect 20 coins" goal reacts to the money value itself: 19 leaves step 1, and 20
        // moves it to 2 at once.
        Game.Player.Money.Value = 19;
        Assert.Equal(1, Game.Player.PlayerGoalStep.Value);
        Game.Player.Money.Value = 20;
        Assert.Equal(2, Game.Player.PlayerGoalStep.Value);
        Play.Cmd("wait 2.7");                                    // one visual step per transition
        Assert.Equal("Collect 20 coins", tutorial.GoalText.text);

        // Skipping jumps the step to 11, turns on the HUD flags the tutorial would have revealed
        // and removes the TutorialManager object.
        Play.Cmd("call TutorialManager TutorialManager.SkipTutorial", "wait 0.1", "pause");
        Assert.Equal(11, Game.Player.PlayerGoalStep.Value);
        Assert.True(Game.UI.TutorialDone.Value && Game.UI.ShowHarvestButton.Value);
        Assert.Null(GameHost.Find("TutorialManager"));

        // Even with skipTutorial false, the saved step 11 keeps the tutorial from coming back.
        Play.Start(dir, skipTutorial: false);
        Assert.Null(GameHost.Find("TutorialManager"));
        Assert.True(Game.UI.TutorialDone.Value);
    }

    [Fact]
    public void AGoalCompletesOnItsConditionAndRevealsTheNextHudItems()
    {
        string dir = Play.Start();
        // The save is edited to goal step 4 and the game restarted, so the test starts straight at
        // the "Earn 1K coins" goal.
        MetaTests.EditSave(dir, "PlayerGoalStep", "4");
        Play.Start(dir, skipTutorial: false);
        TutorialManager tutorial = Find<TutorialManager>("TutorialManager");
        Assert.Equal("Earn 1K coins", tutorial.GoalText.text);
        Assert.False(Game.UI.ShowFarmImprovementButton.Value);
        // 999 coins is one short of the 1K goal, so the step stays 4; 1000 moves it to 5.
        Game.Player.Money.Value = 999;
        Assert.Equal(4, Game.Player.PlayerGoalStep.Value);
        Game.Player.Money.Value = 1000;
        Assert.Equal(5, Game.Player.PlayerGoalStep.Value);
        Play.Cmd("wait 2.7");
        Assert.Equal("Hire a farmer for the Carrots", tutorial.GoalText.text);
        // Completing step 4 reveals the farm-improvement button, gems and seeds on the HUD.
        Assert.True(Game.UI.ShowFarmImprovementButton.Value && Game.UI.ShowGems.Value && Game.UI.ShowSeeds.Value);
        // Setting Farmer on the Carrots plot state directly is enough to complete the
        // hire-a-farmer goal.
        Game.Plots["Carrots"].GetComponent<PlotManager>().State.Farmer.Value = true;
        Assert.Equal(6, Game.Player.PlayerGoalStep.Value);
    }

    [Fact]
    public void AutosaveSavesAtOnceAfterAQuietSpellElseTheLastChangeOfTheWindow()
    {
        string dir = Play.Start();
        PlayerData player = Game.Player;
        // LastSaved is set six seconds back, beyond the five-second window, so the next change
        // saves at once.
        player.LastSaved = DateTime.Now.Ticks - TimeSpan.FromSeconds(6).Ticks;
        player.Gems.Value = 7;
        // The immediate save is tagged with the name of the change that caused it, here the gems
        // change.
        Assert.Equal("auto_upgrades_gems", player.LastSavedBy);
        player.Gems.Value = 8;
        player.FarmState["Carrots"].ProductionAmount.Value = 3;
        Assert.Equal("auto_upgrades_gems", player.LastSavedBy);  // within 5 s: held back
        Play.Cmd("wait 5.2");
        // After the window ends, one save is made, tagged by the last change held back: the
        // Carrots stack amount.
        Assert.Equal("auto_plot_stack", player.LastSavedBy);

        // The restart shows that the held-back values, gems 8 and stack 3, reached the save.
        Play.Start(dir);
        Assert.True(Game.Player.Gems.Value == 8);
        Assert.Equal(3, Game.Player.FarmState["Carrots"].ProductionAmount.Value);
    }

    [Fact]
    public void DebugMenuButtonsDoWhatTheySay()
    {
        string dir = Play.Start();
        PlayerData player = Game.Player;
        // Money starts from 2 coins so the result of debugAddMoney is an exact, known number.
        player.Money.Value = 2;
        bool fps = Camera.main.GetComponent<FPSGraphC>().enabled;
        // debugAddSeeds is pressed twice, so the expected 30 seeds are the total of two presses.
        foreach (string button in new[] { "debugAddMoney", "debugAddGems", "debugAddSeeds", "debugAddSeeds", "debugAddBoxes", "toggleFPS" })
            Play.Cmd("call debugMenu DebugMenuManager." + button);
        Assert.True(player.Money.Value == 1782);
        Assert.True(player.Gems.Value == 150);
        Assert.True(player.PrestigePoints.Value == 30);
        Assert.Equal(55, player.UnopenedNormalGachaBoxes.Value);
        // The FPS graph's enabled state is compared with the value read before toggleFPS, so the
        // check holds whichever way it started.
        Assert.NotEqual(fps, Camera.main.GetComponent<FPSGraphC>().enabled);

        Play.Cmd("tap Plot_Carrots");
        PlotManager carrots = GameHost.Find("Plot_Carrots").GetComponent<PlotManager>();
        carrots.State.Farmer.Value = true;
        // debugAdd2h needs the Carrots plot unlocked and given a farmer first, so two hours of
        // farming pile up more than 1000 crops.
        Play.Cmd("call debugMenu DebugMenuManager.debugAdd2h");
        Assert.True(carrots.State.AccumulatedCrop.Value > 1000);
        Assert.NotEmpty(player.UnlockedAchievementIDs);
        // Pausing and resuming after the resets and the added friend farmer writes the save file
        // that is decrypted next.
        Play.Cmd("call debugMenu DebugMenuManager.ResetAchis", "call debugMenu DebugMenuManager.DBGAddFriendFarmer", "pause", "resume");
        string save = new EncryptorImpl().Decrypt(File.ReadAllText(Path.Combine(dir, "saveGame.idl")));
        Assert.Contains("\"UnlockedAchievementIDs\":{}", save);
        // DBGAddFriendFarmer adds a friend farmer under the key "1235".
        Assert.Contains("\"FriendFarmers\":{\"1235\":", save);

        DebugMenuManager debug = Find<DebugMenuManager>("HUD/menus/debugMenu");
        Play.Cmd("call debugMenu DebugMenuManager.ManualLoad");
        // ManualLoad fills ManualSaveText with the save JSON; gems are edited in that text from
        // 150 to 42, and ManualSave loads the edited text.
        debug.ManualSaveText.text = debug.ManualSaveText.text.Replace("\"Gems\":\"150\"", "\"Gems\":\"42\"");
        Play.Cmd("call debugMenu DebugMenuManager.ManualSave", "wait 0.5");
        Assert.True(Game.Player.Gems.Value == 42);
        Assert.Equal("debug", Game.Player.LastSavedBy);

        // ResetSave starts a new player, so the gems drop back to 0.
        Play.Cmd("call debugMenu DebugMenuManager.ResetSave", "wait 0.5");
        Assert.True(Game.Player.Gems.Value == 0);
        Assert.Empty(Play.Exceptions);
    }
}
