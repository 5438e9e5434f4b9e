// Stand-in for Unity's engine API: Object, Component, Behaviour, MonoBehaviour (the object model runs in EngineHost).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string objName = "";
        internal bool destroyed;

        public string name
        {
            get { Component c = this as Component; return c != null && c.go != null ? c.go.objName : objName; }
            set { Component c = this as Component; if (c != null && c.go != null) c.go.objName = value; else objName = value; }
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o)
        {
            if (o == null) return destroyed;
            Object other = o as Object;
            return other != null && this == other;
        }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { EngineHost.ScheduleDestroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { EngineHost.ScheduleDestroy(obj, t); }
        /// <summary>
        /// This marks any object, nested or not, while Unity only applies this to root objects and
        /// warns about others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Component c = target as Component;
            GameObject go = c != null ? c.go : target as GameObject;
            if (go != null) go.dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }
        public static Object Instantiate(Object original) { return Cloner.Clone(original, null); }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal long order;
        internal bool awoken, enabledSent, started;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        internal virtual bool IsEnabled { get { return true; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        internal override bool IsEnabled { get { return m_Enabled; } }

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (go == null || destroyed) return;
                if (value) { if (awoken && !EngineHost.building && go.activeInHierarchy && !go.IsAsset) EngineHost.SendEnable(this); }
                else if (enabledSent) EngineHost.SendDisable(this);
            }
        }

        internal void SetEnabledQuietly(bool value) { m_Enabled = value; }

        public bool isActiveAndEnabled { get { return m_Enabled && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();

        // Runs the iterator at once up to its first yield, then each frame after the Updates.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            if (!go.activeInHierarchy || destroyed)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
        }
    }
}
