// Stand-in for HurricaneVR's player rig (HurricaneVR.Framework.Core.Player): the rig's references and flags, the
// physics hands, and a teleporter that moves the rig at once.
using HurricaneVR.Framework.Core.Grabbers;
using UnityEngine;

namespace HurricaneVR.Framework.Core.Player
{
    public class HVRJointHand : MonoBehaviour
    {
        public Transform Target;

        /// <summary>The Rigidbody on the hand's GameObject, found in Awake.</summary>
        public Rigidbody RigidBody { get; private set; }

        private void Awake()
        {
            RigidBody = GetComponent<Rigidbody>();
        }
    }

    public class HVRPlayerController : MonoBehaviour
    {
        public Transform Camera;
        public Transform LeftControllerTransform;
        public Transform RightControllerTransform;
        public HVRHandGrabber LeftHand;
        public HVRHandGrabber RightHand;
        public HVRJointHand LeftJointHand;
        public HVRJointHand RightJointHand;

        public bool MovementEnabled { get; set; } = true;
        public bool RotationEnabled { get; set; } = true;
    }

    public class HVRTeleporter : MonoBehaviour
    {
        /// <summary>Whether the player may aim and teleport; Enable and Disable set it.</summary>
        public bool CanTeleport { get; protected set; } = true;

        public virtual void Enable()
        {
            CanTeleport = true;
        }

        public virtual void Disable()
        {
            CanTeleport = false;
        }

        /// <summary>
        /// Moves the rig (the HVRPlayerController on or above this teleporter, else this object's root) to
        /// position and, when faceDirection, turns it to face direction on the horizontal plane.
        /// </summary>
        public virtual void Teleport(Vector3 position, Vector3 direction, bool faceDirection = true)
        {
            HVRPlayerController player = GetComponentInParent<HVRPlayerController>();
            Transform rig = player != null ? player.transform : transform.root;

            rig.position = position;

            if (faceDirection)
            {
                Vector3 flat = Vector3.ProjectOnPlane(direction, Vector3.up);
                if (flat.sqrMagnitude > 0.000001f)
                {
                    rig.rotation = Quaternion.LookRotation(flat.normalized, Vector3.up);
                }
            }
        }
    }
}
