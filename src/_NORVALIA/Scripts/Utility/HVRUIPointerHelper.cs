using UnityEngine;
using UnityEngine.EventSystems;

using HurricaneVR.Framework.Core.UI;
using HurricaneVR.Framework.Shared;

namespace _NORVALIA.Scripts.Utility
{
    /// <summary>
    /// HVR UI Pointer Helper - Externalizes the logic for controlling HVR UI pointers.
    /// Provides easy manual control over UI element selection without modifying HVR core code.
    /// 
    /// Usage:
    /// 1. Manual Control: Call EnableManualControl() to disable auto-processing
    /// 2. Set UI Element: Call SetUIElement(HVRHandSide, GameObject) to manually set a UI element
    /// 3. Raycast: Call TrySetUIElementFromRaycast() to automatically find and set UI element via raycast
    /// 4. Disable Manual: Call DisableManualControl() to restore normal HVR behavior
    /// </summary>
    public class HVRUIPointerHelper : MonoBehaviour
    {
        /// <summary>
        /// A lazy singleton. On the first access it searches the scene, and it creates a persistent
        /// GameObject only when no helper exists.
        /// </summary>
        private static HVRUIPointerHelper _instance;
        public static HVRUIPointerHelper Instance
        {
            get
            {
                // If instance is null, try to find in scene
                if (_instance == null)
                {
                    _instance = FindObjectOfType<HVRUIPointerHelper>();
                    
                    if (_instance == null)
                    {
                        GameObject go = new GameObject("HVRUIPointerHelper");
                        _instance = go.AddComponent<HVRUIPointerHelper>();
                        DontDestroyOnLoad(go);
                    }
                }
                
                return _instance;
            }
        }
        
