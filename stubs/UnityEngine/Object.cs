// Stand-in for UnityEngine.Object: names, instance ids, destruction at the end of the frame, the
// "destroyed object equals null" comparison, lookups and Instantiate (a clone of the serialised state).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return $"{name} ({GetType().FullName})";
        }

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }

            return other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }

            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || Engine.PendingDestroy.Contains(obj))
            {
                return;
            }

            Engine.PendingDestroy.Add(obj);
        }

        /// <summary>There is one scene and it never unloads, so nothing else is needed.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in Engine.AllObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }

                if (go is T asT)
                {
                    result.Add(asT);
                }

                foreach (Component c in go.components)
                {
                    if (c is T t)
                    {
                        result.Add(t);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Copies a GameObject (or a component's GameObject) with its children, the way Unity copies
        /// serialised state: public and [SerializeField] fields are copied, references into the copied
        /// hierarchy point at the copies, and runtime-only state starts fresh.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopySerializedFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }

            GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasLoading = Engine.Loading;
            Engine.Loading = true;
            GameObject clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                // Only public and [SerializeField] fields are copied, and these built-in
                // components keep their settings in properties or private fields. So a clone here
                // gets defaults for things like a BoxCollider's size and center, a collider's
                // isTrigger and enabled state, or a Rigidbody's mass, whereas Unity copies them.
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopySerializedFields(from, pair.Value, map);
                }
            }

            clone.transform.SetParent(parent, false);
            Engine.Loading = wasLoading;
            if (!wasLoading && clone.activeInHierarchy)
            {
                clone.WakeHierarchy();
            }

            return (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = source.transform is RectTransform
                ? new GameObject(source.name, typeof(RectTransform))
                : new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfFlag = source.activeSelf;
            map[source] = copy;
            Transform st = source.transform;
            Transform ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            if (st is RectTransform srt && ct is RectTransform crt)
            {
                crt.sizeDelta = srt.sizeDelta;
                crt.pivot = srt.pivot;
                crt.anchoredPosition = srt.anchoredPosition;
            }

            map[st] = ct;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }

                Component cc = copy.AddComponent(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)cc).enabledFlag = b.enabledFlag;
                }

                map[c] = cc;
            }

            foreach (Transform child in st.children.ToArray())
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(ct, false);
            }

            return copy;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)))
            {
                return false;
            }

            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate _:
                    return null;
                // A UnityEvent comes back as a fresh, empty event here, whereas Unity's clone
                // keeps the persistent listeners assigned in the Inspector.
                case Events.UnityEventBase _:
                    return Activator.CreateInstance(value.GetType());
            }

            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && !type.IsDefined(typeof(SerializableAttribute))))
            {
                return value;
            }

            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }

                return copy;
            }

            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }

                return copy;
            }

            if (type.IsDefined(typeof(SerializableAttribute)) && !(type.Namespace ?? "").StartsWith("System"))
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                CopySerializedFields(value, copy, map);
                return copy;
            }

            // Values of any other type, a Dictionary for one, end up shared by reference between
            // original and clone here; Unity does not serialise such types and so never shares
            // them.
            return value;
        }
    }
}
