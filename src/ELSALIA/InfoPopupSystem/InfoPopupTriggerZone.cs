using System.Collections.Generic;
using UnityEngine;

namespace ELSALIA.InfoPopupSystem
{
    /// <summary>
    /// Unity only sends trigger callbacks when a Collider exists, so the component refuses to be
    /// added without one.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class InfoPopupTriggerZone : MonoBehaviour
    {
        [Tooltip("進入此區域時直接顯示整個 Group（跳過 Raycast 注視偵測）")]
        [SerializeField] private bool showGroupOnEnter = false;

        [Tooltip("要直接顯示的 InfoPointGroup（留空則自動尋找同物件/父物件上的 Group）")]
        [SerializeField] private InfoPointGroup targetGroup;

        [SerializeField] private bool debugMode;

        /// <summary>
        /// The player's colliders now inside; a player with several colliders is inside until the
        /// last of them leaves.
        /// </summary>
        private readonly HashSet<Collider> playerCollidersInside = new HashSet<Collider>();

        private void Awake()
        {
            var collider = GetComponent<Collider>();
            // A non-trigger collider would block the player physically and never raise
            // OnTriggerEnter, so it is forced into trigger mode.
            if (!collider.isTrigger)
            {
                collider.isTrigger = true;
                Debug.LogWarning($"[InfoPopupTriggerZone] {name}: Collider 已自動設為 isTrigger=true");
            }
            
            // The fallback lookup runs only in direct-show mode; in gaze mode the group is never
            // needed.
            if (showGroupOnEnter && targetGroup == null)
            {
                targetGroup = GetComponentInParent<InfoPointGroup>();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            // Only the first of the player's colliders to enter shows the group or registers the
            // zone, so neither happens twice.
            if (!playerCollidersInside.Add(other) || playerCollidersInside.Count > 1) return;

            if (debugMode)
                Debug.Log($"[InfoPopupTriggerZone] Player entered: {name}");

            // A zone uses exactly one path: direct show when a group is found, otherwise
            // registration with the gaze detector. Exit must take the same branch so each show or
            // register has its matching hide or unregister.
            if (showGroupOnEnter && targetGroup != null)
            {
                targetGroup.ShowAll();
            }
            else if (InfoPopupDetector.Instance != null)
            {
                InfoPopupDetector.Instance.RegisterZone(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            // Ignores an exit without a matching enter, so an unregister is never sent for a zone
            // that was not registered, and acts only when the last of the player's colliders leaves.
            if (!playerCollidersInside.Remove(other) || playerCollidersInside.Count > 0) return;

            if (debugMode)
                Debug.Log($"[InfoPopupTriggerZone] Player exited: {name}");

            if (showGroupOnEnter && targetGroup != null)
            {
                targetGroup.HideAll();
            }
            else if (InfoPopupDetector.Instance != null)
            {
                InfoPopupDetector.Instance.UnregisterZone(this);
            }
        }
    }
}
