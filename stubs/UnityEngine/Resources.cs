// Stand-in for Unity's engine API: Resources (registered assets, text assets from the output's Resources folder, blank placeholders) and TextAsset.
using System.Collections.Generic;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        // A registered asset; else Resources/<path>.txt as a TextAsset (null when there is none); else a blank asset of the asked type
        // (a blank prefab GameObject when no type is given), the same object on every call.
        public static Object Load(string path, System.Type type)
        {
            Object asset;
            if (EngineHost.resources.TryGetValue(path, out asset) && type.IsInstanceOfType(asset)) return asset;
            string key = type.FullName + ":" + path;
            if (loaded.TryGetValue(key, out asset)) return asset;
            string file = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", path + ".txt");
            if (type.IsAssignableFrom(typeof(TextAsset)) && System.IO.File.Exists(file))
                asset = new TextAsset(System.IO.File.ReadAllText(file));
            else if (type == typeof(TextAsset))
                return null; // a missing text is no art: null, as Unity answers
            else if (type == typeof(Object) || type == typeof(GameObject))
                asset = EngineHost.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
            else
                asset = (Object)System.Activator.CreateInstance(type, true);
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            loaded[key] = asset;
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation(null);
            op.progress = 1f;
            op.isDone = true;
            return op;
        }

        // Every component and GameObject of that type, inactive ones and prefabs included, and the registered assets.
        public static Object[] FindObjectsOfTypeAll(System.Type type)
        {
            List<Object> list = new List<Object>();
            foreach (GameObject g in EngineHost.objects)
            {
                if (g.destroyed) continue;
                if (type.IsInstanceOfType(g)) list.Add(g);
                foreach (Component c in g.components) if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            }
            foreach (Object o in EngineHost.resources.Values) if (type.IsInstanceOfType(o) && !list.Contains(o)) list.Add(o);
            return list.ToArray();
        }
    }
}
