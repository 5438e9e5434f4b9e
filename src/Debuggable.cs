/*
 * Extension methods that write a line to the Unity log. Each line is prefixed with local time to
 * the millisecond, the caller's runtime type name and its hash code, so entries from separate
 * instances can be told apart.
 */
using System;
using UnityEngine;

public static class Debuggable {

    public static void debug(this object context, string line, Exception e) {
        Debug.Log(
            DateTime.Now.ToString("dd.MM HH:mm:ss.fff") + 
            " " + context.GetType().Name + 
            " (" + context.GetHashCode() + 
            "): " + line + 
            ". Exception: " + e);
    }

    public static void debug(this object context, string line) {
        Debug.Log(
            DateTime.Now.ToString("dd.MM HH:mm:ss.fff") + " " + context.GetType().Name + " (" + context.GetHashCode() + "): " + line);
    }

    /// <summary>
    /// Puts the frame count and a long dash rule ahead of the usual prefix so these lines stand
    /// out.
    /// </summary>
    public static void debugTMP(this object context, string line) {
        Debug.Log(Time.frameCount + " ------------------------------------------------------------------------------- " + DateTime.Now.ToString("dd.MM HH:mm:ss.fff") + " " + context.GetType().Name + " (" + context.GetHashCode() + "): " + line);
    }
}
