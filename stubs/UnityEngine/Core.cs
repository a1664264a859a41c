// Stand-in for UnityEngine's static services: Time, Application, Cursor, Screen, Debug, Random,
// RenderSettings, ScriptableObject, TextAsset and the script attributes.
using System;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; } = 1f / 60f;

        public static float time { get; private set; }

        public static int frameCount { get; private set; }

        /// <summary>
        /// timeScale is only stored here: deltaTime and time advance by the full step whatever it
        /// holds, and the unscaled values equal them. Unity scales deltaTime and time by timeScale
        /// and measures real time for the unscaled ones.
        /// </summary>
        public static float timeScale { get; set; } = 1f;

        public static float unscaledDeltaTime => deltaTime;

        public static float unscaledTime => time;

        /// <summary>The step the next frame will take: 1 / Application.targetFrameRate, or 1/60.</summary>
        internal static float NextDeltaTime =>
            Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 60f;

        internal static void BeginFrame()
        {
            deltaTime = NextDeltaTime;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 1f / 60f;
            time = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event UnityAction onBeforeRender;

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;

        public static bool isPlaying => true;

        /// <summary>
        /// The stand-in network: reachable until the host says otherwise through
        /// <see cref="Engine.InternetReachable"/>.
        /// </summary>
        public static NetworkReachability internetReachability =>
            Engine.InternetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        internal static void RaiseBeforeRender()
        {
            onBeforeRender?.Invoke();
        }

        internal static void RaiseLog(string message, LogType type)
        {
            // Handlers always get an empty stack trace here; Unity passes the trace of the log
            // call.
            logMessageReceived?.Invoke(message, "", type);
        }

        internal static void Reset()
        {
            targetFrameRate = -1;
            onBeforeRender = null;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here; Unity reports the size of the actual window or display.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }

    /// <summary>Prints one line per message to the console.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void Log(object message, Object context)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogError(object message, Object context)
        {
            Write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write(exception, LogType.Exception);
        }

        /// <summary>
        /// Draws nothing here; Unity draws the ray in the Scene view, in the editor only.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            string prefix = type switch
            {
                LogType.Warning => "Warning: ",
                LogType.Error => "Error: ",
                LogType.Exception => "Exception: ",
                _ => ""
            };
            Console.WriteLine(prefix + text);
            Application.RaiseLog(text, type);
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>
        /// NextDouble never returns 1, so value and the float Range never reach their upper end
        /// here, whereas Unity's Random.value can return 1.
        /// </summary>
        public static float value => (float)generator.NextDouble();

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }
    }

    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>A new instance, woken as the engine wakes one (Awake, then OnEnable).</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Send(so, "Awake");
            Send(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (!destroyed)
            {
                Send(this, "OnDisable");
                Send(this, "OnDestroy");
            }

            base.DestroyNow();
        }

        private static void Send(ScriptableObject so, string message)
        {
            for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try
                    {
                        m.Invoke(so, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }

                    return;
                }
            }
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The item name is dropped here; Unity keeps it in the attribute's menuItem field for the
        /// Inspector's context menu.
        /// </summary>
        public ContextMenu(string itemName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SelectionBaseAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class BeforeRenderOrderAttribute : Attribute
    {
        public BeforeRenderOrderAttribute(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }

        public string menuName { get; set; }

        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float min;

        public MinAttribute(float min)
        {
            this.min = min;
        }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}
