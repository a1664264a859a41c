/*
 * Turns a trigger volume into hand-pointer activation. When a collider tagged "Player" enters, the
 * base class activates each hand that the platform manager's player has. While the player stays, a
 * throttled check activates the hands again if none is active, which recovers from a missed or
 * lost activation. When the player leaves, all hands are deactivated. Editor gizmos draw the
 * trigger shape.
 */
using ELSALIA.Platform;
using HurricaneVR.Framework.ControllerInput;
using HurricaneVR.Framework.Shared;
using UnityEngine;

namespace ELSALIA.GallerySystem
{
    public class UIPointerTrigger : UIPointerControllerBase
    {
        [SerializeField, Min(0.02f)]
        private float stayCheckInterval = 0.2f;

        /// <summary>
        /// Earliest Time.time at which OnTriggerStay may try again; with the default 0.2 interval,
        /// a check at 5.0 s sets it to 5.2 s.
        /// </summary>
        private float _nextStayCheckTime;

        private void OnTriggerEnter(Collider other)
        {
            TryActivateFromTrigger(other, "enter", forceWhenAlreadyActive: false);
        }

        private void OnTriggerStay(Collider other)
        {
            // The stay path only acts when no hand is active, so an already working pointer is
            // left alone.
            if (IsAnyHandActive)
            {
                return;
            }

            if (Time.time < _nextStayCheckTime)
            {
                return;
            }

            _nextStayCheckTime = Time.time + stayCheckInterval;
            TryActivateFromTrigger(other, "stay", forceWhenAlreadyActive: true);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            DeactivateAllHands();
        }

        protected override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();

            // Yellow marks StayToActivate mode and cyan marks any other mode.
            Gizmos.color = CurrentMode == PointerActivationMode.StayToActivate ? Color.yellow : Color.cyan;
            Collider col = GetComponent<Collider>();
            if (col != null)
            {
                // The local-to-world matrix lets the collider's local center, size and radius be
                // drawn as they sit in the scene, including the object's scale.
                Gizmos.matrix = transform.localToWorldMatrix;
                if (col is BoxCollider box)
                {
                    Gizmos.DrawWireCube(box.center, box.size);
                }
                else if (col is SphereCollider sphere)
                {
                    Gizmos.DrawWireSphere(sphere.center, sphere.radius);
                }
            }
        }

        /// <summary>
        /// Works only for "Player" colliders. The force flag lets the stay path skip the
        /// already-active check, which its caller has made itself. It stops with an optional
        /// warning when there is no PlatformManager or player controller.
        /// </summary>
        private void TryActivateFromTrigger(Collider other, string source, bool forceWhenAlreadyActive)
        {
            if (!other.CompareTag("Player")) { return; }
            if (!forceWhenAlreadyActive && IsAnyHandActive) { return; }

            var pm = Singleton<PlatformManager>.Instance;
            if (pm == null || pm.VRPlayerController == null)
            {
                if (debugMode) { Debug.LogWarning($"[UIPointerTrigger] Player {source} but VRPlayerController not found on PlatformManager!"); }
                return;
            }

            bool activated = false;
            // The non-short-circuit |= tries both hands, so activated is true if either
            // ActivateHand call succeeds.
            if (pm.LeftHand != null) { activated |= ActivateHand(HVRHandSide.Left); }
            if (pm.RightHand != null) { activated |= ActivateHand(HVRHandSide.Right); }

            if (debugMode && source == "stay" && activated)
            {
                Debug.Log("[UIPointerTrigger] Recovered pointer activation from OnTriggerStay.");
            }
        }
    }
}
