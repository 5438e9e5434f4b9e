// Stand-in for Unity's engine API: Transform and RectTransform (hierarchy; world position = parent's + local).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 local;
        internal Quaternion rot = Quaternion.identity;
        internal Vector3 scale = Vector3.one;

        public Vector3 localPosition { get { return local; } set { local = value; } }
        public Vector3 position
        {
            // World position is the sum of local offsets up the chain; Unity also applies each
            // parent's rotation and scale.
            get { return parentT == null ? local : parentT.position + local; }
            set { local = parentT == null ? value : value - parentT.position; }
        }
        public Quaternion rotation { get { return rot; } set { rot = value; } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 world = position;
            bool was = go.activeInHierarchy;
            bool wasLive = go.IsLive;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            // Only position is kept; Unity's worldPositionStays also keeps world rotation and
            // scale.
            if (worldPositionStays) position = world;
            if (!wasLive) was = false;
            EngineHost.ActivationChanged(go, was);
        }

        public void SetAsLastSibling()
        {
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Add(this);
        }

        // Inactive children too; "a/b" walks down by name.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform found = null;
                foreach (Transform c in t.children) if (c.go.objName == part && !c.destroyed) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // AddComponent<RectTransform>() swaps the object's Transform for a RectTransform in place.
        internal void ReplaceWith(Transform n)
        {
            n.local = local; n.rot = rot; n.scale = scale;
            n.parentT = parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = n;
            n.children = children;
            foreach (Transform c in children) c.parentT = n;
            children = new List<Transform>();
            parentT = null;
            GameObject g = go;
            n.go = g;
            n.order = order;
            g.components[g.components.IndexOf(this)] = n;
            EngineHost.components[EngineHost.components.IndexOf(this)] = n;
            g.tr = n;
            destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

        public Rect rect
        {
            // Size is sizeDelta alone; Unity adds the parent's size times the anchor spread.
            get { Vector2 s = sizeDelta, p = pivot; return new Rect(-p.x * s.x, -p.y * s.y, s.x, s.y); }
        }

        // Corners in world space: bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            Vector3 p = position;
            // Unity applies the full local-to-world matrix; here only this object's scale counts,
            // with no rotation.
            float sx = scale.x, sy = scale.y;
            fourCornersArray[0] = new Vector3(p.x + r.x * sx, p.y + r.y * sy, p.z);
            fourCornersArray[1] = new Vector3(p.x + r.x * sx, p.y + (r.y + r.height) * sy, p.z);
            fourCornersArray[2] = new Vector3(p.x + (r.x + r.width) * sx, p.y + (r.y + r.height) * sy, p.z);
            fourCornersArray[3] = new Vector3(p.x + (r.x + r.width) * sx, p.y + r.y * sy, p.z);
        }
    }
}
