// The engine's part: registers the scenes and prefabs, loads "Loading", runs frames, and turns typed
// commands into what a player's finger, the scene's wiring or the OS would do. Program and tests use it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameHost
{
    const double FrameSeconds = 1.0 / 60;
    static bool registered;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double nextFrame;
    static bool paused;

    // Sets the data folder (null: the engine's default), registers scenes and prefabs once, loads "Loading".
    public static void Boot(string dataDir)
    {
        if (dataDir != null) Application.persistentDataPath = dataDir;
        paused = false;
        if (!registered)
        {
            registered = true;
            EngineHost.RegisterScene("Loading", Scenes.LoadingScene);
            EngineHost.RegisterScene("Main", Scenes.MainScene);
            Prefabs.Register();
        }
        Application.LoadLevel("Loading");
        Frame();
    }

    // One frame, at most 60 a second; none while the app is in the background (only the time passes).
    public static void Frame()
    {
        double wait = nextFrame - clock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        nextFrame = Math.Max(nextFrame, clock.Elapsed.TotalSeconds - FrameSeconds) + FrameSeconds;
        if (!paused) EngineHost.RunFrame();
    }

    // Runs frames for that many (real) seconds, or until the game quits.
    public static void Frames(float seconds)
    {
        double end = clock.Elapsed.TotalSeconds + seconds;
        do Frame(); while (clock.Elapsed.TotalSeconds < end && !EngineHost.QuitRequested);
    }

    // One typed command (see README); false when the program should end.
    public static bool Run(string command)
    {
        string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string arg = words.Length > 1 ? words[1] : null;
        float seconds;
        switch (words[0])
        {
            case "quit": return false;
            case "wait":
                if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) Frames(seconds);
                else Console.WriteLine("wait SECONDS");
                break;
            case "pause": EngineHost.Pause(paused = true); break;
            case "resume": EngineHost.Pause(paused = false); break;
            case "back": EngineHost.Press(KeyCode.Escape); Frame(); break;
            case "show": foreach (string line in Show(arg)) Console.WriteLine(line); break;
            case "tap": Pointer<IPointerClickHandler>(arg, h => h.OnPointerClick(Event())); break;
            case "swipe":
                if (Pointer<IPointerEnterHandler>(arg, h => h.OnPointerEnter(Event()))) Pointer<IPointerExitHandler>(arg, h => h.OnPointerExit(Event()));
                break;
            case "hold":
                if (!float.TryParse(words.Length > 2 ? words[2] : null, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) { Console.WriteLine("hold PATH SECONDS"); break; }
                if (!Pointer<IPointerEnterHandler>(arg, h => h.OnPointerEnter(Event()))) break;
                Frames(seconds);
                Pointer<IPointerExitHandler>(arg, h => h.OnPointerExit(Event()));
                break;
            case "call": Call(arg, words.Length > 2 ? words[2] : "", words.Skip(3).ToArray()); break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
        return !EngineHost.QuitRequested;
    }

    // An object by path: names from any object down, active objects first as GameObject.Find takes them,
    // then inactive ones; a step NAME#n is the n-th of the same-named siblings.
    public static GameObject Find(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        GameObject found = path.Contains('#') ? null : GameObject.Find(path);
        if (found != null) return found;
        string[] steps = path.Trim('/').Split('/');
        return EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Where(t => Ends(t, steps, steps.Length - 1))
            .Select(t => t.gameObject).OrderBy(g => !g.activeInHierarchy).FirstOrDefault();
    }

    // Whether t is steps[i] (NAME or NAME#n) with its parents the steps before it.
    static bool Ends(Transform t, string[] steps, int i)
    {
        if (i < 0) return true;
        string[] step = steps[i].Split('#');
        int n = 1;
        if (t == null || t.name != step[0] || (step.Length > 1 && !int.TryParse(step[1], out n))) return false;
        if (step.Length > 1)
        {
            IEnumerable<Transform> siblings = t.parent == null ? EngineHost.SceneRoots().Select(r => r.transform) : t.parent.Cast<Transform>();
            if (siblings.Where(s => s.name == step[0]).ElementAtOrDefault(n - 1) != t) return false;
        }
        return Ends(t.parent, steps, i - 1);
    }

    // "path: text" for each active Text under the object at path, or under every scene root.
    public static List<string> Show(string path)
    {
        GameObject[] roots = path == null ? EngineHost.SceneRoots() : new[] { Found(path) };
        return roots.Where(r => r != null).SelectMany(r => r.GetComponentsInChildren<Text>())
            .Select(t => PathOf(t.transform) + ": " + t.text).ToList();
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    static GameObject Found(string path)
    {
        GameObject go = Find(path);
        if (go == null) Console.WriteLine("not found: " + path);
        return go;
    }

    static PointerEventData Event()
    {
        return new PointerEventData(EventSystem.current);
    }

    // A finger reaches only what is shown (and a Button acts only while interactable, as Button does).
    static bool Pointer<T>(string path, Action<T> send)
    {
        GameObject go = Found(path);
        if (go == null) return false;
        if (!go.activeInHierarchy) { Console.WriteLine("not shown: " + path); return false; }
        foreach (T handler in go.GetComponents<T>())
            EngineHost.Guard(() => send(handler));
        return true;
    }

    // Calls Component.Method on the object with the arguments converted to the parameter types.
    static void Call(string path, string target, string[] args)
    {
        GameObject go = Found(path);
        if (go == null) return;
        string[] parts = target.Split('.');
        Component component = go.GetComponents<Component>().FirstOrDefault(c => IsA(c.GetType(), parts[0]));
        MethodInfo method = component == null || parts.Length < 2 ? null : component.GetType()
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == args.Length);
        if (method == null) { Console.WriteLine("no " + target + " with " + args.Length + " arguments on " + path); return; }
        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        EngineHost.Guard(() =>
        {
            object result = method.Invoke(component, values);
            if (result != null) Console.WriteLine(result);
        });
    }

    static bool IsA(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
            if (t.Name == name) return true;
        return false;
    }

    static object Convert(string value, Type type)
    {
        if (value == "null" && !type.IsValueType) return null;
        if (type.IsEnum) return Enum.Parse(type, value, true);
        if (type == typeof(string)) return value;
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }
}
