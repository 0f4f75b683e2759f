// Stand-in for the Unity engine: objects, components and the hierarchy, with Unity's lifecycle
// messages. Only what the game's scripts call, plus what a host needs to run them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model for a host program. Objects and their components live in a
    /// hierarchy of transforms. Lifecycle messages (Awake, OnEnable, OnDisable, OnDestroy) are
    /// found by reflection and sent as objects are added, activated, reparented or destroyed.
    /// Objects in a scene and running coroutines are kept in Engine's shared collections, which
    /// FindObjectOfType and the coroutine calls read.
    /// </summary>
    public class Object
    {
        internal string _name;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject._name : _name; }
            set { if (this is Component c) c.gameObject._name = value; else _name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives only the name, while Unity's Object.ToString adds the type in parentheses after
        /// it.
        /// </summary>
        public override string ToString() { return name; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }

        /// <summary>
        /// Destroys at once, so OnDisable and OnDestroy run during this call, while Unity defers
        /// the destruction to the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go) go.DestroyTree();
            else if (o is Component c) c.gameObject.RemoveComponent(c);
            else if (!(o is null)) o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o is Component c ? c.gameObject : o as GameObject;
            if (!(go is null)) Engine.kept.Add(go.transform.root.gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Engine.objects)
                if (go.activeInHierarchy)
                {
                    if (go is T g) return g;
                    var c = go.components.OfType<T>().FirstOrDefault();
                    if (!(c is null)) return c;
                }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        internal bool awoken, started, enabledSent;

        internal void Send(string message, params object[] args)
        {
            for (var t = GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.GetTypeArray(args), null);
                if (m != null)
                {
                    try { m.Invoke(this, args); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    return;
                }
            }
        }

        // Awake once, then OnEnable, as the object becomes active in a scene.
        internal void Activate()
        {
            if (destroyed || !gameObject.scene || !gameObject.activeInHierarchy) return;
            if (!awoken) { awoken = true; Send("Awake"); }
            if (!destroyed && !enabledSent && (!(this is Behaviour b) || b.enabled) && gameObject.activeInHierarchy)
            {
                enabledSent = true;
                Send("OnEnable");
            }
        }

        // OnDisable; an object going inactive also stops its scripts' coroutines, a disabled
        // script keeps them.
        internal void Deactivate(bool stopCoroutines = true)
        {
            if (!enabledSent) return;
            enabledSent = false;
            if (stopCoroutines && this is MonoBehaviour mb) mb.StopAllCoroutines();
            Send("OnDisable");
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; if (value) Activate(); else Deactivate(false); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.coroutines.Where(c => c.owner == this && c.routine == routine)) co.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines.Where(c => ReferenceEquals(c.owner, this))) co.done = true;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool scene;
        bool _activeSelf = true;

        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get { return _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name = "New Game Object") : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            _name = name;
            scene = inScene;
            // Every object gets a RectTransform here, while Unity gives an ordinary GameObject a
            // plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            if (inScene) Engine.objects.Add(this);
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf) return;
            if (value)
            {
                _activeSelf = true;
                if (activeInHierarchy) ForTree(c => c.Activate());
            }
            else
            {
                bool was = activeInHierarchy;
                if (was) ForTree(c => c.Deactivate());
                _activeSelf = false;
            }
        }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        internal void ForTree(Action<Component> action)
        {
            if (!activeSelf) return;
            foreach (var c in components.ToArray()) action(c);
            foreach (var child in transform.children.ToArray()) child.gameObject.ForTree(action);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = AddComponentSilently(type);
            foreach (var x in components.ToArray()) x.Activate();
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) is null) AddComponentSilently(req.m_Type0);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var child in transform.children)
            {
                c = child.gameObject.GetComponentInChildren<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            c.Deactivate();
            if (c.awoken) c.Send("OnDestroy");
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.ToArray()) if (!(c is Transform)) RemoveComponent(c);
            transform.SetParent(null);
            destroyed = transform.destroyed = true;
            Engine.objects.Remove(this);
            Engine.kept.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        /// <summary>
        /// A plain field that moves nothing, while Unity's eulerAngles is the world rotation and
        /// turns the object when set.
        /// </summary>
        public Vector3 eulerAngles;

        public Transform parent { get { return _parent; } }
        public Transform root { get { return _parent is null ? this : _parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 position
        {
            // Sums the local positions up the chain of parents and ignores their rotation and
            // scale, which Unity applies.
            get { return _parent is null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent is null ? value : value - _parent.position; }
        }

        // Finds a child by name, or by a path of names separated by '/'.
        public Transform FindChild(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject._name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void SetParent(Transform newParent)
        {
            bool wasActive = gameObject.activeInHierarchy;
            if (!(_parent is null)) _parent.children.Remove(this);
            _parent = newParent;
            if (!(newParent is null)) newParent.children.Add(this);
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive && !isActive) gameObject.ForTree(c => c.Deactivate());
            if (!wasActive && isActive) gameObject.ForTree(c => c.Activate());
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Rect rect;
    }

    /// <summary>
    /// Holds only a size, while Unity's Rect also has an x and y position.
    /// </summary>
    public struct Rect
    {
        public float width, height;
        public Rect(float width, float height) { this.width = width; this.height = height; }
    }
}
