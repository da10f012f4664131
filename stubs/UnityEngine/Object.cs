// Stand-in for the engine's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform. Lifecycle messages are sent by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object other ? this == other : (o == null && destroyed);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static void Destroy(Object obj) { EngineLoop.DestroyObject(obj); }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, (Vector3?)position, rotation);

        static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation) where T : Object {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and Components can be copied here: anything else, such as a
            // ScriptableObject, throws ArgumentException, while Unity's Instantiate copies any
            // Object.
            if (source == null) throw new ArgumentException("Instantiate takes a GameObject or a Component");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map) Remap(pair.Value, map);
            copy.transform.parentTransform = null;
            copy.transform.localPosition = position ?? source.transform.position;
            copy.transform.localRotation = rotation ?? source.transform.rotation;
            copy.transform.localScale = source.transform.lossyScale;
            EngineLoop.Instantiated(copy);
            return original is GameObject ? (T)(object)copy : (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map) {
            var go = (GameObject)source.MemberwiseClone();
            go.name = source.name + (map.Count == 0 ? "(Clone)" : "");
            go.components = new List<Component>();
            map[source] = go;
            foreach (var c in source.components) {
                var cc = (Component)c.MemberwiseClone();
                cc.ResetEngineState();
                map[c] = cc;
                go.components.Add(cc);
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, map);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] AllFields(Type t) {
            if (fieldCache.TryGetValue(t, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                list.AddRange(k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[t] = list.ToArray();
        }

        /// <summary>Points every reference of a copied object that leads inside the copied hierarchy at the copy.</summary>
        static void Remap(object copy, Dictionary<object, object> map) {
            foreach (var f in AllFields(copy.GetType())) {
                if (f.FieldType.IsPrimitive || f.FieldType.IsEnum || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                object v = f.GetValue(copy);
                if (v == null) continue;
                if (v is Object && map.TryGetValue(v, out var mapped)) {
                    f.SetValue(copy, mapped);
                } else if (v is Array array && !(v is string)) {
                    var clone = (Array)array.Clone();
                    for (int i = 0; i < clone.Length; i++)
                        if (clone.GetValue(i) is Object o && map.TryGetValue(o, out var m)) clone.SetValue(m, i);
                    f.SetValue(copy, clone);
                } else if (v is IList list && v.GetType().IsGenericType && f.Name != "components") {
                    var clone = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) clone.Add(item is Object o && map.TryGetValue(o, out var m) ? m : item);
                    f.SetValue(copy, clone);
                }
            }
        }
    }

    public sealed class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal int creationIndex;
        string tagField = "Untagged";

        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            EngineLoop.Created(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public string tag { get { return tagField; } set { tagField = value; } }
        /// <summary>
        /// Any string is compared as plain text here, unlike Unity, which reports an error for a
        /// tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) => tagField == t;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy {
            get {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parentTransform)
                    if (!t.gameObject.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value) {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (was != activeInHierarchy) EngineLoop.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        /// <summary>Calls the named method on every behaviour of this object that has it, as clip events do.</summary>
        public void SendMessage(string methodName, object value = null) {
            foreach (var c in components.ToArray()) {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                var m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) continue;
                EngineLoop.Guard(() => m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }));
            }
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        internal virtual void ResetEngineState() { }
    }

    public class Behaviour : Component {
        internal bool enabledField = true;
        internal bool awoken, started, enabledCalled;

        public bool enabled {
            get { return enabledField; }
            set {
                if (enabledField == value) return;
                enabledField = value;
                EngineLoop.EnabledChanged(this);
            }
        }
        internal override void ResetEngineState() { awoken = started = enabledCalled = false; }
    }

    public class MonoBehaviour : Behaviour {
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (!gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            EngineLoop.Advance(co);
            return co;
        }
        public void StopCoroutine(Coroutine routine) {
            if (routine == null) throw new NullReferenceException("StopCoroutine was given null");
            routine.done = true;
            coroutines.Remove(routine);
        }
        public void StopAllCoroutines() {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }
        internal override void ResetEngineState() { base.ResetEngineState(); coroutines = new List<Coroutine>(); }
    }

    public class Transform : Component, IEnumerable {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays) {
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != gameObject.activeInHierarchy) EngineLoop.ActivationChanged(gameObject, !was);
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>
        /// The name is matched only against direct children. Unity's Find also takes a
        /// slash-separated path down several levels.
        /// </summary>
        public Transform Find(string childName) {
            foreach (var c in children) if (c.name == childName) return c;
            return null;
        }

        public Vector3 position {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p) {
            Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? q : parentTransform.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 world) {
            Vector3 local = parentTransform == null ? world : parentTransform.InverseTransformPoint(world);
            Vector3 r = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(Div(r.x, localScale.x), Div(r.y, localScale.y), Div(r.z, localScale.z));
        }
    }

    /// <summary>A UI transform: the anchored position is the local position's x and y.</summary>
    public sealed class RectTransform : Transform {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Anchors, pivot and sizeDelta play no part here, while Unity measures the anchored
        /// position from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
