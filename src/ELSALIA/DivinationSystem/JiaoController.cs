using System;
using UnityEngine;

namespace ELSALIA.DivinationSystem
{
    /// <summary>
    /// One divination block (筊). Physics is off while it moves to the hand, is held or is shown;
    /// after Throw it flies as a rigidbody and raises OnStopped once it comes to rest.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class JiaoController : MonoBehaviour
    {
        private const float StopGraceSeconds = 0.2f;

        private bool useYAxisDetection = true;
        private float yAxisThreshold = 0.85f;
        private float raycastDistance = 0.1f;
        private float velocityThreshold = 0.1f;
        private bool debugMode;

        private Rigidbody body;
        private bool isThrown;
        private float throwTime;

        /// <summary>Raised once when the block comes to rest after a throw.</summary>
        public event Action<JiaoController> OnStopped;

        /// <summary>True once the block rests after a throw, or after ForceStop.</summary>
        public bool IsStopped { get; private set; }

        /// <summary>
        /// Y-axis detection: the flat side is up unless transform.up.y reaches yAxisThreshold (the
        /// convex side, local +Y, is up). Raycast detection: the flat side is up unless the ground
        /// lies within raycastDistance below the flat side (local -Y).
        /// </summary>
        public bool IsFlatSideUp
        {
            get
            {
                if (useYAxisDetection)
                {
                    return transform.up.y < yAxisThreshold;
                }

                return !Physics.Raycast(new Ray(transform.position, -transform.up), out RaycastHit _, raycastDistance);
            }
        }

        private Rigidbody Body => body != null ? body : body = GetComponent<Rigidbody>();

        /// <summary>
        /// flatSideUpThreshold is deprecated and only kept for the caller's signature.
        /// </summary>
        public void SetDetectionSettings(bool useYAxisDetection, float yAxisThreshold, float raycastDistance,
            float flatSideUpThreshold, float velocityThreshold, bool debugMode)
        {
            this.useYAxisDetection = useYAxisDetection;
            this.yAxisThreshold = yAxisThreshold;
            this.raycastDistance = raycastDistance;
            this.velocityThreshold = velocityThreshold;
            this.debugMode = debugMode;
        }

        public void SetMovingToHand()
        {
            HoldStill();
        }

        public void SetInHand()
        {
            HoldStill();
        }

        /// <summary>Physics off for the move to the result display; the block stays stopped.</summary>
        public void SetShowingResult()
        {
            Body.isKinematic = true;
            isThrown = false;
        }

        /// <summary>
        /// Turns physics on and launches the block: the impulse is force scaled per axis along
        /// direction, the spin is torque.
        /// </summary>
        public void Throw(Vector3 force, Vector3 direction, Vector3 torque)
        {
            Body.isKinematic = false;
            Body.velocity = Vector3.zero;
            Body.angularVelocity = Vector3.zero;
            Body.AddForce(Vector3.Scale(force, direction.normalized), ForceMode.Impulse);
            Body.AddTorque(torque, ForceMode.Impulse);
            IsStopped = false;
            isThrown = true;
            throwTime = Time.time;
        }

        /// <summary>Stops the block where it is and reports it stopped.</summary>
        public void ForceStop()
        {
            Body.velocity = Vector3.zero;
            Body.angularVelocity = Vector3.zero;
            MarkStopped();
        }

        private void Update()
        {
            if (!isThrown || IsStopped || Time.time - throwTime < StopGraceSeconds)
            {
                return;
            }

            if (Body.velocity.magnitude < velocityThreshold && Body.angularVelocity.magnitude < velocityThreshold)
            {
                MarkStopped();
            }
        }

        private void HoldStill()
        {
            Body.isKinematic = true;
            IsStopped = false;
            isThrown = false;
        }

        private void MarkStopped()
        {
            isThrown = false;
            IsStopped = true;
            if (debugMode)
            {
                Debug.Log($"[JiaoController] {name} stopped, flat side up: {IsFlatSideUp}");
            }

            OnStopped?.Invoke(this);
        }
    }
}
