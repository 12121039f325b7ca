// Stand-in for Unity (UnityEngine): objects, components and the hierarchy, working as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";
        public virtual string name { get { return _name; } set { _name = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool anull = !a, bnull = !b;
            if (anull || bnull) return anull && bnull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Destruction takes effect at once and calls neither OnDisable nor OnDestroy, unlike
        /// Unity, which defers it to the end of the frame and calls both.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (Transform t in go.transform.allbelow()) { t.gameObject.destroyed = true; t.gameObject.components.ForEach(c => c.destroyed = true); }
                go.transform.SetParent(null);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        // Copies the object with its children and components; references inside the copy point at the copy.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject original can be copied; any other Object makes src null. Unity
            // also copies components, and it runs Awake, which is never called here.
            GameObject src = original as GameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = cloneobjects(src, map);
            copy.name = src.name + "(Clone)";
            foreach (KeyValuePair<object, object> kv in map)
                if (kv.Key is Component c && !(c is Transform)) copyfields(c, (Component)kv.Value, map);
            copy.transform.SetParent(parent);
            if (copy.activeInHierarchy) copy.enabletree();
            return copy as T;
        }

        static GameObject cloneobjects(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, null);
            go.activeSelf = src.activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            ((RectTransform)go.transform).sizeDelta = ((RectTransform)src.transform).sizeDelta;
            go.transform.localPosition = src.transform.localPosition;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = go;
                go.components.Add(n);
                map[c] = n;
            }
            for (int i = 0; i < src.transform.childCount; i++)
                cloneobjects(src.transform.GetChild(i).gameObject, map).transform.SetParent(go.transform);
            return go;
        }

        static void copyfields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A private field of a type from outside this assembly is skipped even with
                    // [SerializeField], which Unity copies.
                    if (f.IsNotSerialized || !(f.IsPublic || t.Assembly == typeof(Object).Assembly)) continue;
                    object v = f.GetValue(from);
                    if (v != null && map.ContainsKey(v)) v = map[v];
                    else if (v is UnityEventBase e) v = e.copy(map);
                    f.SetValue(to, v);
                }
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal Scene scene;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject(string name) : this(name, SceneManager.GetActiveScene()) { }
        internal GameObject(string name, Scene s)
        {
            this.name = name;
            // Each new object gets a RectTransform where Unity gives a plain Transform.
            RectTransform rt = new RectTransform();
            rt.gameObject = this;
            components.Add(rt);
            scene = s;
            s?.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;
            // Deactivating calls no OnDisable, unlike Unity.
            if (value && activeInHierarchy) enabletree();
        }

        // OnEnable on each component of this object and of its active children.
        internal void enabletree()
        {
            // Only OnEnable is called, with no Awake, and behaviours whose enabled is false get it
            // too; Unity calls Awake first and skips disabled behaviours.
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m) m.call("OnEnable");
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i).gameObject.activeSelf) transform.GetChild(i).gameObject.enabletree();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> l = new List<T>();
            foreach (Component c in components)
                if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            // No Awake is called before OnEnable, unlike Unity.
            if (activeInHierarchy && c is MonoBehaviour m) m.call("OnEnable");
            return c;
        }
    }

    public class Component : Object
    {
        [NonSerialized] public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;
        [NonSerialized] internal List<IEnumerator> coroutines = new List<IEnumerator>();

        // Lifecycle methods are private and found by name, as in Unity.
        internal void call(string method)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) m.Invoke(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(routine);
            return new Coroutine();
        }
    }

    public class Coroutine : YieldInstruction { }

    public class Transform : Component
    {
        [NonSerialized] Transform _parent;
        [NonSerialized] List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// Position only sums local offsets up the parent chain, ignoring the rotation and scale
        /// that Unity applies.
        /// </summary>
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public void SetParent(Transform p)
        {
            if (_parent != null) _parent.children.Remove(this);
            else gameObject.scene?.roots.Remove(gameObject);
            _parent = p;
            if (p != null)
            {
                p.children.Add(this);
                gameObject.scene = p.gameObject.scene;
            }
            else if (!gameObject.destroyed)
            {
                gameObject.scene = SceneManager.GetActiveScene();
                gameObject.scene?.roots.Add(gameObject);
            }
        }

        // This object and everything below it, in hierarchy order.
        internal IEnumerable<Transform> allbelow()
        {
            yield return this;
            foreach (Transform c in children.ToArray())
                foreach (Transform t in c.allbelow()) yield return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
