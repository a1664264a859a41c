/*
 * Subscribes to GameManager's OnLateUpdate event and, on each call, redraws the pointer's line
 * from its position either to the current UI raycast hit or to a point at maximum distance along
 * its forward axis. It draws only while the pointer has no CurrentUIElement. Subscription is tried
 * in OnEnable and again in Start, since the GameManager may be found or created only by Start, and
 * isSubscribed prevents a double subscription. OnDisable unsubscribes, and the next OnEnable
 * subscribes again.
 */
using HurricaneVR.Framework.Core.UI;
using UnityEngine;

namespace _NORVALIA.Scripts.Utility
{
    /// <summary>
    /// Keeps an HVR UI pointer line visible while no UI element is selected.
    ///
    /// This component adds a lightweight presentation-only assist after GameManager.LateUpdate so the
    /// line can stay visible without touching HVR input processing.
    /// </summary>
    [DisallowMultipleComponent]
    public class HVRUIPointerAutoEnableAssist : MonoBehaviour
    {
        [SerializeField]
        private HVRUIPointer pointer;

        [SerializeField]
        private float fallbackDistance = 3f;

        [SerializeField]
        private bool ensureGameManagerInstance = true;

        private GameManager gameManager;
        private bool isSubscribed;

        /// <summary>
        /// Called when the component is added or reset in the editor; it fills an empty pointer
        /// field from the same GameObject.
        /// </summary>
        private void Reset()
        {
            if (!pointer)
            {
                pointer = GetComponent<HVRUIPointer>();
            }
        }

        private void OnEnable()
        {
            // On the first enable this runs before Start and may find no GameManager; Start then
            // retries.
            SubscribeGameManagerLateUpdate();
        }

        private void Start()
        {
            if (Singleton<GameManager>.Instance != null)
            {
                gameManager = Singleton<GameManager>.Instance;
            }
            else if (ensureGameManagerInstance)
            {
                gameManager = GameManager.EnsureInstance();
            }

            SubscribeGameManagerLateUpdate();
        }

        private void OnDisable()
        {
            UnsubscribeGameManagerLateUpdate();
        }

        private void SubscribeGameManagerLateUpdate()
        {
            if (isSubscribed)
            {
                return;
            }

            // The live singleton takes precedence over the reference cached in Start.
            if (Singleton<GameManager>.Instance != null)
            {
                gameManager = Singleton<GameManager>.Instance;
            }

            if (gameManager == null)
            {
                return;
            }

            gameManager.OnLateUpdate += HandleGameManagerLateUpdate;
            isSubscribed = true;
        }

        private void UnsubscribeGameManagerLateUpdate()
        {
            if (!isSubscribed || gameManager == null)
            {
                return;
            }

            gameManager.OnLateUpdate -= HandleGameManagerLateUpdate;
            isSubscribed = false;
        }

        private void HandleGameManagerLateUpdate()
        {
            // Also checks isActiveAndEnabled, because the event handler is invoked by GameManager
            // rather than by this component's own update.
            if (!isActiveAndEnabled || pointer == null || pointer.Pointer == null || pointer.Camera == null)
            {
                return;
            }

            if (pointer.CurrentUIElement != null)
            {
                // Keep EventSystem helper scripts working when they have selected a concrete UI target.
                return;
            }

            var maxDistance = pointer.InputModule ? pointer.InputModule.MaxDistance : fallbackDistance;
            var origin = pointer.transform.position;
            var targetPosition = origin + pointer.transform.forward * maxDistance;

            if (pointer.PointerEventData != null)
            {
                var raycast = pointer.PointerEventData.pointerCurrentRaycast;
                // A hit is used only if its distance is positive and within range. With a max
                // distance of 3 and a hit at 4.2, the line stays 3 m along forward.
                if (raycast.gameObject != null && raycast.distance > 0f && raycast.distance <= maxDistance)
                {
                    targetPosition = raycast.worldPosition;
                }
            }

            var line = pointer.Pointer;
            // SetPosition(1, ...) requires at least two points.
            if (line.positionCount < 2)
            {
                line.positionCount = 2;
            }

            // Forces the line on each frame, even if the HVR pointer logic turned it off.
            line.enabled = true;
            line.SetPosition(0, origin);
            line.SetPosition(1, targetPosition);
        }
    }
}
