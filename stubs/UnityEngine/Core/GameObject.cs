// Stand-in for UnityEngine core: GameObject, Component, Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroy;
        internal bool m_isAsset;
        internal int m_scene;
        Transform m_transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            m_scene = SceneManagement.SceneManager.s_active.handle;
            EngineLoop.Register(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Accepts any int, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored and CompareTag simply compares it, unlike Unity, which throws when
        /// setting a tag that is not defined and logs an error when CompareTag is given one.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_isAsset || m_destroyed)
                    return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf || t.m_gameObject.m_isAsset)
                        return false;
                return true;
            }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was && !activeInHierarchy)
                EngineLoop.Deactivate(this);
            else if (!was && activeInHierarchy)
                EngineLoop.Activate(this);
        }

        public static GameObject Find(string name)
        {
            int slash = name.Length > 1 ? name.IndexOf('/', 1) : -1;
            if (slash > 0)
            {
                GameObject root = Find(name.Substring(0, slash).TrimStart('/'));
                Transform t = root?.transform.Find(name.Substring(slash + 1));
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            name = name.TrimStart('/');
            foreach (GameObject go in EngineLoop.SceneObjects())
                if (go.name == name && go.activeInHierarchy)
                    return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Adds no MeshFilter and gives Cylinder, Plane and Quad a BoxCollider, unlike Unity,
            // where every primitive gets a MeshFilter, Cylinder a CapsuleCollider, and Plane and
            // Quad a MeshCollider.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere)
                go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule)
                go.AddComponent<CapsuleCollider>();
            else
                go.AddComponent<BoxCollider>();
            return go;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null)
                        AddComponent(t);
            if (componentType == typeof(Transform))
                return m_transform;
            if (componentType == typeof(RectTransform))
                return m_transform as RectTransform ?? SwapToRect();
            Component c = EngineLoop.CreateComponent(componentType);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineLoop.OnAdded(c);
            return c;
        }

        RectTransform SwapToRect()
        {
            var rt = new RectTransform();
            rt.m_gameObject = this;
            rt.CopyLocal(m_transform);
            Transform p = m_transform.m_parent;
            if (p != null)
                p.m_children[p.m_children.IndexOf(m_transform)] = rt;
            rt.m_parent = p;
            foreach (Transform c in m_transform.m_children)
            {
                c.m_parent = rt;
                rt.m_children.Add(c);
            }
            m_components[0] = rt;
            m_transform = rt;
            return rt;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>() { return Collect<T>(this, false, false, true); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = Collect<T>(this, true, false, includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return Collect<T>(this, true, false, false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(this, true, false, includeInactive); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            T[] all = Collect<T>(this, false, true, includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        // Components of type T on this object (and its children or parents), depth first.
        static T[] Collect<T>(GameObject start, bool children, bool parents, bool includeInactive, Type type = null)
        {
            type = type ?? typeof(T);
            var result = new List<T>();
            var stack = new Stack<GameObject>();
            stack.Push(start);
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                if (includeInactive || go.activeInHierarchy || (!children && !parents))
                    foreach (Component c in go.m_components)
                        if (!c.m_destroyed && type.IsInstanceOfType(c))
                            result.Add((T)(object)c);
                if (children)
                    for (int i = go.m_transform.m_children.Count - 1; i >= 0; i--)
                        stack.Push(go.m_transform.m_children[i].m_gameObject);
                if (parents && go.m_transform.m_parent != null)
                    stack.Push(go.m_transform.m_parent.m_gameObject);
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            EngineLoop.SendMessage(new[] { this }, methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var list = new List<GameObject>();
            for (Transform t = m_transform; t != null; t = t.m_parent)
                list.Add(t.m_gameObject);
            EngineLoop.SendMessage(list, methodName, value, options);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.transform; } }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        internal override string GetObjectName() { return m_gameObject != null ? m_gameObject.name : base.GetObjectName(); }

        internal override void SetObjectName(string value)
        {
            if (m_gameObject != null)
                m_gameObject.name = value;
            else
                base.SetObjectName(value);
        }

        public bool CompareTag(string tag) { return m_gameObject.tag == tag; }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(false); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessageUpwards(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                if (this is MonoBehaviour mb && m_gameObject != null && m_gameObject.activeInHierarchy)
                {
                    if (value)
                        EngineLoop.Enable(mb);
                    else
                        EngineLoop.Disable(mb);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
    }
}