        void Awake()
        {
            // The first instance survives scene loads. Any later duplicate destroys its whole
            // GameObject, not just this component.
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        [Header("References")]
        [Tooltip("HVRInputModule instance (will auto-find if not set)")]
        [SerializeField] private HVRInputModule inputModule;
        
        [Tooltip("Left hand UI Pointer (will auto-find if not set)")]
        [SerializeField] private HVRUIPointer leftPointer;
        
        [Tooltip("Right hand UI Pointer (will auto-find if not set)")]
        [SerializeField] private HVRUIPointer rightPointer;

        [Header("Settings")]
        [Tooltip("Disable HVRInputModule auto-processing when manual control is active")]
        [SerializeField] private bool disableAutoProcessing = true;

        [Header("Debug")]
        [Tooltip("Enable debug logging")]
        [SerializeField] private bool debugMode = false;

        private bool wasInputModuleEnabled;
        private int manualControlRefCount = 0;

        void Start()
        {
            InitializeReferences();
        }

        /// <summary>
        /// Initialize references to HVRInputModule and UI Pointers
        /// </summary>
        private void InitializeReferences()
        {
            // Find HVRInputModule
            if (inputModule == null)
            {
                inputModule = HVRInputModule.Instance;
                if (inputModule == null && debugMode)
                {
                    Debug.LogWarning("[HVRUIPointerHelper] HVRInputModule not found!");
                }
            }

            // Find UI Pointers
            if (leftPointer == null || rightPointer == null)
            {
                // The first pointer found for each hand side is kept. Extra pointers on the same
                // side are ignored, and references set in the inspector are never overwritten.
                var allPointers = FindObjectsOfType<HVRUIPointer>();
                foreach (var pointer in allPointers)
                {
                    if (pointer.HandSide == HVRHandSide.Left && leftPointer == null)
                    {
                        leftPointer = pointer;
                        if (debugMode) Debug.Log($"[HVRUIPointerHelper] Found left pointer: {pointer.name}");
                    }
                    else if (pointer.HandSide == HVRHandSide.Right && rightPointer == null)
                    {
                        rightPointer = pointer;
                        if (debugMode) Debug.Log($"[HVRUIPointerHelper] Found right pointer: {pointer.name}");
                    }
                }
            }

            if (debugMode)
            {
                Debug.Log($"[HVRUIPointerHelper] Initialized - Left: {(leftPointer != null ? "Found" : "Missing")}, Right: {(rightPointer != null ? "Found" : "Missing")}");
            }
        }

        /// <summary>
        /// Enable manual control mode - disables HVRInputModule auto-processing
        /// This allows direct control over UI pointer states
        /// </summary>
        public void EnableManualControl()
        {
            // A caller in the helper's first frame comes before Start, so the references are found here.
            if (inputModule == null)
            {
                InitializeReferences();
            }

            // Returns without counting, so a failed enable must not be paired with a
            // DisableManualControl call.
            if (inputModule == null)
            {
                Debug.LogWarning("[HVRUIPointerHelper] Cannot enable manual control: HVRInputModule not found!");
                return;
            }

            // Calls are reference-counted. The input module is disabled on the first enable and
            // restored only when every enable has been matched by a disable.
            manualControlRefCount++;
            if (manualControlRefCount == 1)
            {
                // First time enabling, disable HVRInputModule
                if (disableAutoProcessing)
                {
                    // The prior enabled state is captured so the final disable restores it rather
                    // than forcing the module on.
                    wasInputModuleEnabled = inputModule.enabled;
                    inputModule.enabled = false;
                    if (debugMode) Debug.Log("[HVRUIPointerHelper] Disabled HVRInputModule auto-processing");
                }

                // Clear any existing UI elements
                ClearAllPointers();
            }

            if (debugMode) Debug.Log($"[HVRUIPointerHelper] Manual control enabled (refCount: {manualControlRefCount})");
        }

        /// <summary>
        /// Disable manual control mode - restore HVRInputModule auto-processing
        /// </summary>
        public void DisableManualControl()
        {
            // Extra disables are ignored, and the count is clamped so it never goes negative.
            if (manualControlRefCount <= 0)
            {
                if (debugMode) Debug.Log("[HVRUIPointerHelper] Manual control ref count already 0, ignoring disable");
                manualControlRefCount = 0;
                return;
            }

            manualControlRefCount--;
            if (manualControlRefCount == 0)
            {
                // Last disable, restore HVRInputModule
                if (inputModule != null && disableAutoProcessing)
                {
                    inputModule.enabled = wasInputModuleEnabled;
                    if (debugMode) Debug.Log("[HVRUIPointerHelper] Re-enabled HVRInputModule auto-processing");
                }
                
                // Clear any manually set UI elements
                ClearAllPointers();
            }

            if (debugMode) Debug.Log($"[HVRUIPointerHelper] Manual control disabled (refCount: {manualControlRefCount})");
        }

        /// <summary>
        /// Check if manual control is currently active
        /// </summary>
        public bool IsManualControlActive => manualControlRefCount > 0;

        /// <summary>
        /// Manually set the currently detected UI element for a specific hand
        /// </summary>
        /// <param name="handSide">Which hand to set (Left or Right)</param>
        /// <param name="uiElement">The UI element to set (null to clear)</param>
        public void SetUIElement(HVRHandSide handSide, GameObject uiElement)
        {
            var pointer = GetPointer(handSide);
            if (pointer != null)
            {
                // This writes straight to the pointer. While the input module is still enabled,
                // its own processing may change the value again.
                pointer.CurrentUIElement = uiElement;
                
                if (debugMode)
                {
                    Debug.Log($"[HVRUIPointerHelper] Set UI element for {handSide} hand: {(uiElement != null ? uiElement.name : "null")}");
                }
            }
            else
            {
                if (debugMode) Debug.LogWarning($"[HVRUIPointerHelper] Pointer not found for {handSide} hand");
            }
        }

        /// <summary>
        /// Manually set UI element for both hands
        /// </summary>
        public void SetUIElementForBothHands(GameObject uiElement)
        {
            SetUIElement(HVRHandSide.Left, uiElement);
            SetUIElement(HVRHandSide.Right, uiElement);
        }

        /// <summary>
        /// Clear the UI element for a specific hand
        /// </summary>
        public void ClearUIElement(HVRHandSide handSide)
        {
            SetUIElement(handSide, null);
        }

        /// <summary>
        /// Clear UI elements for all hands
        /// </summary>
        public void ClearAllPointers()
        {
            if (leftPointer != null)
            {
                leftPointer.CurrentUIElement = null;
            }
            if (rightPointer != null)
            {
                rightPointer.CurrentUIElement = null;
            }
            
            if (debugMode) Debug.Log("[HVRUIPointerHelper] Cleared all UI pointers");
        }

        /// <summary>
        /// Get the current UI element for a hand
        /// </summary>
        public GameObject GetCurrentUIElement(HVRHandSide handSide)
        {
            var pointer = GetPointer(handSide);
            return pointer != null ? pointer.CurrentUIElement : null;
        }

        /// <summary>
        /// Perform raycast from UI pointer and automatically set the found UI element
        /// </summary>
        /// <param name="handSide">Which hand to raycast from</param>
        /// <param name="maxDistance">Maximum raycast distance (default: 3m)</param>
        /// <returns>True if a UI element was found, false otherwise</returns>
        public bool TrySetUIElementFromRaycast(HVRHandSide handSide, float maxDistance = 3f)
        {
            var pointer = GetPointer(handSide);
            if (pointer == null || inputModule == null)
            {
                if (debugMode) Debug.LogWarning($"[HVRUIPointerHelper] Cannot perform raycast: pointer or inputModule is null");
                return false;
            }

            // Reset pointer event data
            pointer.PointerEventData.Reset();
            // The raycast uses the centre of the pointer camera's viewport. For example, a
            // 1920x1080 camera gives (960, 540) with integer division.
            pointer.PointerEventData.position = new Vector2(pointer.Camera.pixelWidth / 2, pointer.Camera.pixelHeight / 2);

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                if (debugMode) Debug.LogWarning("[HVRUIPointerHelper] EventSystem not found!");
                return false;
            }

            // Temporarily assign camera to canvases so GraphicRaycaster can work
            // GraphicRaycaster needs a valid canvas.worldCamera to raycast Screen Space Camera canvases
            var previousCameras = new System.Collections.Generic.Dictionary<Canvas, Camera>();
            if (inputModule.UICanvases != null)
            {
                foreach (var canvas in inputModule.UICanvases)
                {
                    if (canvas != null)
                    {
                        previousCameras.TryAdd(canvas, canvas.worldCamera);
                        canvas.worldCamera = pointer.Camera;
                    }
                }
            }

            // Perform raycast
            var raycasts = new System.Collections.Generic.List<RaycastResult>();
            eventSystem.RaycastAll(pointer.PointerEventData, raycasts);
            // This takes the first result with a GameObject. An empty list yields default, whose
            // gameObject is null, so the check below fails.
            var raycast = FindFirstRaycast(raycasts);

            // Restore each canvas's previous camera
            if (inputModule.UICanvases != null)
            {
                foreach (var canvas in inputModule.UICanvases)
                {
                    if (canvas != null)
                    {
                        canvas.worldCamera = previousCameras[canvas];
                    }
                }
            }

            // Check if we found a valid UI element
            if (raycast.distance <= maxDistance && raycast.gameObject != null)
            {
                pointer.CurrentUIElement = raycast.gameObject;
                
                // Store raycast result in pointer event data
                pointer.PointerEventData.pointerCurrentRaycast = raycast;

                // Update pointer event screen position
                pointer.PointerEventData.position = pointer.Camera.WorldToScreenPoint(raycast.worldPosition);

                if (debugMode)
                {
                    Debug.Log($"[HVRUIPointerHelper] Found UI element via raycast: {raycast.gameObject.name} at distance {raycast.distance:F2}");
                }

                return true;
            }
            else
            {
                pointer.CurrentUIElement = null;
                
                if (debugMode)
                {
                    Debug.Log($"[HVRUIPointerHelper] No UI element found within {maxDistance}m");
                }
                
                return false;
            }
        }

