// Stand-in for Unity's Transform and RectTransform (UnityEngine): hierarchy, position and scale (no rotation in the maths).
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

        // World position: parent position + parent lossy scale × local position.
        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition);
            set => localPosition = parentT == null ? value : Divide(value - parentT.position, parentT.lossyScale, Vector3.zero);
        }

        public Transform parent => parentT;
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // A direct child by name (any active state), or a path "a/b".
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        // Keeps the world position and world scale.
        public void SetParent(Transform p)
        {
            if (p == parentT) return;
            Vector3 wp = position, ws = lossyScale;
            SceneData scene = root.goRef.sceneData;
            if (parentT != null) parentT.children.Remove(this); else World.roots.Remove(goRef);
            parentT = p;
            if (p != null) p.children.Add(this); else { World.roots.Add(goRef); goRef.sceneData = scene; }
            position = wp;
            localScale = p == null ? ws : Divide(ws, p.lossyScale, localScale);
            World.AwakeTree(goRef);
        }

        internal virtual void CopyFrom(Transform o) { localPosition = o.localPosition; localScale = o.localScale; localEulerAngles = o.localEulerAngles; }

        static Vector3 Divide(Vector3 a, Vector3 b, Vector3 fallback) =>
            new Vector3(b.x == 0 ? fallback.x : a.x / b.x, b.y == 0 ? fallback.y : a.y / b.y, b.z == 0 ? fallback.z : a.z / b.z);
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// The rectangle is always centred here, as with Unity's default pivot of (0.5, 0.5); Unity
        /// moves it when the pivot changes.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// Unity measures anchoredPosition from the anchors; in this stub it is the local position
        /// itself, so anchors play no part.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }

        internal override void CopyFrom(Transform o) { base.CopyFrom(o); if (o is RectTransform r) sizeDelta = r.sizeDelta; }
    }
}
