using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ELSALIA.Platform
{
    /// <summary>
    /// Windows Input Provider using Unity's new Input System
    /// Handles mouse and keyboard input for first-person controls.
    ///
    /// Uses PlayerInput Component with Send Messages behavior.
    /// </summary>
    [RequireComponent(typeof(PlayerInput))]
    public class WindowsInputProvider : MonoBehaviour, IInputProvider
    {
        /// <summary>
        /// If left empty, Start fills it from PlatformManager's active camera.
        /// </summary>
        [Header("References")] [SerializeField]
        private Camera mainCamera;

        // Input State (cached for IInputProvider interface)
        private bool interactPressed;

        private bool quitPressed;
        private bool menuPressed;

        // Events for external systems
        public event Action OnInteractPressed;
        public event Action OnCursorFreeTogglePressed;
        public event Action OnFPSTogglePressed;

        private PlayerInput playerInput;

        private void Start()
        {
            if (mainCamera == null)
            {
                // Needs a PlatformManager instance whose Awake has already set ActiveCamera; if
                // not, the camera stays null.
                mainCamera = PlatformManager.Instance.ActiveCamera;
            }

            playerInput = GetComponent<PlayerInput>();
            if (playerInput == null)
            {
                Debug.LogError(
                    "[WindowsInputProvider] PlayerInput component not found! Make sure Input System is installed.");
            }
        }

        /// <summary>
        /// Flags set by PlayerInput messages stay true only until the end of the frame, so each
        /// press is seen in one frame only.
        /// </summary>
        private void LateUpdate()
        {
            // Reset frame-specific states
            interactPressed = false;
            quitPressed = false;
            menuPressed = false;
        }

        // ========== Input System Callback Methods ==========
        // These methods are called by PlayerInput component via Send Messages

        /// <summary>
        /// Called when Interact action is triggered
        /// </summary>
        public void OnInteract(InputValue value)
        {
            // Releases arrive as calls too; isPressed filters them so only presses count.
            if (value.isPressed)
            {
                interactPressed = true;
                OnInteractPressed?.Invoke();
            }
        }

        /// <summary>
        /// Called when Cursor Free Toggle action is triggered
        /// </summary>
        public void OnCursorFreeToggle(InputValue value)
        {
            if (value.isPressed)
            {
                OnCursorFreeTogglePressed?.Invoke();
            }
        }

        /// <summary>
        /// Forwards a message for an action named "OnCursorFreeToggle", since Send Messages adds
        /// "On" to the action name.
        /// </summary>
        public void OnOnCursorFreeToggle(InputValue value)
        {
            OnCursorFreeToggle(value);
        }

        /// <summary>
        /// Called when HUD FPS toggle action is triggered.
        /// </summary>
        public void OnFPSToggle(InputValue value)
        {
            if (!value.isPressed)
            {
                return;
            }

            OnFPSTogglePressed?.Invoke();
            // Also raises the global frame-rate toggle event, whether or not anyone subscribes to
            // OnFPSTogglePressed.
            GameEventManager.Invoke(GameEvent.DebugTargetFrameRateToggleRequested);
        }

        public void OnEsc(InputValue value)
        {
            if (value.isPressed)
            {
                // Set only here; the quit itself is up to whoever calls IsQuitRequested.
                quitPressed = true;
            }
        }

        /// <summary>
        /// Called when Menu action is triggered
        /// </summary>
        public void OnMenu(InputValue value)
        {
            if (value.isPressed)
            {
                menuPressed = true;
            }
        }

        // ========== IInputProvider Implementation ==========

        /// <summary>
        /// Returns true only on the first frame when Interact button is pressed
        /// </summary>
        public bool IsButtonPressed()
        {
            return interactPressed;
        }

        /// <summary>
        /// Get mouse position for UI interaction
        /// </summary>
        public Vector2 GetUIPointerPosition()
        {
            // With no mouse connected, the pointer reads as the screen origin.
            return Mouse.current != null ? Mouse.current.position.ReadValue() : Vector2.zero;
        }

        public bool IsUIClicked()
        {
            // Reads the mouse directly, not through PlayerInput actions, so rebinding Interact
            // does not change it.
            return Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
        }

        /// <summary>
        /// Returns ray from camera through the centre of the screen
        /// </summary>
        public Ray GetInteractionRay()
        {
            if (mainCamera != null)
            {
                // Raycast from centre of screen
                return mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            }

            return new Ray(Vector3.zero, Vector3.forward);
        }

        /// <summary>
        /// Returns true when Esc key is pressed
        /// </summary>
        public bool IsQuitRequested()
        {
            return quitPressed;
        }

        /// <summary>
        /// Returns true when Menu key is pressed
        /// </summary>
        public bool IsMenuRequested()
        {
            return menuPressed;
        }

        /// <summary>
        /// Reset position and reload scene have no desktop binding and always report false.
        /// </summary>
        public bool IsResetPositionHeld()
        {
            return false;
        }

        public bool IsResetPositionReleased()
        {
            return false;
        }

        public bool IsReloadSceneHeld()
        {
            return false;
        }

        public bool IsReloadSceneReleased()
        {
            return false;
        }

        public PlatformType GetPlatformType()
        {
            return PlatformType.Windows;
        }
    }
}
