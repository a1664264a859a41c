using System;
using HurricaneVR.Framework.Core.Player;
using HurricaneVR.Framework.ControllerInput;
using HurricaneVR.Framework.Shared;
using UnityEngine;

namespace ELSALIA.Platform
{
    /// <summary>
    /// VR Input Provider
    /// Handles VR controller input (HurricaneVR)
    /// </summary>
    public class VRInputProvider : MonoBehaviour, IInputProvider
    {
        [SerializeField] [Header("References")] private Camera vrCamera;
        [SerializeField] [Header("Settings")] private bool useLeftController;

        /// <summary>
        /// Starts at -1 so the first call in any frame, frame 0 included, takes a snapshot.
        /// </summary>
        private int secondaryButtonSnapshotFrame = -1;

        // Events for external systems
        public event Action OnInteractPressed;

        // Cached controller references for the current frame.
        private HVRController leftController;
        /// <summary>
        /// Either controller stays null until HVRInputManager exists; every reader must handle
        /// null.
        /// </summary>
        private HVRController rightController;
        private bool leftSecondaryActive;
        private bool leftSecondaryJustDeactivated;
        private bool rightSecondaryActive;
        private bool rightSecondaryJustDeactivated;

        private void Start()
        {
            // A forced refresh here still leaves both controllers null if the input manager is not
            // ready yet.
            RefreshControllerReferences(true);

            // Auto-find VR camera if not assigned
            if (vrCamera == null)
            {
                vrCamera = Camera.main;
            }
        }

        private void RefreshControllerReferences(bool force = false)
        {
            HVRInputManager inputManager = HVRInputManager.Instance;
            // Returning early keeps the last cached controllers instead of clearing them.
            if (inputManager == null)
            {
                return;
            }

            // Re-reading whenever the manager's controller changes keeps the cache right if hands
            // are swapped or recreated.
            if (force || leftController == null || leftController != inputManager.LeftController)
            {
                leftController = inputManager.LeftController;
            }

            if (force || rightController == null || rightController != inputManager.RightController)
            {
                rightController = inputManager.RightController;
            }
        }

        // IInputProvider Implementation

        private void RefreshSecondaryButtonSnapshot()
        {
            // Held and released checks share one snapshot per frame, so both report the same state
            // of the button.
            if (secondaryButtonSnapshotFrame == Time.frameCount)
            {
                return;
            }

            secondaryButtonSnapshotFrame = Time.frameCount;
            // Missing controllers read as not pressed instead of throwing.
            RefreshControllerReferences(false);
            leftSecondaryActive = leftController?.SecondaryButtonState.Active ?? false;
            leftSecondaryJustDeactivated = leftController?.SecondaryButtonState.JustDeactivated ?? false;
            rightSecondaryActive = rightController?.SecondaryButtonState.Active ?? false;
            rightSecondaryJustDeactivated = rightController?.SecondaryButtonState.JustDeactivated ?? false;
        }

        /// <summary>
        /// Check if interact button was pressed (Trigger or Grip button)
        /// </summary>
        public bool IsButtonPressed()
        {
            // JustActivated is true only in the frame the button goes down, so holding counts
            // once.
            RefreshControllerReferences();

            // Check both controllers for Trigger or Grip button
            if (leftController != null)
            {
                if (leftController.TriggerButtonState.JustActivated ||
                    leftController.GripButtonState.JustActivated)
                {
                    return true;
                }
            }

            if (rightController != null)
            {
                if (rightController.TriggerButtonState.JustActivated ||
                    rightController.GripButtonState.JustActivated)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if UI was clicked (Index Trigger - both hands)
        /// </summary>
        public bool IsUIClicked()
        {
            RefreshControllerReferences();

            // Only the trigger counts for UI clicks; grip does not, unlike IsButtonPressed.
            bool rightPressed = rightController?.TriggerButtonState.JustActivated ?? false;
            bool leftPressed = leftController?.TriggerButtonState.JustActivated ?? false;

            return leftPressed || rightPressed;
        }

        /// <summary>
        /// Get UI pointer position (center of screen for VR)
        /// </summary>
        public Vector2 GetUIPointerPosition()
        {
            // For VR, UI interaction is done via raycast from controller
            // Return center of screen as fallback
            return new Vector2(Screen.width / 2f, Screen.height / 2f);
        }

        /// <summary>
        /// Get interaction ray from VR controller
        /// </summary>
        public Ray GetInteractionRay()
        {
            RefreshControllerReferences();

            // useLeftController picks the ray hand; if that hand is missing, the camera is used,
            // not the other hand.
            HVRController controller = useLeftController ? leftController : rightController;

            if (controller != null)
            {
                Transform controllerTransform = controller.transform;
                return new Ray(controllerTransform.position, controllerTransform.forward);
            }

            // Fallback to camera ray
            if (vrCamera != null)
            {
                return new Ray(vrCamera.transform.position, vrCamera.transform.forward);
            }

            // Last fallback is a ray from the world origin along +Z, so callers always get a ray.
            return new Ray(Vector3.zero, Vector3.forward);
        }

        /// <summary>
        /// Check if quit was requested (VR doesn't typically quit)
        /// </summary>
        public bool IsQuitRequested()
        {
            // In VR, quit is usually via HMD menu or menu button.
            return false;
        }

        /// <summary>
        /// Check if Menu button was pressed (Left hand Y/Side Menu button)
        /// </summary>
        public bool IsMenuRequested()
        {
            // Only the left hand can open the menu.
            RefreshControllerReferences();

            // Left Y button is MenuButtonState; Right B button is SecondaryButtonState.
            return leftController?.MenuButtonState.JustActivated ?? false;
        }

        /// <summary>
        /// Check if Reset Position button (右手B鍵) 正在被按住
        /// </summary>
        public bool IsResetPositionHeld()
        {
            // Reset position is read from the right controller's secondary button.
            RefreshSecondaryButtonSnapshot();
            return rightSecondaryActive;
        }

        /// <summary>
        /// Check if Reset Position button (右手B鍵) 剛剛被放開
        /// </summary>
        public bool IsResetPositionReleased()
        {
            RefreshSecondaryButtonSnapshot();
            return rightSecondaryJustDeactivated;
        }

        /// <summary>
        /// Check if Reload Scene button (左手X鍵) 正在被按住
        /// </summary>
        public bool IsReloadSceneHeld()
        {
            // Reload scene is never reported on this platform.
            return false;
        }

        /// <summary>
        /// Check if Reload Scene button (左手X鍵) 剛剛被放開
        /// </summary>
        public bool IsReloadSceneReleased()
        {
            return false;
        }

        public PlatformType GetPlatformType()
        {
            return PlatformType.VR;
        }
    }
}
