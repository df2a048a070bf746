/* Part of the Unity engine stand-in: a GameObject holds a Transform and components, can be
 * (de)activated (OnEnable/OnDisable down the hierarchy) and found by name. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal string sceneName;
        Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect) {
            this.name = name;
            _transform = rect ? new RectTransform() : new Transform();
            _transform.go = this;
            components.Add(_transform);
            sceneName = SceneManagement.SceneManager.CurrentSceneForNewObjects;
            EngineLoop.objects.Add(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (_transform.parentT == null || _transform.parentT.go.activeInHierarchy);

        public void SetActive(bool value) {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            EngineLoop.RefreshTree(this);
        }

        #region Components
        public T AddComponent<T>() => (T)(object)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform) && !(_transform is RectTransform)) ReplaceTransform();
                return _transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            var c = (Component)CreateInstance(type);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineLoop.Refresh(mb);
            return c;
        }

        void ReplaceTransform() {
            var old = _transform;
            var rt = new RectTransform { go = this };
            rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
            rt.parentT = old.parentT;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            foreach (var ch in old.children) { ch.parentT = rt; rt.children.Add(ch); }
            components[components.IndexOf(old)] = rt;
            old.destroyed = true;
            _transform = rt;
        }

        internal IEnumerable<Component> Live => components.Where(c => !c.destroyed);
        public T GetComponent<T>() { foreach (var c in Live) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => Live.Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var list = new List<T>();
            void Walk(GameObject g) {
                if (!includeInactive && !g.activeInHierarchy) return;
                list.AddRange(g.Live.OfType<T>());
                foreach (var ch in g._transform.children.ToArray()) Walk(ch.go);
            }
            Walk(this);
            return list.ToArray();
        }
        /// <summary>
        /// Parents are searched whether or not they are active, whereas Unity's default
        /// GetComponentInParent skips components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() {
            for (var t = _transform; t != null; t = t.parentT) { var c = t.go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        #endregion

        /// <summary>Finds an active GameObject by name (or by a path "root/child/...").</summary>
        public static GameObject Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/')) {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var g in EngineLoop.objects.ToArray())
                    if (!g.destroyed && g._transform.parentT == null && g.name == parts[0] && g.activeInHierarchy) {
                        var t = parts.Length > 1 ? g._transform.Find(parts[1]) : g._transform;
                        if (t != null && t.go.activeInHierarchy) return t.go;
                    }
                return null;
            }
            return EngineLoop.objects.ToArray().FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
        }
    }
}
