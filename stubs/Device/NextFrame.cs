// Stand-in helper for the SDK stand-ins (no library of its own): runs their callbacks on the next frame,
// as the platform SDKs answer asynchronously on Unity's main thread.
using System;
using System.Collections.Generic;

internal static class SdkNextFrame
{
    static readonly List<Action> pending = new List<Action>();
    static bool hooked;

    public static void Run(Action action)
    {
        if (!hooked)
        {
            hooked = true;
            UnityEngine.EngineHost.Updating += Drain;
        }
        pending.Add(action);
    }

    static void Drain()
    {
        if (pending.Count == 0) return;
        var batch = pending.ToArray();
        pending.Clear();
        foreach (var a in batch) UnityEngine.EngineHost.Guard(a);
    }
}
