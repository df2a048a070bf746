/* Part of the Unity engine stand-in: the base of every engine object. A destroyed object compares
 * equal to null; Destroy is deferred to the end of the frame, DestroyImmediate is not; Instantiate
 * deep-copies a GameObject hierarchy and points references into the original at the copies. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        string _name;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o == null ? IsNull(this) : ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        #region Destroy
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) return;
            EngineLoop.pendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
        }
        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) return;
            EngineLoop.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null) {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneName = SceneManagement.SceneManager.DontDestroyScene;
        }
        #endregion

        #region Find
        /// <summary>
        /// These helpers search only the components of live, active GameObjects, so
        /// FindObjectOfType&lt;GameObject&gt;() gives null and
        /// FindObjectsOfType&lt;GameObject&gt;() an empty array in this stub, while Unity returns
        /// the active GameObjects themselves.
        /// </summary>
        static IEnumerable<Component> ActiveComponents() =>
            EngineLoop.objects.ToArray().Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.ToArray()).Where(c => !c.destroyed);
        public static T FindObjectOfType<T>() where T : Object => ActiveComponents().OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => ActiveComponents().OfType<T>().ToArray();
        public static Object FindObjectOfType(Type type) => ActiveComponents().FirstOrDefault(type.IsInstanceOfType);
        public static Object[] FindObjectsOfType(Type type) => ActiveComponents().Where(type.IsInstanceOfType).ToArray<Object>();
        #endregion

        #region Instantiate
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, position, rotation);

        static T Clone<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null) {
                var copy = (Object)CreateInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            EngineLoop.suspend++;
            GameObject root;
            try {
            root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            Vector3 worldPos = srcGo.transform.position; Quaternion worldRot = srcGo.transform.rotation;
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
            if (parent != null) root.transform.SetParent(parent, false);
            else root.transform.localPosition = worldPos;
            if (place) { root.transform.position = position; root.transform.rotation = rotation; }
            else if (parent == null) root.transform.localRotation = worldRot;
            } finally { EngineLoop.suspend--; }
            EngineLoop.RefreshTree(root);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            var st = src.transform; var dt = go.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            if (st is RectTransform) CopyFields(st, dt, map, 0);
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed) {
                    var nc = (Component)CreateInstance(c.GetType());
                    nc.go = go; go.components.Add(nc);
                    map[c] = nc;
                }
            foreach (var child in st.children.ToArray()) {
                if (child.destroyed) continue;
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(dt, false);
            }
            return go;
        }

        internal static object CreateInstance(Type t) {
            var o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            FillSerialized(o, 0);
            return o;
        }

        // As Unity's serializer does, a serialized field of a list, array, UnityEvent or [Serializable] class is never null.
        static void FillSerialized(object o, int depth) {
            if (depth > 5) return;
            for (var t = o.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
                if (IsEngineType(t)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.GetValue(o) != null || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                    var ft = f.FieldType;
                    if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (!ft.IsAbstract && !ft.IsInterface && !typeof(Object).IsAssignableFrom(ft) && !ft.IsGenericTypeDefinition
                        && (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft) || ft.IsDefined(typeof(SerializableAttribute), false))
                        && !(ft.Namespace ?? "").StartsWith("System") && ft.GetConstructor(Type.EmptyTypes) != null) {
                        var v = Activator.CreateInstance(ft);
                        if (!ft.IsValueType) FillSerialized(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
            }
        }

        static bool IsEngineType(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));

        // Copies the fields a serializer would keep: all fields of engine stand-in types, and public or
        // [SerializeField] fields of other types. Core bookkeeping fields (Object..MonoBehaviour, Transform) are skipped.
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth) {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                    || t == typeof(Transform) || t == typeof(ScriptableObject)) break;
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && !f.IsPublic && !f.GetCustomAttributes(true).Any(a => a is SerializeField || a.GetType().Name == "OdinSerializeAttribute")) continue;
                    if (f.IsInitOnly && !engine) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth) {
            // A null value is copied as null, so a list or [Serializable]-class field that is null
            // in the original is null in the clone, while Unity's serializer would give the clone
            // a new empty instance there.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Object) return v;
            // Delegate fields are copied here, with any target inside the cloned hierarchy swapped
            // for its copy, while Unity does not serialize delegates and leaves such a field in
            // the clone at its initializer's value.
            if (v is Delegate d) {
                var parts = d.GetInvocationList().Select(p => p.Target != null && map.TryGetValue(p.Target, out var nt)
                    ? Delegate.CreateDelegate(p.GetType(), nt, p.Method) : p);
                return Delegate.Combine(parts.ToArray());
            }
            if (depth > 10) return v;
            var type = v.GetType();
            if (v is Array a) {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if ((type.IsDefined(typeof(SerializableAttribute), false) || IsEngineType(type)) && !(type.Namespace ?? "").StartsWith("System")) {
                var n = CreateInstance(type);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            // Any other reference, such as a Dictionary or an object of a class without
            // [Serializable], is returned as it is, so the clone shares that object with the
            // original, while Unity does not serialize such a field and the clone keeps the value
            // of its own field initializer.
            return v;
        }
        #endregion
    }
}
