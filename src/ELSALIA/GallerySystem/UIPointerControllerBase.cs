using System.Collections.Generic;
using HurricaneVR.Framework.Core.UI;
using HurricaneVR.Framework.Shared;
using UnityEngine;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// How a pointer controller turns hands on; shown by the gizmo colour.
    /// </summary>
    public enum PointerActivationMode
    {
        StayToActivate
    }

    /// <summary>
    /// Turns the HurricaneVR UI pointer of the left or right hand on and off and tracks which hands
    /// are active. Subclasses decide when: by code (UIPointerDirectActivator) or by a trigger zone.
    /// </summary>
    public abstract class UIPointerControllerBase : MonoBehaviour
    {
        [SerializeField] private HVRUIPointer leftPointer;
        [SerializeField] private HVRUIPointer rightPointer;
        [SerializeField] private PointerActivationMode activationMode = PointerActivationMode.StayToActivate;
        [SerializeField] protected bool debugMode;

        private readonly HashSet<HVRHandSide> activeHands = new HashSet<HVRHandSide>();

        public PointerActivationMode CurrentMode => activationMode;

        public bool IsAnyHandActive => activeHands.Count > 0;

        /// <summary>
        /// Shows that hand's pointer; returns whether the hand's pointer is now active.
        /// </summary>
        protected bool ActivateHand(HVRHandSide side)
        {
            HVRUIPointer pointer = side == HVRHandSide.Left ? leftPointer : rightPointer;
            if (pointer == null)
            {
                if (debugMode)
                {
                    Debug.LogWarning($"[{GetType().Name}] No UI pointer assigned for the {side} hand.");
                }

                return false;
            }

            SetPointerVisible(pointer, true);
            activeHands.Add(side);
            return true;
        }

        protected void DeactivateHand(HVRHandSide side)
        {
            HVRUIPointer pointer = side == HVRHandSide.Left ? leftPointer : rightPointer;
            if (pointer != null)
            {
                SetPointerVisible(pointer, false);
            }

            activeHands.Remove(side);
        }

        protected void DeactivateAllHands()
        {
            DeactivateHand(HVRHandSide.Left);
            DeactivateHand(HVRHandSide.Right);
        }

        protected virtual void OnDrawGizmosSelected()
        {
        }

        private static void SetPointerVisible(HVRUIPointer pointer, bool visible)
        {
            pointer.enabled = visible;
            if (pointer.Pointer != null)
            {
                pointer.Pointer.enabled = visible;
            }
        }
    }
}
