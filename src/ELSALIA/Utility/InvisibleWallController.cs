using UnityEngine;

namespace ELSALIA.Utility
{
    /// <summary>
    /// Controller component for invisible walls that can toggle their visibility.
    /// </summary>
    public class InvisibleWallController : MonoBehaviour
    {
        /// <summary>
        /// Disable all Renderer components in children (hides visual representation).
        /// </summary>
        public void DisableRenderer()
        {
            // Only the renderers are toggled, so colliders keep blocking while the wall is hidden.
            // The list is fetched on each call and includes inactive children only as Unity's
            // default allows.
            var renderers = GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                renderer.enabled = false;
            }
        }

        /// <summary>
        /// Enable all Renderer components in children (shows visual representation).
        /// </summary>
        public void EnableRenderer()
        {
            var renderers = GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                renderer.enabled = true;
            }
        }
    }
}
