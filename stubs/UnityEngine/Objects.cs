/*
 * Stand-in for the Unity engine's scene objects and frame loop, written from what the game's
 * scripts call. Unity is a host that is not rebuilt here: this keeps the objects of one scene,
 * sends Awake, Start, FixedUpdate, Update and OnRenderObject by name as the engine does, and takes
 * keys from the host (example/ and the tests) through Input.SetKey.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum Space { World, Self }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aa = a, bb = b;
            return aa && bb ? ReferenceEquals(a, b) : aa == bb;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object o)
        {
            // Destruction happens at once here; Unity waits until after the current frame's update
            // loop.
            if (o) o.Release();
        }
        internal virtual void Release() { destroyed = true; }
    }

    public class Component : Object
    {
        internal bool started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        internal override void Release()
        {
            base.Release();
            gameObject?.components.Remove(this);
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        // Rotations are kept per object: a parent's rotation does not turn its children here.
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            // A parent's scale is not applied either: the world position is the parent's position
            // plus localPosition, while Unity scales and rotates it by the parent.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        /// <summary>
        /// Keeps localPosition, so the world position moves with the new parent; Unity's
        /// one-argument SetParent keeps the world position instead.
        /// </summary>
        public void SetParent(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public void Translate(Vector3 v, Space space = Space.Self)
        {
            position += space == Space.World ? v : localRotation * v;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// A plain field here, not tied to position as Unity's is.
        /// </summary>
        public Vector2 anchoredPosition;
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            all.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only sets the flag; Unity also sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public static GameObject Find(string name)
        {
            return all.Find(g => g.name == name && g.activeInHierarchy);
        }

        T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Attach(new T());
            if (c is Transform t) {
                // A RectTransform takes the place of the plain transform, with its links.
                Transform old = transform;
                components.Remove(old);
                t.SetParent(old.parent);
                t.localPosition = old.localPosition;
                foreach (Transform child in old.children.ToArray()) child.SetParent(t);
                old.SetParent(null);
                transform = t;
            }
            // Awake is sent even to an inactive object here; Unity sends it only once the object
            // is active.
            Engine.Send(c, "Awake");
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found) return found;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            if (activeInHierarchy) {
                T found = GetComponent<T>();
                if (found != null) return found;
            }
            foreach (Transform child in transform.children) {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        internal override void Release()
        {
            base.Release();
            foreach (Component c in components.ToArray()) c.Release();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Release();
            transform.SetParent(null);
            all.Remove(this);
        }
    }

    /// <summary>
    /// The engine's frame loop, run by the host: one call runs a frame, one empties the scene.
    /// </summary>
    public static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrame()
        {
            GL.vertices.Clear();
            foreach (Component c in Live()) {
                if (!c.started && Active(c)) {
                    c.started = true;
                    Send(c, "Start");
                }
            }
            // FixedUpdate runs exactly once a frame here; Unity may run it several times or not at
            // all in one frame.
            foreach (string message in new[] { "FixedUpdate", "Update", "OnRenderObject" })
                foreach (Component c in Live())
                    if (c.started && Active(c)) Send(c, message);
            Input.EndFrame();
        }

        public static void Clear()
        {
            foreach (GameObject g in GameObject.all.ToArray()) g.Release();
            GL.vertices.Clear();
            Input.Clear();
        }

        static List<Component> Live()
        {
            var list = new List<Component>();
            foreach (GameObject g in GameObject.all) list.AddRange(g.components);
            return list;
        }

        static bool Active(Component c) { return !c.destroyed && c.gameObject.activeInHierarchy; }

        internal static void Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m)) {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, message)] = m;
            }
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        // 50 frames a second; a host may set the unscaled time to play a slower device.
        public static float deltaTime = 0.02f;
        /// <summary>
        /// Both are writable fields that never change by themselves; Unity's are read-only and
        /// measured each frame.
        /// </summary>
        public static float unscaledDeltaTime = 0.02f;
    }

    public enum KeyCode { UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly HashSet<string> pressed = new HashSet<string>();

        public static bool GetKey(string name) { return held.Contains(name); }
        public static bool GetKey(KeyCode key) { return held.Contains(key.ToString().Replace("Arrow", "").ToLowerInvariant()); }
        public static bool GetKeyDown(string name) { return pressed.Contains(name); }

        /// <summary>For the host: a key goes down or up; GetKeyDown holds for the next frame only.</summary>
        public static void SetKey(string name, bool down)
        {
            if (!down) held.Remove(name);
            else if (held.Add(name)) pressed.Add(name);
        }

        internal static void EndFrame() { pressed.Clear(); }
        internal static void Clear() { held.Clear(); pressed.Clear(); }
    }
}
