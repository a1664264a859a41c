/*
 * Starts a divination game when an object tagged Player enters this trigger collider, by calling
 * the assigned DivinationSystem's start-button handler. Each entry passes a chain of gates in
 * order: tag, one-shot flag, cooldown, assigned system, and, if onlyWhenIdle is on, an Idle state.
 * Only an entry that passes all of them counts as a trigger.
 */
using UnityEngine;

namespace ELSALIA.DivinationSystem
{
    [RequireComponent(typeof(Collider))]
    public class DivinationAutoStartTrigger : MonoBehaviour
    {
        [SerializeField] private DivinationSystem divinationSystem;
        [SerializeField] private bool triggerOnce = true;
        [SerializeField, Min(0f)] private float retriggerCooldownSeconds = 10f;
        [SerializeField] private bool onlyWhenIdle = true;
        [SerializeField] private bool debugMode = false;

        private bool _hasTriggered = false;
        private float _nextAllowedTriggerTime;

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. It marks the
        /// required collider as a trigger so that OnTriggerEnter fires instead of a solid
        /// collision.
        /// </summary>
        private void Reset()
        {
            Collider c = GetComponent<Collider>();
            if (c != null)
            {
                c.isTrigger = true;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            if (triggerOnce && _hasTriggered)
            {
                return;
            }

            // _nextAllowedTriggerTime starts at 0, so the first entry always passes this gate.
            if (Time.time < _nextAllowedTriggerTime)
            {
                return;
            }

            if (divinationSystem == null)
            {
                Debug.LogWarning("[DivinationAutoStartTrigger] DivinationSystem is not assigned.", this);
                return;
            }

            if (onlyWhenIdle && divinationSystem.CurrentState != DivinationSystem.DivinationGameState.Idle)
            {
                if (debugMode)
                {
                    Debug.Log($"[DivinationAutoStartTrigger] Skip start because state is {divinationSystem.CurrentState}.", this);
                }
                return;
            }

            divinationSystem.OnGameStartButtonPressed();
            // The one-shot flag and the cooldown are set only after a successful start, so entries
            // rejected for a non-idle state do not use them up. Example: a start at Time.time 5
            // with a 10 second cooldown blocks re-entry until 15. This only matters when
            // triggerOnce is off.
            _hasTriggered = true;
            _nextAllowedTriggerTime = Time.time + retriggerCooldownSeconds;

            if (debugMode)
            {
                Debug.Log("[DivinationAutoStartTrigger] Player entered trigger, auto-started Divination game.", this);
            }
        }
    }
}
