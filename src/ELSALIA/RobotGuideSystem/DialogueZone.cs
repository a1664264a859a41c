/*
 * Trigger volume that reacts when a collider tagged Player, or one whose root is tagged Player,
 * enters: it marks the zone visited for this run, then asks the RobotGuideSystem singleton to play
 * its dialogue. The visited flag drives an indicator object and the info icon's tint, and the
 * icon's authored color is captured in Awake so a reset can restore it. Whether the dialogue has
 * already played is tracked by RobotGuideSystem, not here, and HasPlayed and ResetZoneState both
 * go through it.
 */
using HurricaneVR.Framework.Core;

using UnityEngine;

namespace ELSALIA.RobotGuideSystem
{
    /// <summary>
    /// Defines a dialogue zone where NPC dialogue will be triggered when the player enters.
    /// Attach this to a GameObject with a Collider set to isTrigger = true.
    /// </summary>
    public class DialogueZone : MonoBehaviour
    {
        [Tooltip("Zone ID (must match DialogueData.zoneID)")]
        [SerializeField] private DialogueZoneID zoneID;
        [Tooltip("Dialogue data ScriptableObject")]
        [SerializeField] private DialogueData dialogueData;
        [Tooltip("If true, dialogue only plays once per session. If false, re-entering the zone will play again.")]
        [SerializeField] private bool playOnce = true;
        [Tooltip("Runtime-only visual shown while the player has not visited this zone.")]
        [SerializeField] private GameObject unvisitedIndicator;
        [SerializeField]
        [Tooltip("Info icon sprite renderer that darkens after the player visits this zone.")]
        private SpriteRenderer infoIconSpriteRenderer;
        [Tooltip("Info icon color after the player has visited this zone.")]
        [SerializeField] private Color visitedInfoIconColor = Color.gray;
        [SerializeField]
        private bool debugMode;
        
        [Tooltip("Minimum interval between trigger attempts (seconds).")]
        [SerializeField] private float triggerCooldown = 0.5f;
        
        /// <summary>
        /// A very old timestamp makes the first entry pass the cooldown check: at Time.time 2, 2 -
        /// (-999) is far above 0.5.
        /// </summary>
        private float lastTriggerTime = -999f;
        private bool hasVisitedRuntime;
        private Color unvisitedInfoIconColor = Color.white;
        /// <summary>
        /// Tells RefreshVisitVisuals whether a captured color exists; if Awake found no renderer,
        /// the capture is attempted again later.
        /// </summary>
        private bool hasCachedUnvisitedInfoIconColor;

        private void Awake()
        {
            CacheUnvisitedInfoIconColor();
        }

        private void OnEnable()
        {
            RefreshVisitVisuals();
        }
        
        private void OnTriggerEnter(Collider other)
        {
            // Cooldown check prevents rapid multi-trigger spam
            var now = Time.time;
            // Example: a dialogue handed on at 10.0 s followed by an entry at 10.3 s gives 0.3 <
            // 0.5, so the second entry is ignored.
            if (now - lastTriggerTime < triggerCooldown)
            {
                return;
            }
            
            // Quick checks to filter obvious non-player colliders
            if (!other.CompareTag("Player") && 
                (other.transform.root == null || !other.transform.root.CompareTag("Player")))
            {
                return;
            }

            // Visiting is recorded before the data, ID and play-once checks, so the visuals change
            // even when no dialogue follows.
            MarkVisitedRuntime();
            
            if (dialogueData == null)
            {
                return;
            }
            
            // Validate zone ID matches
            if (dialogueData.ZoneID != zoneID)
            {
                Debug.LogError($"[DialogueZone] {this.name} zoneID ({zoneID}) doesn't match DialogueData.zoneID ({dialogueData.ZoneID})!", this);
                return;
            }

            var system = RobotGuideSystem.Instance;
            // With no guide system, this stays false and the null-conditional call below does
            // nothing, so no dialogue plays.
            var hasPlayedBefore = system != null && system.HasZoneDialoguePlayed(zoneID);
            
            // Check if already triggered (if playOnce is true)
            if (playOnce && hasPlayedBefore)
            {
                return;
            }
            
            // The cooldown restarts only here, after every check has passed; rejected entries do
            // not extend it. The call below passes !playOnce as its third argument.
            lastTriggerTime = now;
            
            if (debugMode)
            {
                Debug.Log($"[DialogueZone] Player entered zone: {zoneID}", this);
            }
            
            // Trigger dialogue
            system?.TriggerZoneDialogue(zoneID, dialogueData, !playOnce);
        }
        
        public DialogueZoneID ZoneID => zoneID;
        /// <summary>
        /// False whenever no RobotGuideSystem instance exists.
        /// </summary>
        public bool HasPlayed => RobotGuideSystem.Instance != null && RobotGuideSystem.Instance.HasZoneDialoguePlayed(zoneID);
        public bool PlayOnce => playOnce;

        /// <summary>
        /// Clears both the system's play record and the local visit flag, which restores the
        /// indicator and the captured icon color.
        /// </summary>
        public void ResetZoneState()
        {
            RobotGuideSystem.Instance?.ResetZoneDialogueState(zoneID);
            hasVisitedRuntime = false;
            RefreshVisitVisuals();
            Debug.Log($"[DialogueZone] {name} state reset.", this);
        }

        private void MarkVisitedRuntime()
        {
            if (hasVisitedRuntime)
            {
                return;
            }

            hasVisitedRuntime = true;
            RefreshVisitVisuals();
        }

        private void RefreshVisitVisuals()
        {
            if (unvisitedIndicator != null)
            {
                unvisitedIndicator.SetActive(!hasVisitedRuntime);
            }

            if (infoIconSpriteRenderer != null)
            {
                // Covers the case where Awake ran before a renderer was available.
                if (!hasCachedUnvisitedInfoIconColor)
                {
                    CacheUnvisitedInfoIconColor();
                }

                infoIconSpriteRenderer.color = hasVisitedRuntime
                    ? visitedInfoIconColor
                    : unvisitedInfoIconColor;
            }
        }

        private void CacheUnvisitedInfoIconColor()
        {
            if (infoIconSpriteRenderer == null)
            {
                return;
            }

            // Whatever color the renderer has at this moment becomes the unvisited color; Awake
            // runs before any refresh has tinted it.
            unvisitedInfoIconColor = infoIconSpriteRenderer.color;
            hasCachedUnvisitedInfoIconColor = true;
        }
    }
}
