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
        int dataIndex = Array.IndexOf(args, "--data");
        GameHost.Boot(dataIndex >= 0 && dataIndex + 1 < args.Length ? args[dataIndex + 1] : null);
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
