// Stand-in for the Input System's PlayerInput (UnityEngine.InputSystem): "Send Messages" of host-queued input.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.InputSystem
{
    /// <summary>The value of one action, as sent with an On&lt;Action&gt; message.</summary>
    public class InputValue
    {
        private readonly object value;

        internal InputValue(object value)
        {
            this.value = value;
        }

        /// <summary>True for a button press; a Vector2 counts as pressed from length 0.5 up.</summary>
        public bool isPressed => value is float f ? f >= 0.5f : value is Vector2 v && v.sqrMagnitude >= 0.25f;

        public TValue Get<TValue>() where TValue : struct
        {
            if (value is TValue typed)
            {
                return typed;
            }

            throw new InvalidOperationException(
                $"Cannot read a {typeof(TValue).Name} from an action whose value is a {value.GetType().Name}.");
        }
    }

    /// <summary>
    /// At each Engine.InputPhase, a PlayerInput that has queued input sends one message per action:
    /// On&lt;Action&gt;(InputValue) on every MonoBehaviour of its GameObject that declares it (any access
    /// level). Input queued while the PlayerInput is disabled or inactive is dropped as its frame passes.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        private static readonly List<PlayerInput> WithInput = new List<PlayerInput>();
        private static readonly Dictionary<(Type, string), MethodInfo> Handlers =
            new Dictionary<(Type, string), MethodInfo>();

        private readonly List<string> actionOrder = new List<string>();
        private readonly Dictionary<string, List<object>> queued = new Dictionary<string, List<object>>();

        static PlayerInput()
        {
            Engine.InputPhase += DeliverAll;
            Engine.Resetting += () => WithInput.Clear();
        }

        /// <summary>The stand-in's only device pair is keyboard and mouse.</summary>
        public string currentControlScheme => "KeyboardMouse";

        /// <summary>
        /// Host: the press (isPressed true) is sent in the next frame and its release in the frame
        /// after. A second press of the same action waits for the frame after that release.
        /// </summary>
        public void QueueButton(string action)
        {
            SetButton(action, true);
            SetButton(action, false);
        }

        /// <summary>
        /// Host: only the press (down) or only the release (up) is sent, in the next free frame of
        /// that action, so a button can be held across frames.
        /// </summary>
        public void SetButton(string action, bool down)
        {
            Queue(action).Add(down ? 1f : 0f);
        }

        /// <summary>
        /// Host: the value is sent once, in the next frame; a value set again before it is sent
        /// replaces it.
        /// </summary>
        public void SetValue(string action, Vector2 value)
        {
            List<object> values = Queue(action);
            if (values.Count > 0 && values[values.Count - 1] is Vector2)
            {
                values[values.Count - 1] = value;
            }
            else
            {
                values.Add(value);
            }
        }

        private List<object> Queue(string action)
        {
            if (!queued.TryGetValue(action, out List<object> values))
            {
                values = new List<object>();
                queued[action] = values;
                actionOrder.Add(action);
            }

            if (!WithInput.Exists(p => ReferenceEquals(p, this)))
            {
                WithInput.Add(this);
            }

            return values;
        }

        private static void DeliverAll()
        {
            foreach (PlayerInput input in WithInput.ToArray())
            {
                if (input != null)
                {
                    input.DeliverFrame();
                }

                if (input == null || input.actionOrder.Count == 0)
                {
                    WithInput.RemoveAll(p => ReferenceEquals(p, input));
                }
            }
        }

        private void DeliverFrame()
        {
            foreach (string action in actionOrder.ToArray())
            {
                List<object> values = queued[action];
                object value = values[0];
                values.RemoveAt(0);
                if (values.Count == 0)
                {
                    queued.Remove(action);
                    actionOrder.Remove(action);
                }

                if (isActiveAndEnabled)
                {
                    Send("On" + action, new InputValue(value));
                }
            }
        }

        private void Send(string message, InputValue value)
        {
            foreach (MonoBehaviour target in GetComponents<MonoBehaviour>())
            {
                if (target == null)
                {
                    continue;
                }

                MethodInfo method = FindHandler(target.GetType(), message);
                if (method == null)
                {
                    continue;
                }

                try
                {
                    method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { value });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static MethodInfo FindHandler(Type type, string message)
        {
            if (Handlers.TryGetValue((type, message), out MethodInfo cached))
            {
                return cached;
            }

            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public |
                                                      BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] parameters = m.GetParameters();
                    if (m.Name == message && !m.IsAbstract &&
                        (parameters.Length == 0 ||
                         (parameters.Length == 1 && parameters[0].ParameterType == typeof(InputValue))))
                    {
                        found = m;
                        break;
                    }
                }
            }

            Handlers[(type, message)] = found;
            return found;
        }
    }

    public sealed class InputActionMap
    {
        public InputActionMap(string name = null)
        {
        }

        public bool enabled { get; private set; }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }
    }
}
