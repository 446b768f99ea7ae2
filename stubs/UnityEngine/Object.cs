// Stand-in for the game engine's object model: objects, components and transforms, no engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // Destroyed objects compare equal to null, as the scripts expect of the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Takes effect at once, whereas Unity delays destruction to the end of the frame.
        /// Destroying a Transform is silently ignored here, where Unity logs an error, and
        /// OnDestroy is never called.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go)
                go.destroy();
            else if (o is Component c && !(c is Transform))
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        /// <summary>
        /// Only a GameObject can be cloned here: given a component, source is null and the call
        /// throws. Unity instead clones that component's object and returns the copied component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = source.copyTree(null, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    copyFields(from, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.awakeAll();
            return copy as T;
        }

        // Serialized fields (public or [SerializeField]) are copied; references into the copied
        // tree point at their copies, and lists and arrays are copied, as the engine does.
        static void copyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, copyValue(f.GetValue(from), map));
        }

        static object copyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (v is Array a)
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < a.Length; i++) copy.SetValue(copyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) copy.Add(copyValue(e, map));
                return copy;
            }
            return v;
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            add(new Transform());
            all.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            active = value;
            if (value)
                awakeAll();
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = add(new T());
            if (activeInHierarchy)
                c.awake();
            return c;
        }

        T add<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>(components.OfType<T>());
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf)
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        // Awake runs once for each component that stands on an active object.
        internal void awakeAll()
        {
            if (!activeInHierarchy)
                return;
            foreach (Component c in components.ToList())
                c.awake();
            foreach (Transform child in transform)
                child.gameObject.awakeAll();
        }

        internal void destroy()
        {
            foreach (Transform child in transform)
                child.gameObject.destroy();
            transform.SetParent(null);
            all.Remove(this);
            destroyed = true;
            foreach (Component c in components)
                c.destroyed = true;
        }

        internal GameObject copyTree(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name);
            map[this] = copy;
            map[transform] = copy.transform;
            copy.active = active;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.eulerAngles = transform.eulerAngles;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components.Skip(1))
                map[c] = copy.add((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in transform)
                child.gameObject.copyTree(copy.transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        internal void awake()
        {
            if (awoken)
                return;
            awoken = true;
            Engine.call(this, "Awake");
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.start(this, routine); }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 eulerAngles;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // World position is the sum of local positions up the parent chain, ignoring the
            // parents' rotation and scale, which Unity's Transform applies.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }
        public Quaternion rotation { get { return Quaternion.Euler(eulerAngles); } set { eulerAngles = value.eulerAngles; } }
        public int childCount { get { return children.Count; } }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parent != null)
                parent.children.Remove(this);
            parent = newParent;
            if (parent != null)
                parent.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        public Transform GetChild(int index) { return children[index]; }
        public Transform Find(string name) { return children.FirstOrDefault(c => c.name == name); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
