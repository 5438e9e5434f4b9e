// The start: does the engine's part so that the game runs here (see README).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    // dotnet run --project host [-- --data DIR]; commands on standard input, one a line.
    public static int Main(string[] args)
    {
        int data = Array.IndexOf(args, "--data");
        GameHost.Boot(data >= 0 && data + 1 < args.Length ? args[data + 1] : null);
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!EngineHost.QuitRequested)
        {
            string line;
            if (lines.TryTake(out line)) { if (!GameHost.Run(line)) break; }
            else if (lines.IsCompleted) break;
            else GameHost.Frame();
        }
        return 0;
    }
}
