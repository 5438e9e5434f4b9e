// Stand-in for Unity's engine API: GameObject (components, activation, Find).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool activeSelfValue = true;
        internal bool dontDestroy, isPrefab;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params System.Type[] components)
        {
            objName = name;
            tr = new Transform();
            Attach(tr);
            EngineHost.objects.Add(this);
            foreach (System.Type t in components) AddComponent(t);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here, while Unity rejects a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = tr; t != null; t = t.parentT)
                    if (!t.go.activeSelfValue) return false;
                return true;
            }
        }

        // In a prefab (outside any scene): never gets messages.
        internal bool IsAsset { get { return Root.isPrefab; } }
        internal GameObject Root { get { Transform t = tr; while (t.parentT != null) t = t.parentT; return t.go; } }
        internal bool IsLive { get { return !destroyed && !IsAsset; } }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = IsLive && activeInHierarchy;
            activeSelfValue = value;
            EngineHost.ActivationChanged(this, was);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            c.order = ++EngineHost.componentCount;
            components.Add(c);
            EngineHost.components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(System.Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(tr)) tr.ReplaceWith((Transform)System.Activator.CreateInstance(type, true));
                return tr;
            }
            Component c = (Component)System.Activator.CreateInstance(type, true);
            Attach(c);
            if (!EngineHost.building && IsLive && activeInHierarchy) EngineHost.AwakeAndEnable(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(System.Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (Component c in g.components) if (c is T) list.Add((T)(object)c);
            foreach (Transform child in g.tr.children) Collect(child.go, includeInactive, list);
        }

        // Active objects only; "a/b/c" finds c under b under an object named a, even an inactive c when a is
        // an active scene root (a path from the root).
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject g in EngineHost.objects)
            {
                if (g.destroyed || g.objName != parts[0] || g.IsAsset || !g.activeInHierarchy) continue;
                if (parts.Length == 1) return g;
                Transform t = g.tr.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && (g.tr.parentT == null || t.go.activeInHierarchy)) return t.go;
            }
            return null;
        }
    }
}
