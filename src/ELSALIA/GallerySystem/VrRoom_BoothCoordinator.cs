/*
 * Resets every other booth when one booth reports an interaction. It walks the booth objects
 * assigned in the inspector, gets the booth interface from each one and calls its top-level reset.
 * The isSyncing flag suppresses nested notifications raised during the walk. Each reset and the
 * end of the pass are logged with the frame number.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// Global coordinator for VR Room booths.
    /// After any booth is interacted, all registered booths in the room are reset
    /// back to their top-level state.
    /// </summary>
    public class VrRoom_BoothCoordinator : MonoBehaviour
    {
        [SerializeField, Header("All VR Room Booth Controllers")]
        private List<GameObject> boothObjects = new List<GameObject>();

        private bool isSyncing;

        public void NotifyInteracted(IVrRoomBoothController activeBooth)
        {
            if (isSyncing || activeBooth == null)
            {
                return;
            }

            isSyncing = true;
            try
            {
                for (int i = 0; i < boothObjects.Count; i++)
                {
                    GameObject boothObject = boothObjects[i];
                    if (boothObject == null)
                    {
                        continue;
                    }

                    // The generic GetComponent with an interface type returns null when no
                    // component implements it, and that object is skipped.
                    IVrRoomBoothController booth = boothObject.GetComponent<IVrRoomBoothController>();
                    if (booth == null || booth == activeBooth)
                    {
                        continue;
                    }
                    // The frame-count prefix lets resets from one pass be matched with the
                    // completion log below.
                    Debug.Log($"{Time.frameCount}[VrRoom_BoothCoordinator] Resetting {boothObject.name} to top level");

                    booth.ResetToTopLevel();
                }

            }
            finally
            {
                // Runs in finally, so the completion log and the flag reset also happen when a
                // booth reset throws.
                Debug.Log($"{Time.frameCount}[VrRoom_BoothCoordinator] Syncing complete");
                isSyncing = false;
            }
        }
    }
}
