/*
 * Chooses between a VR rig and a Windows rig at startup, then sets up the matching input provider
 * and camera for other code to read. Awake sets a 45 fps target and may overwrite the serialized
 * platform with DetectPlatform's result. It then runs InitializePlatform, which toggles the
 * per-platform object lists and calls the VR or Windows initializer. Each initializer activates
 * one rig, deactivates the other, and sets InputProvider and ActiveCamera. If no camera is
 * assigned, it uses one found under the rig. SetPlatformType reruns the same initialization at any
 * time.
 */
using System.Collections.Generic;
using HurricaneVR.Framework.Core.Player;
using UnityEngine;

namespace ELSALIA.Platform
{
    /// <summary>
    /// Platform Manager - Main orchestrator for cross-platform support
    /// Manages platform detection, input providers, and rig switching
    /// </summary>
    public class PlatformManager : PersistentSingleton<PlatformManager>
    {
        [SerializeField]
        [Header("Platform Detection")]
        private PlatformType platformType;

        /// <summary>
        /// When true, Awake discards the platform picked in the Inspector and uses whatever
        /// DetectPlatform sets.
        /// </summary>
        [SerializeField] private bool autoDetect = true;

        [SerializeField]
        [Header("Input Providers")]
        private GameObject vrInputProvider;

        [SerializeField] private GameObject windowsInputProvider;

        [Header("Platform Specific GameObjects")]
        [SerializeField] private GameObject vrRig;
        [SerializeField] private GameObject windowsRig;

        [Header("Platform Other GameObjects")]
        [SerializeField] private List<GameObject> vrOtherGameObjects;
        [SerializeField] private List<GameObject> windowsOtherGameObjects;

        [SerializeField]
        [Header("Cameras")]
        private Camera vrCamera;

        [SerializeField] private Camera windowsCamera;

        [SerializeField]
        [Tooltip("VR 玩家控制器（可用 Button 自動尋找，或手動指定）")]
        private HVRPlayerController vrPlayerController;

        [Header("Debug")]
        [SerializeField] private bool debugMode;

        // Current active input provider
        public IInputProvider InputProvider { get; private set; }

        // Current active camera
        public Camera ActiveCamera { get; private set; }

        // Platform type (public access)
        public PlatformType CurrentPlatform => platformType;

        public HVRPlayerController VRPlayerController => vrPlayerController;

        /// <summary>
        /// Both hand accessors return null until a player controller is assigned or found by
        /// InitializeVR.
        /// </summary>
        public HurricaneVR.Framework.Core.Grabbers.HVRHandGrabber LeftHand =>
            vrPlayerController != null ? vrPlayerController.LeftHand : null;

        public HurricaneVR.Framework.Core.Grabbers.HVRHandGrabber RightHand =>
            vrPlayerController != null ? vrPlayerController.RightHand : null;

        /// <summary>
        /// 尋找 VR 玩家控制器
        /// </summary>
        private void FindVRPlayerController()
        {
            // Searching under the rig with includeInactive finds a controller even while the rig
            // or its children are disabled. Without a rig, the scene-wide search only sees active
            // objects.
            if (vrRig != null)
            {
                vrPlayerController = vrRig.GetComponentInChildren<HVRPlayerController>(true);
            }
            else
            {
                vrPlayerController = FindObjectOfType<HVRPlayerController>();
            }
        }

        public Transform GetCurrentRig()
        {
            // Each platform returns its own rig, and a missing rig throws rather than returning null.
            switch (platformType)
            {
                case PlatformType.Windows:
                    return windowsRig.transform;
                default:
                    return vrRig.transform;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Application.targetFrameRate = 45;
            // Detection runs before initialization so the initializers see the final platform.
            // With autoDetect off, the serialized value is used as is.
            if (autoDetect) DetectPlatform();
            InitializePlatform();
        }

        private void DetectPlatform()
        {
            // The result is always Windows, since no runtime check is made. Within this class, VR
            // is reached only through the Inspector with autoDetect off, or through
            // SetPlatformType.
            platformType = PlatformType.Windows;

            if (debugMode)
            {
                Debug.Log($"[PlatformManager] Detected Platform: {platformType}");
            }
        }


        private void InitializePlatform()
        {
            // The shared object lists follow the platform: its own objects on, the other's off.
            EnablePlatformOtherGameObjects();
            // Any value other than VR and Windows leaves the rigs, camera and input provider
            // untouched, while both object lists end up deactivated.
            switch (platformType)
            {
                case PlatformType.VR:
                    InitializeVR();
                    break;
                case PlatformType.Windows:
                    InitializeWindows();
                    break;
                default:
                    break;
            }
        }

        private void EnablePlatformOtherGameObjects()
        {
            foreach (var windowsOtherGameObject in windowsOtherGameObjects)
            {
                windowsOtherGameObject.SetActive(platformType == PlatformType.Windows);
            }
            foreach (var vrOtherGameObject in vrOtherGameObjects)
            {
                vrOtherGameObject.SetActive(platformType == PlatformType.VR);
            }
        }

        private void InitializeVR()
        {
            // Enable VR Rig
            if (vrRig != null)
            {
                vrRig.SetActive(true);
            }

            // Disable Windows Rig
            if (windowsRig != null)
            {
                windowsRig.SetActive(false);
            }

            // Setup VR Input Provider
            if (vrInputProvider != null)
            {
                // If the assigned object has no IInputProvider component, InputProvider becomes
                // null. If no object is assigned, the previous provider stays, which matters after
                // a switch through SetPlatformType.
                InputProvider = vrInputProvider.GetComponent<IInputProvider>();
            }

            // Setup VR Camera
            if (vrRig != null && vrCamera == null)
            {
                // The lookup runs only when no camera was assigned, and the result is kept in the
                // field, so later switches reuse it. ActiveCamera can still end up null.
                vrCamera = vrRig.GetComponentInChildren<Camera>(true);
            }
            ActiveCamera = vrCamera;

            // Find VR Player Controller
            if (vrPlayerController == null && vrRig != null)
            {
                // This is only filled when nothing was assigned in the Inspector. The rig was
                // activated above, but includeInactive also covers disabled child objects.
                vrPlayerController = vrRig.GetComponentInChildren<HVRPlayerController>(true);
            }

            if (debugMode)
            {
                Debug.Log("[PlatformManager] VR Platform Initialized");
            }
        }

        private void InitializeWindows()
        {
            // Enable Windows Rig
            if (windowsRig != null)
            {
                windowsRig.SetActive(true);
            }

            // Disable VR Rig
            if (vrRig != null)
            {
                vrRig.SetActive(false);
            }

            // Setup Windows Input Provider
            if (windowsInputProvider != null)
            {
                InputProvider = windowsInputProvider.GetComponent<IInputProvider>();
            }

            // Setup Windows Camera
            if (windowsRig != null && windowsCamera == null)
            {
                windowsCamera = windowsRig.GetComponentInChildren<Camera>(true);
            }
            ActiveCamera = windowsCamera;

            // Lock cursor for FPS gameplay
            Cursor.lockState = CursorLockMode.Locked;
            // The lock and hidden cursor stay in effect if SetPlatformType later switches to VR,
            // because InitializeVR does not change cursor state.
            Cursor.visible = false;

            if (debugMode)
            {
                Debug.Log("[PlatformManager] Windows Platform Initialized");
            }
        }

        /// <summary>
        /// Manually switch platform (for testing)
        /// </summary>
        public void SetPlatformType(PlatformType type)
        {
            // Calling with the current type still reruns the whole initialization, reactivating
            // rigs and re-querying components.
            platformType = type;
            InitializePlatform();
        }
    }
}
