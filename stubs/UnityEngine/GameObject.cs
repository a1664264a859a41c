// Stand-in for UnityEngine.GameObject: components, tags, layers and activation through the hierarchy,
// which sends Awake/OnEnable/OnDisable as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        private string tagName = "Untagged";

        /// <summary>
        /// Any int is stored here, while Unity only accepts layers from 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        /// <summary>Passing typeof(RectTransform) makes the object a UI object, as in Unity.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Transform t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            Engine.AllObjects.Add(this);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => (Transform)components[0];

        public string tag
        {
            get => tagName;
            // Any string is accepted here, unlike Unity, which throws when the tag is not defined
            // in its tag list.
            set => tagName = value;
        }

        public bool CompareTag(string tag)
        {
            return tagName == tag;
        }

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelfFlag)
                    {
                        return false;
                    }
                }

                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            // Calling this on a destroyed object returns quietly in this stub, where Unity throws
            // a MissingReferenceException.
            if (activeSelfFlag == value || destroyed)
            {
                return;
            }

            bool before = activeInHierarchy;
            if (!value && before)
            {
                // Components are disabled while the hierarchy still reads as active.
                SendDisableHierarchy();
            }

            activeSelfFlag = value;
            if (value && activeInHierarchy && !Engine.Loading)
            {
                WakeHierarchy();
            }
        }

        internal void WakeHierarchy()
        {
            if (!activeInHierarchy)
            {
                return;
            }

            WakeComponents();
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.WakeHierarchy();
            }
        }

        /// <summary>Sends Awake (once) and OnEnable to the components of this active object.</summary>
        internal void WakeComponents()
        {
            foreach (Component c in components.ToArray())
            {
                c.Wake();
            }
        }

        internal void SendDisableHierarchy()
        {
            if (!activeInHierarchy)
            {
                return;
            }

            foreach (Component c in components.ToArray())
            {
                c.SendDisable();
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
            }

            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.SendDisableHierarchy();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null && !needed.IsAbstract)
                    {
                        AddComponent(needed);
                    }
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (!Engine.Loading && activeInHierarchy)
            {
                component.Wake();
            }

            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }

            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }

            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }

            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }

            foreach (Component c in go.components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }

            foreach (Transform child in go.transform.children)
            {
                CollectInChildren(child.gameObject, includeInactive, list);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }

                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        /// <summary>Finds an active object by name (or a path of names separated by '/').</summary>
        public static GameObject Find(string name)
        {
            // The whole argument is compared against each name, so a path with '/' matches only an
            // object named with that exact text; Unity's Find follows such a path down the
            // hierarchy.
            foreach (GameObject go in Engine.AllObjects)
            {
                if (!go.destroyed && go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }

            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined just gives null in this stub, unlike Unity, which throws.
            foreach (GameObject go in Engine.AllObjects)
            {
                if (!go.destroyed && go.activeInHierarchy && go.tagName == tag)
                {
                    return go;
                }
            }

            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            SendDisableHierarchy();
            DestroyTree();
            transform.SetParent(null, true);
        }

        private void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }

            foreach (Component c in components.ToArray())
            {
                c.SendDestroy();
                c.destroyed = true;
            }

            destroyed = true;
            Engine.AllObjects.Remove(this);
        }
    }
}
