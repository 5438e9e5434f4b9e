using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Zenject;

// Boots the game through the host's own scenes in a fresh data folder and records the log.
public static class Play
{
    static readonly StringWriter log = new StringWriter();
    static bool teeing;

    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // Starts the game (a new player unless dir holds a save) and runs until "Main" is up.
    public static string Start(string dir = null, bool skipTutorial = true)
    {
        if (!teeing)
        {
            teeing = true;
            Console.SetOut(new Tee(Console.Out, log));
        }
        dir = dir ?? NewDataDir();
        Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8"); // an English device, whatever this machine's locale
        log.GetStringBuilder().Clear();
        GameHost.Boot(dir);
        for (int i = 0; i < 600 && GameHost.Find("Plot_Carrots") == null; i++) GameHost.Frame();
        GameHost.Frames(0.5f);
        if (skipTutorial) Cmd("call TutorialManager TutorialManager.SkipTutorial", "wait 0.2");
        return dir;
    }

    public static void Cmd(params string[] commands)
    {
        foreach (string command in commands) GameHost.Run(command);
    }

    // The running scene's container.
    public static T Get<T>()
    {
        SceneCompositionRoot root = EngineHost.SceneRoots().Select(r => r.GetComponent<SceneCompositionRoot>()).First(r => r != null);
        return root.Container.Resolve<T>();
    }

    public static string Log { get { return log.ToString(); } }

    public static IEnumerable<string> Exceptions
    {
        get { return Log.Split('\n').Where(l => l.Contains("Exception")); }
    }

    class Tee : TextWriter
    {
        readonly TextWriter a, b;
        public Tee(TextWriter a, TextWriter b) { this.a = a; this.b = b; }
        public override System.Text.Encoding Encoding { get { return a.Encoding; } }
        public override void Write(char value) { a.Write(value); b.Write(value); }
        public override void Write(string value) { a.Write(value); b.Write(value); }
        public override void WriteLine(string value) { a.WriteLine(value); b.WriteLine(value); }
    }
}
