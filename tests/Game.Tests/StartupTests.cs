/*
 * Checks start-up through the loading scene into Main: save creation and reload, remote config
 * from a channel file cached over the shipped tables, a forced update that stops at the loading
 * screen, and recovery from an unreadable save. The channel file is reached through an environment
 * variable that each test sets and clears in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Big;
using UnityEngine;
using Xunit;

// Start-up: loading scene → Main, the save, the remote config channel and the force update.
public class StartupTests
{
    /// <summary>
    /// Reads the Cows plot's unlock price, which comes from the ingredients table, so the test can
    /// see which table version is in effect.
    /// </summary>
    static BigDouble CowsPrice()
    {
        return Play.Get<GameService>().Plots["Cows"].GetComponent<PlotManager>().Data.Economy.IngredientUnlockPrice;
    }

    // Points the Omniata stand-in at a channel file (null: unset), as a new process would read it at launch.
    static void Channel(string dir, string json)
    {
        // Writes channel.json only when json is given; null removes the variable but leaves an
        // earlier file on disk.
        string file = Path.Combine(dir, "channel.json");
        if (json != null) File.WriteAllText(file, json);
        // The variable holds the file as a file URI.
        Environment.SetEnvironmentVariable("OMNIATA_ENGAGER_URL", json == null ? null : new Uri(file).AbsoluteUri);
        OmniataSDK.Omniata.analyzerUrl = null;
    }

    [Fact]
    public void FirstStartCreatesEncryptedSaveAndSecondStartReadsIt()
    {
        string dir = Play.Start();
        // A first start builds all 9 plots.
        Assert.Equal(9, Play.Get<GameService>().Plots.Count);
        string id = Play.Get<PlayerData>().playerId;
        string cipher = File.ReadAllText(Path.Combine(dir, "saveGame.idl"));
        // The playerId must not appear in the raw file, only in the decrypted text.
        Assert.DoesNotContain(id, cipher);
        Assert.Contains(id, new EncryptorImpl().Decrypt(cipher));

        // Unlocking, waiting for a crop, collecting it and pausing writes a save with money above
        // zero.
        Play.Cmd("tap Plot_Carrots", "wait 1.5", "swipe Plot_Carrots", "wait 0.2", "pause");
        BigDouble money = Play.Get<PlayerData>().Money.Value;
        Assert.True(money > (BigDouble)0L);

        // The restart must read that save back, keeping the same id and the same money.
        Play.Start(dir);
        Assert.Equal(id, Play.Get<PlayerData>().playerId);
        Assert.Equal(money, Play.Get<PlayerData>().Money.Value);
        Assert.Empty(Play.Exceptions);
    }

    [Fact]
    public void CachedChannelConfigWinsOverShippedTablesAndStays()
    {
        string dir = Play.NewDataDir();
        string shipped = Resources.Load<TextAsset>("Config/ingredients").text;
        // Changes one row of the shipped ingredients table, the one starting with 2 and then 6000,
        // to price 7777; the NotEqual check makes sure the row was found.
        string changed = shipped.Replace("\n2\t6000\t", "\n2\t7777\t");
        Assert.NotEqual(shipped, changed);
        // The changed table is serialized as a JSON string under content/Config/ingredients.
        string json = "{\"content\":[{\"Config\":{\"ingredients\":" + System.Text.Json.JsonSerializer.Serialize(changed) + "}}]}";
        try
        {
            Channel(dir, json);
            Play.Start(dir);
            Assert.Contains("Cached config: Config/ingredients", Play.Log);
            Assert.Equal((BigDouble)7777L, CowsPrice());
            Play.Cmd("pause");

            // With the channel unset, the second start still uses the cached table: the price
            // stays 7777.
            Channel(dir, null);
            Play.Start(dir);
            Assert.Equal((BigDouble)7777L, CowsPrice());
        }
        finally
        {
            Channel(dir, null);
        }
    }

    [Fact]
    public void ForceUpdateStopsTheLoadOnTheLoadingScreen()
    {
        string dir = Play.NewDataDir();
        // Console output is captured because the native alert is only written there; the old
        // writer is restored in finally.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        try
        {
            // The channel sets MinimumSupportedVersionAndroid to 1.3 so that the start-up hits the
            // forced update.
            Channel(dir, "{\"content\":[{\"Settings\":{\"MinimumSupportedVersionAndroid\":\"1.3\"}}]}");
            Console.SetOut(log);
            GameHost.Boot(dir);
            // Three frames are run without Play.Start, which would expect Main to load.
            GameHost.Frames(3);
        }
        finally
        {
            Console.SetOut(console);
            Channel(dir, null);
        }
        Assert.Contains("[MobileNativePopups] Alert", log.ToString());
        // The loading manager stays and no Main plot exists, so the load stopped on the loading
        // screen.
        Assert.NotNull(GameObject.Find("loadingManager"));
        Assert.Null(GameObject.Find("Plot_Carrots"));
    }

    [Fact]
    public void UnreadableSaveStartsANewPlayer()
    {
        string dir = Play.NewDataDir();
        // Writes a save that cannot be decrypted.
        File.WriteAllText(Path.Combine(dir, "saveGame.idl"), "garbage");
        Play.Start(dir);
        PlayerData player = Play.Get<PlayerData>();
        Assert.False(string.IsNullOrEmpty(player.playerId));
        Assert.Equal((BigDouble)0L, player.Money.Value);
        Assert.Contains(player.playerId, new EncryptorImpl().Decrypt(File.ReadAllText(Path.Combine(dir, "saveGame.idl"))));
        // Any exceptions logged must be the reset message for the unreadable save.
        Assert.All(Play.Exceptions, l => Assert.Contains("while reading save game. Resetting save.", l));
        // The unreadable file is kept as saveGame.idl.bak, and a new encrypted save replaces the
        // original.
        Assert.Equal("garbage", File.ReadAllText(Path.Combine(dir, "saveGame.idl.bak"))); // kept, not overwritten
    }
}