        /// <summary>
        /// Perform raycast for both hands and set UI elements
        /// </summary>
        public bool TrySetUIElementFromRaycastForBothHands(float maxDistance = 3f)
        {
            // Both hands are always raycast; the call is not short-circuited, so each pointer's
            // element is set or cleared.
            bool leftFound = TrySetUIElementFromRaycast(HVRHandSide.Left, maxDistance);
            bool rightFound = TrySetUIElementFromRaycast(HVRHandSide.Right, maxDistance);
            return leftFound || rightFound;
        }

        /// <summary>
        /// Get the HVRUIPointer for a specific hand
        /// </summary>
        public HVRUIPointer GetPointer(HVRHandSide handSide)
        {
            // Any value other than Left maps to the right pointer.
            return handSide == HVRHandSide.Left ? leftPointer : rightPointer;
        }

        /// <summary>
        /// Get the HVRInputModule instance
        /// </summary>
        public HVRInputModule GetInputModule()
        {
            return inputModule;
        }

        /// <summary>
        /// Find the first raycast result that hit a GameObject
        /// </summary>
        private RaycastResult FindFirstRaycast(System.Collections.Generic.List<RaycastResult> raycasts)
        {
            foreach (var raycast in raycasts)
            {
                if (raycast.gameObject != null)
                {
                    return raycast;
                }
            }
            return default;
        }

    }
}
