// Stand-in for the Unity engine (not rebuilt here): GameObject, its components and active flags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal bool isPrefab;
        internal bool m_Active = true;

        /// <summary>
        /// Any int is stored here with no check, whereas Unity accepts only layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Transform t = rect ? new RectTransform() : new Transform();
            m_Transform = t;
            Attach(t);
            EngineHost.Register(this);
        }

        public Transform transform { get { return m_Transform; } }

        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }
        internal bool inScene { get { return !destroyed && !m_Transform.root.gameObject.isPrefab; } }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            // Deactivating only clears the flag here and calls nothing on the components, while
            // Unity sends OnDisable to the enabled behaviours on the object and its children.
            if (value && activeInHierarchy && inScene) EngineHost.AwakeHierarchy(this);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            c.joinFrame = Time.frameCount + 1;
            components.Add(c);
            EngineHost.Track(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy && inScene) EngineHost.RunAwake(c);
            return c;
        }

        void ReplaceTransform(Transform t)
        {
            Transform old = m_Transform;
            t.CopyFrom(old);
            components[components.IndexOf(old)] = t;
            t.m_GameObject = this;
            m_Transform = t;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }


        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        internal void Collect<T>(List<T> list, bool includeInactive, bool children, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t) { list.Add(t); if (firstOnly) return; }
            if (children)
                foreach (Transform ch in m_Transform.children.ToArray())
                {
                    ch.gameObject.Collect(list, includeInactive, true, firstOnly);
                    if (firstOnly && list.Count > 0) return;
                }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive, true, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive, true, false);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            Collect(list, includeInactive, true, false);
            return list.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }
    }
}
