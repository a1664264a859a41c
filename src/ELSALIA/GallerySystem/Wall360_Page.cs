/*
 * Base for a wall page that is shown or hidden through its CanvasGroup rather than by deactivating
 * its GameObject. Subclasses hook into Initialize and OnActive, and OnActive runs only when the
 * page is shown.
 */
using UnityEngine;

namespace ELSALIA.GallerySystem
{
    public class Wall360_Page : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public virtual void Initialize() { }


        public virtual void SetActive(bool isActive)
        {
            canvasGroup.alpha = isActive ? 1 : 0;
            canvasGroup.blocksRaycasts = isActive;
            canvasGroup.interactable = isActive;

            if (isActive)
            {
                OnActive();
            }
        }

        public virtual void OnActive() { }
    }
}
