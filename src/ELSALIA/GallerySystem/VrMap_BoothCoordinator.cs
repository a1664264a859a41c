/*
 * Resets every other booth when one booth reports an interaction. It walks the booth objects
 * assigned in the inspector, finds the booth interface on each one and calls its top-level reset.
 * The isSyncing flag stays set during the walk, so notifications raised by those resets are
 * ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// Global coordinator for VR Map booths.
    /// After any booth is interacted, all registered booths in the room are reset
    /// back to their top-level state.
    /// </summary>
    public class VrMap_BoothCoordinator : MonoBehaviour
    {
        [SerializeField, Header("All VR Map Booth Controllers")]
        private List<GameObject> boothObjects = new List<GameObject>();

        /// <summary>
        /// Cleared in finally, so an exception thrown by one booth's reset does not leave the
        /// coordinator ignoring every later notification.
        /// </summary>
        private bool isSyncing;

        public void NotifyInteracted(IVrMapBoothController activeBooth)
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

                    // The Type-based GetComponent and the as cast give null when the object has no
                    // booth component, and the next check skips it.
                    IVrMapBoothController booth = boothObject.GetComponent(typeof(IVrMapBoothController)) as IVrMapBoothController;
                    // The booth that reported the interaction is compared by reference and keeps
                    // its state.
                    if (booth == null || booth == activeBooth)
                    {
                        continue;
                    }

                    booth.ResetToTopLevel();
                }
            }
            finally
            {
                isSyncing = false;
            }
        }
    }
}
