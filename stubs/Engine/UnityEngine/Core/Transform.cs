/* Part of the Unity engine stand-in: position, rotation and scale of a GameObject and its place in
 * the hierarchy. World position is the parent's world position plus the local one (no rotation or
 * scale maths); rotations only add their angles. */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 position {
            get => parentT == null ? localPosition : parentT.position + localPosition;
            set => localPosition = parentT == null ? value : value - parentT.position;
        }
        public Quaternion rotation {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Euler(value.eulerAngles - parentT.rotation.eulerAngles);
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        /// <summary>The rotated Y axis; only the rotation about Z is taken into account (2D).</summary>
        public Vector3 up {
            get { float z = rotation.eulerAngles.z * Mathf.Deg2Rad; return new Vector3(-Mathf.Sin(z), Mathf.Cos(z), 0); }
            set {
                if (value.sqrMagnitude < 1e-12f) return;
                var e = rotation.eulerAngles;
                rotation = Quaternion.Euler(e.x, e.y, Mathf.Atan2(-value.x, value.y) * Mathf.Rad2Deg);
            }
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) {
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t != null; t = t.parentT)
                if (ReferenceEquals(t, this)) { Debug.LogError("Cannot parent a transform under itself."); return; }
            Vector3 wp = position; Quaternion wr = rotation;
            bool wasActive = go.activeInHierarchy;
            string scene = root.go.sceneName;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (p == null) go.sceneName = scene;
            if (worldPositionStays) { position = wp; rotation = wr; }
            if (wasActive != go.activeInHierarchy) EngineLoop.RefreshTree(go);
        }

        /// <summary>Finds a child by name, or a descendant by a path "a/b/c" (inactive ones too).</summary>
        public Transform Find(string n) {
            Transform cur = this;
            foreach (var part in n.Split('/')) {
                Transform next = null;
                foreach (var c in cur.children) if (!c.destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
    }
}
