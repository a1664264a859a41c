// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: Unity messages are sent by name
// through reflection, and coroutines are resumed by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject != null ? gameObject.name : base.name;
            set
            {
                if (gameObject != null)
                {
                    gameObject.name = value;
                }
            }
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return gameObject.GetComponentInParent<T>(includeInactive);
        }

        internal virtual void Wake()
        {
        }

        internal virtual void SendDisable()
        {
        }

        internal virtual void SendDestroy()
        {
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            if (gameObject.activeInHierarchy)
            {
                SendDisable();
            }

            SendDestroy();
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }

                enabledFlag = value;
                if (destroyed || gameObject == null || !gameObject.activeInHierarchy || Engine.Loading)
                {
                    return;
                }

                if (value)
                {
                    Wake();
                }
                else
                {
                    SendDisable();
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> MessageCache =
            new Dictionary<(Type, string), MethodInfo>();

        internal bool awoken;
        internal bool enableSent;
        internal bool started;
        private readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal override void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                SendMessageIfExists("Awake");
                if (destroyed || !gameObject.activeInHierarchy)
                {
                    return;
                }
            }

            if (enabledFlag && !enableSent)
            {
                enableSent = true;
                SendMessageIfExists("OnEnable");
            }
        }

        /// <summary>
        /// Coroutines are not stopped here. A deactivated object's coroutines only pause, because
        /// LiveBehaviours skips inactive objects, and they go on once it is active again; Unity
        /// stops them for good when the GameObject is deactivated. Disabling only the component
        /// leaves them running in both.
        /// </summary>
        internal override void SendDisable()
        {
            if (enableSent)
            {
                enableSent = false;
                SendMessageIfExists("OnDisable");
            }
        }

        internal override void SendDestroy()
        {
            StopAllCoroutines();
            if (awoken)
            {
                SendMessageIfExists("OnDestroy");
            }
        }

        /// <summary>
        /// Calls the Unity message of that name if the script declares it (any access level), and
        /// logs an exception thrown inside it instead of stopping the loop.
        /// </summary>
        internal bool SendMessageIfExists(string message, object argument = null)
        {
            MethodInfo method = FindMessage(GetType(), message);
            if (method == null)
            {
                return false;
            }

            try
            {
                method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }

            return true;
        }

        internal static MethodInfo FindMessage(Type type, string message)
        {
            lock (MessageCache)
            {
                if (MessageCache.TryGetValue((type, message), out MethodInfo cached))
                {
                    return cached;
                }

                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public |
                                                          BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == message && m.GetParameters().Length <= 1 && !m.IsAbstract)
                        {
                            found = m;
                            break;
                        }
                    }

                    if (found != null)
                    {
                        break;
                    }
                }

                MessageCache[(type, message)] = found;
                return found;
            }
        }

        /// <summary>
        /// Starts even when the GameObject is inactive, whereas Unity refuses to start a coroutine
        /// then and logs an error instead.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }

            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            if (coroutine.done)
            {
                coroutines.Remove(coroutine);
            }

            return coroutine;
        }

        /// <summary>
        /// Only a Coroutine handle is accepted here; Unity also stops a routine given as an
        /// IEnumerator or by method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null)
            {
                return;
            }

            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines)
            {
                c.done = true;
            }

            coroutines.Clear();
        }

        internal void ResumeCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.Ready())
                {
                    c.Advance();
                }

                if (c.done)
                {
                    coroutines.Remove(c);
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private float resumeAt;
        private int yieldedFrame;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
        }

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeAt;
                case Coroutine other:
                    return other.done;
                default:
                    return Time.frameCount > yieldedFrame;
            }
        }

        /// <summary>Runs the routine to its next yield; nested enumerators run in place.</summary>
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }

                if (done)
                {
                    return;
                }

                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        return;
                    }

                    continue;
                }

                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }

                waitingOn = current;
                yieldedFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    resumeAt = Time.time + wait.seconds;
                }

                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }
}
