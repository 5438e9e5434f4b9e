// Stand-in for Unity's engine API: Object.Instantiate (clones a hierarchy and its components' fields, remapping inner references).
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            Component comp = original as Component;
            GameObject source = comp != null ? comp.go : original as GameObject;
            // Assets such as a Material or Texture2D cannot be cloned here and throw, while
            // Unity's Instantiate copies them too.
            if (source == null) throw new System.ArgumentException("The Object you want to instantiate is null or not a GameObject/Component.");

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(System.Collections.Generic.ReferenceEqualityComparer.Instance);
            List<Component> sourceComponents = new List<Component>();
            GameObject root = CloneTree(source, parent, map, sourceComponents);
            root.objName = source.objName + "(Clone)";
            foreach (Component src in sourceComponents) CopyFields(src, (Component)map[src], map);

            if (!EngineHost.building) EngineHost.ActivationChanged(root, false);
            return comp != null ? map[comp] : root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> sourceComponents)
        {
            GameObject g = new GameObject(src.objName);
            g.activeSelfValue = src.activeSelfValue;
            g.tag = src.tag;
            map[src] = g;

            Transform st = src.tr;
            if (st.GetType() != typeof(Transform)) g.tr.ReplaceWith((Transform)System.Activator.CreateInstance(st.GetType(), true));
            Transform t = g.tr;
            t.local = st.local; t.rot = st.rot; t.scale = st.scale;
            RectTransform sr = st as RectTransform;
            if (sr != null) { ((RectTransform)t).sizeDelta = sr.sizeDelta; ((RectTransform)t).pivot = sr.pivot; }
            map[st] = t;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }

            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component n;
                try { n = (Component)System.Activator.CreateInstance(c.GetType(), true); }
                catch (System.MissingMethodException) { n = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(c.GetType()); }
                g.Attach(n);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)n).SetEnabledQuietly(b.enabled);
                map[c] = n;
                sourceComponents.Add(c);
            }
            foreach (Transform child in st.children) CloneTree(child.go, t, map, sourceComponents);
            return g;
        }

        static bool IsEngineBase(System.Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform);
        }

        // Values are copied; references to objects inside the clone are remapped (in arrays and lists too);
        // other reference fields keep the clone's own fresh instance when its constructor made one (events, subjects), else are shared.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            // Every instance field is copied, private and non-serialized ones included; Unity's
            // Instantiate carries over only serialized fields and leaves the rest at the clone's
            // own initial values.
            for (System.Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(dst, Map(f.GetValue(src), f.GetValue(dst), map));
        }

        static object Map(object v, object own, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            System.Type type = v.GetType();
            if (type.IsValueType || v is string) return v;
            System.Array a = v as System.Array;
            if (a != null)
            {
                System.Array na = System.Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(MapElement(a.GetValue(i), map), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)System.Activator.CreateInstance(type);
                foreach (object e in (IList)v) nl.Add(MapElement(e, map));
                return nl;
            }
            // Unity would give a serializable plain class in a serialized field its own copy
            // instead of sharing the original's instance.
            return own ?? v;
        }

        static object MapElement(object e, Dictionary<Object, Object> map)
        {
            Object o = e as Object;
            Object m;
            return !ReferenceEquals(o, null) && map.TryGetValue(o, out m) ? m : e;
        }
    }
}
