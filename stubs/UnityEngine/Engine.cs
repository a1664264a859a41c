// Stand-in for the Unity engine's player loop. Not a Unity API: the host (example/, tests) uses it
// to load a scene, step frames and reset the engine between runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// One player loop, frame by frame, with a fixed step of 1 / Application.targetFrameRate
    /// (1/60 when unset): input, Start and Update, coroutines, UniTask, DOTween, LateUpdate,
    /// before-render, physics triggers, then end-of-frame destruction.
    /// </summary>
    public static class Engine
    {
        /// <summary>Step 1: device input for this frame is delivered.</summary>
        public static event Action InputPhase;

        /// <summary>Step 3, after coroutines: UniTask continuations and delays.</summary>
        public static event Action TaskPhase;

        /// <summary>Step 3, after UniTask: DOTween tweens advance.</summary>
        public static event Action TweenPhase;

        /// <summary>Raised by Reset so stand-ins can drop their static state.</summary>
        public static event Action Resetting;

        /// <summary>True once Application.Quit was called; the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The stand-in network: Application.internetReachability reads it.</summary>
        public static bool InternetReachable { get; set; } = true;

        internal static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static bool Loading;

        /// <summary>
        /// While a scene loads, new components get no Awake/OnEnable; EndSceneLoad sends them to
        /// every active object, in creation order, as Unity does once a scene is deserialised.
        /// </summary>
        public static void BeginSceneLoad()
        {
            Loading = true;
        }

        public static void EndSceneLoad()
        {
            Loading = false;
            foreach (GameObject go in AllObjects.ToArray())
            {
                if (go != null && go.activeInHierarchy)
                {
                    go.WakeComponents();
                }
            }
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.BeginFrame();
            InputPhase?.Invoke();

            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    mb.SendMessageIfExists("Start");
                }
            }

            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    mb.SendMessageIfExists("Update");
                }
            }

            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                mb.ResumeCoroutines();
            }

            TaskPhase?.Invoke();
            TweenPhase?.Invoke();
            AudioSource.TickAll();

            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    mb.SendMessageIfExists("LateUpdate");
                }
            }

            Application.RaiseBeforeRender();
            Physics.Simulate();
            DestroyPending();
            if (QuitRequested)
            {
                foreach (MonoBehaviour mb in LiveBehaviours())
                {
                    mb.SendMessageIfExists("OnApplicationQuit");
                }
            }
        }

        /// <summary>Runs the loop for the given seconds of game time, or until Quit.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (!QuitRequested && Time.time + Time.NextDeltaTime * 0.5f < end)
            {
                Step();
            }
        }

        /// <summary>Destroys every object and clears the engine's static state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in AllObjects.ToArray())
            {
                if (go != null && go.transform.parent == null)
                {
                    Object.Destroy(go);
                }
            }

            DestroyPending();
            AllObjects.Clear();
            Resetting?.Invoke();
            QuitRequested = false;
            InternetReachable = true;
            Loading = false;
            Time.Reset();
            Application.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            RenderSettings.skybox = null;
            Physics.Reset();
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in AllObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }

                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        list.Add(mb);
                    }
                }
            }

            return list;
        }

        internal static void DestroyPending()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    obj.DestroyNow();
                }
            }
        }
    }
}
