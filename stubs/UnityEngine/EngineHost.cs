// Stand-in for Unity's engine API: the player loop, driven one frame at a time by the host (messages, coroutines, scenes, destroys).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static long componentCount;
        internal static bool building;
        internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static List<(Animator animator, string message, float due)> animationEvents = new List<(Animator, string, float)>();

        static List<Object> pendingDestroy = new List<Object>();
        static List<KeyValuePair<float, Object>> timedDestroy = new List<KeyValuePair<float, Object>>();
        static Dictionary<string, System.Action> scenes = new Dictionary<string, System.Action>();
        static string pendingScene;
        static AsyncOperation pendingLoad;
        static KeyCode? pressed;
        static Dictionary<(System.Type, string, int), MethodInfo> messageCache = new Dictionary<(System.Type, string, int), MethodInfo>();

        public static event System.Action Updating;
        public static event System.Action<bool> Pausing;
        public static bool QuitRequested { get; internal set; }

        // One frame: time, the key pressed, a pending scene load, Starts, Updates, animation events, coroutines, Updating, then destroys.
        public static void RunFrame()
        {
            Time.Advance();
            Input.down = pressed;
            pressed = null;
            LoadPendingScene();

            foreach (Component c in components.ToArray())
                if (c.awoken && !c.started && c.enabledSent && !c.destroyed) { c.started = true; Send(c, "Start"); }

            foreach (Component c in components.ToArray())
                if (c.started && c.enabledSent && !c.destroyed) Send(c, "Update");

            var events = animationEvents.FindAll(e => e.due <= Time.time);
            animationEvents.RemoveAll(e => e.due <= Time.time);
            foreach (var e in events)
                if (!e.animator.destroyed)
                    foreach (Component c in e.animator.go.components.ToArray()) Send(c, e.message);

            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) co.done = true;
                else if (co.Ready()) co.Step();
            }
            foreach (Coroutine co in coroutines) if (co.done) co.owner.coroutines.Remove(co);
            coroutines.RemoveAll(co => co.done);

            Raise(Updating);

            foreach (KeyValuePair<float, Object> t in timedDestroy)
                if (t.Key <= Time.time) pendingDestroy.Add(t.Value);
            timedDestroy.RemoveAll(t => t.Key <= Time.time);
            for (int guard = 0; pendingDestroy.Count > 0 && guard < 100; guard++)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
                Cleanup();
            }
        }

        // Sends OnApplicationPause(paused) to the active components, then raises Pausing.
        public static void Pause(bool paused)
        {
            foreach (Component c in components.ToArray())
                if (c.awoken && !c.destroyed && c.go.IsLive && c.go.activeInHierarchy) Send(c, "OnApplicationPause", paused);
            if (Pausing != null)
                foreach (System.Delegate d in Pausing.GetInvocationList()) Guard(() => ((System.Action<bool>)d)(paused));
        }

        // A key pressed on the device: Input.GetKeyDown says so during the next frame.
        public static void Press(KeyCode key) { pressed = key; }

        // Runs a; an exception is logged and swallowed, as Unity does for callbacks.
        public static void Guard(System.Action a)
        {
            try { a(); }
            catch (System.Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogException(e);
            }
        }

        public static void RegisterScene(string name, System.Action build) { scenes[name] = build; }

        public static GameObject[] SceneRoots()
        {
            return objects.FindAll(g => !g.destroyed && g.tr.parentT == null && !g.dontDestroy && !g.isPrefab).ToArray();
        }

        public static GameObject NewPrefab(string name)
        {
            GameObject g = new GameObject(name);
            g.isPrefab = true;
            return g;
        }

        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

        static void Raise(System.Action handlers)
        {
            if (handlers == null) return;
            foreach (System.Delegate d in handlers.GetInvocationList()) Guard((System.Action)d);
        }

        // ---- scenes ----

        internal static void RequestLoad(string name) { pendingScene = name; }

        internal static AsyncOperation RequestLoadAsync(string name)
        {
            pendingLoad = new AsyncOperation(name);
            return pendingLoad;
        }

        static void LoadPendingScene()
        {
            if (pendingLoad != null)
            {
                AsyncOperation op = pendingLoad;
                // Progress grows by a fixed 0.3 per frame, whatever the scene, so from 0 it reads
                // 0.3, 0.6 and then 0.9, and the scene loads on the fourth frame after the request
                // at the earliest; Unity's progress follows the actual loading.
                if (op.progress < 0.9f) op.progress = System.Math.Min(0.9f, op.progress + 0.3f);
                else if (op.allowSceneActivation)
                {
                    pendingLoad = null;
                    LoadScene(op.scene);
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
        }

        static void LoadScene(string name)
        {
            System.Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject root in SceneRoots()) DestroyNow(root);
            Cleanup();
            building = true;
            try { Guard(build); }
            finally { building = false; }
            foreach (Component c in components.ToArray())
                if (!c.destroyed && c.go.IsLive && c.go.activeInHierarchy) AwakeAndEnable(c);
            Time.LevelLoaded();
        }

        // ---- activation and messages ----

        internal static void ActivationChanged(GameObject g, bool was)
        {
            bool now = g.IsLive && g.activeInHierarchy;
            if (was == now) return;
            List<GameObject> tree = Subtree(g);
            if (now)
            {
                if (building) return;
                foreach (GameObject o in tree)
                    foreach (Component c in o.components.ToArray())
                        if (!c.destroyed && o.IsLive && o.activeInHierarchy) AwakeAndEnable(c);
            }
            else
            {
                foreach (GameObject o in tree)
                    foreach (Component c in o.components.ToArray())
                    {
                        if (c.enabledSent && !o.activeInHierarchy) SendDisable(c);
                        StopCoroutines(c);
                    }
            }
        }

        internal static void AwakeAndEnable(Component c)
        {
            if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            if (!c.enabledSent && c.IsEnabled && !c.destroyed && c.go.activeInHierarchy) SendEnable(c);
        }

        internal static void SendEnable(Component c) { c.enabledSent = true; Send(c, "OnEnable"); }
        internal static void SendDisable(Component c) { c.enabledSent = false; Send(c, "OnDisable"); }

        static void StopCoroutines(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) mb.StopAllCoroutines();
        }

        internal static List<GameObject> Subtree(GameObject g)
        {
            List<GameObject> list = new List<GameObject>();
            AddTree(g.tr, list);
            return list;
        }

        static void AddTree(Transform t, List<GameObject> list)
        {
            list.Add(t.go);
            foreach (Transform c in t.children.ToArray()) AddTree(c, list);
        }

        // Calls the message by name: private ones too, the most-derived declaration first.
        internal static void Send(Component c, string message, params object[] args)
        {
            MethodInfo m = FindMessage(c.GetType(), message, args.Length);
            if (m == null) return;
            object[] call = m.GetParameters().Length == 0 ? null : args;
            Guard(() => m.Invoke(c, call));
        }

        static MethodInfo FindMessage(System.Type type, string message, int argc)
        {
            var key = (type, message, argc);
            MethodInfo found;
            if (messageCache.TryGetValue(key, out found)) return found;
            for (System.Type t = type; t != null && found == null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != message || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == argc) { found = m; break; }
                    if (n == 0 && found == null) found = m;
                }
            messageCache[key] = found;
            return found;
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            if (delay <= 0f) pendingDestroy.Add(obj);
            else timedDestroy.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject g = obj as GameObject;
            Component comp = obj as Component;
            if (g != null)
            {
                List<GameObject> tree = Subtree(g);
                foreach (GameObject o in tree)
                    foreach (Component c in o.components.ToArray())
                        if (c.enabledSent) SendDisable(c);
                foreach (GameObject o in tree)
                    foreach (Component c in o.components.ToArray())
                    {
                        StopCoroutines(c);
                        Send(c, "OnDestroy");
                    }
                if (g.tr.parentT != null) g.tr.parentT.children.Remove(g.tr);
                g.tr.parentT = null;
                foreach (GameObject o in tree)
                {
                    foreach (Component c in o.components) c.destroyed = true;
                    o.destroyed = true;
                }
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
                if (comp.enabledSent) SendDisable(comp);
                StopCoroutines(comp);
                Send(comp, "OnDestroy");
                comp.go.components.Remove(comp);
                comp.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Cleanup()
        {
            components.RemoveAll(c => c.destroyed);
            objects.RemoveAll(o => o.destroyed);
        }
    }
}
