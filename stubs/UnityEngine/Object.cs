// Stand-in for the Unity engine, not Unity's code: objects, the hierarchy, components, their
// messages and Instantiate, written from what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, null, position, rotation);

        // Copies the whole hierarchy, then its serialized fields, then wakes the copy.
        static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object {
            var map = new Dictionary<Object, Object>();
            var copy = Build(original as GameObject ?? ((Component)(Object)original).gameObject, parent, map);
            copy.name += "(Clone)";
            foreach (var pair in map) {
                if (pair.Key is Component) { CopyFields(pair.Key, pair.Value, map); }
            }
            if (position != null) { copy.transform.position = position.Value; }
            if (rotation != null) { copy.transform.rotation = rotation.Value; }
            copy.Sync();
            return (T)map[original];
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name) { activeSelf = src.activeSelf };
            go.transform.Attach(parent);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components.Skip(1)) {
                map[c] = go.Add((Component)Activator.CreateInstance(c.GetType()));
            }
            foreach (var child in src.transform.children) { Build(child.gameObject, go.transform, map); }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
            for (var t = src.GetType(); t != null; t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField))) { f.SetValue(dst, Map(f.GetValue(src), map)); }
                }
            }
        }

        internal static object Map(object value, Dictionary<Object, Object> map) {
            switch (value) {
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case UnityEvent e: return e.Copy(map);
                case Array a:
                    var n = (Array)a.Clone();
                    for (var i = 0; i != n.Length; ++i) { n.SetValue(Map(a.GetValue(i), map), i); }
                    return n;
                case ValueType when value.GetType().IsSerializable && !value.GetType().IsPrimitive:
                    CopyFields(value, value, map);
                    return value;
            }
            return value;
        }

        public static void Destroy(Object obj) {
            // Accepts only GameObjects (a Component throws on the cast) and destroys at once,
            // calling OnDisable but never OnDestroy. Unity also destroys components, defers
            // destruction to the end of the frame and calls OnDestroy.
            var go = (GameObject)obj;
            if (!go) { return; }
            go.dying = true;
            go.Sync();
            foreach (var t in go.GetComponentsInChildren<Transform>()) {
                t.gameObject.destroyed = true;
                t.gameObject.components.ForEach(c => c.destroyed = true);
                Host.all.Remove(t.gameObject);
            }
            go.transform.Attach(null);
        }

        public static void DontDestroyOnLoad(Object target) {
            (target as GameObject ?? ((Component)target).gameObject).persistent = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return Host.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dying, persistent;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) {
            this.name = name;
            Add(new Transform());
            Host.all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => !destroyed && !dying && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            activeSelf = value;
            Sync();
        }

        public T AddComponent<T>() where T : Component, new() {
            var c = Add(new T());
            Sync();
            return c;
        }

        internal T Add<T>(T c) where T : Component {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are included here, unlike Unity's default, which skips inactive
        /// GameObjects; GetComponentInChildren goes through this too.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        // Brings every behaviour of this hierarchy in line with whether it is active.
        internal void Sync() {
            foreach (var c in components.OfType<MonoBehaviour>().ToArray()) { c.Sync(); }
            foreach (var t in transform.children.ToArray()) { t.gameObject.Sync(); }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        /// <summary>
        /// Calls ancestors even when they are inactive and stays silent when nothing receives the
        /// message; Unity skips inactive objects and by default logs an error for a message with no
        /// receiver.
        /// </summary>
        public void SendMessageUpwards(string methodName) {
            for (var t = transform; t != null; t = t.parent) {
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToArray()) { b.Call(methodName); }
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = new Quaternion(0, 0, 0, 1);
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        public Transform parent {
            get => _parent;
            set {
                Attach(value);
                gameObject.Sync();
            }
        }

        public Transform GetChild(int index) => children[index];

        internal void Attach(Transform parent) {
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool _enabled = true;
        public bool enabled {
            get => _enabled;
            set {
                _enabled = value;
                gameObject.Sync();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine { owner = this, routine = routine };
            Host.Step(c);
            return c;
        }

        internal void Sync() {
            if (gameObject.activeInHierarchy && !awoken) {
                awoken = true;
                Call("Awake");
            }
            var on = gameObject.activeInHierarchy && enabled;
            if (on != live) {
                live = on;
                Call(on ? "OnEnable" : "OnDisable");
            }
        }

        // Calls a message by name, as the engine does; an exception is logged and play goes on.
        internal object Call(string method) {
            var key = (GetType(), method);
            if (!_methods.TryGetValue(key, out var m)) {
                for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _methods[key] = m;
            }
            try {
                return m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            } catch (Exception e) {
                Debug.LogError(e);
                return null;
            }
        }
    }

    public class ScriptableObject : Object { }
}
