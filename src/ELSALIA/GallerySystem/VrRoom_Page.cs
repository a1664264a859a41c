using UnityEngine;
using UnityEngine.UI;

// VrRoom_GalleryController imports this namespace (the home of the room's prefab variants); none
// of its types are used, so an empty declaration is enough for the using to compile.
namespace CiviConnect.PrefabVariants
{
}

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// One gallery of a VR-room booth, bound to a gallery button of VrRoom_GalleryController: its
    /// thumbnail view is shown first, and the thumbnail button opens the full gallery view.
    /// </summary>
    public class VrRoom_Page : MonoBehaviour
    {
        [SerializeField] private GameObject thumbnailModeRoot;
        [SerializeField] private GameObject galleryModeRoot;
        [SerializeField] private Button thumbnailButton;

        private VrRoom_GalleryController controller;

        /// <summary>
        /// Keeps the controller and binds the thumbnail button to it; called once from the
        /// controller's Awake.
        /// </summary>
        public void Initialize(VrRoom_GalleryController controller)
        {
            this.controller = controller;
            if (thumbnailButton != null)
            {
                thumbnailButton.onClick.RemoveListener(OnThumbnailButtonClick);
                thumbnailButton.onClick.AddListener(OnThumbnailButtonClick);
            }
        }

        /// <summary>
        /// Shows or hides the whole page.
        /// </summary>
        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        /// <summary>
        /// True shows the page in thumbnail mode; false hides the whole page.
        /// </summary>
        public void SetThumbnailModeActive(bool isActive)
        {
            ShowMode(isActive, false);
        }

        /// <summary>
        /// True shows the page in full gallery mode, without the thumbnail view; false hides the
        /// whole page.
        /// </summary>
        public void SetGalleryModeActive(bool isActive)
        {
            ShowMode(false, isActive);
        }

        private void ShowMode(bool thumbnailMode, bool galleryMode)
        {
            if (thumbnailModeRoot != null)
            {
                thumbnailModeRoot.SetActive(thumbnailMode);
            }

            if (galleryModeRoot != null)
            {
                galleryModeRoot.SetActive(galleryMode);
            }

            SetActive(thumbnailMode || galleryMode);
        }

        private void OnThumbnailButtonClick()
        {
            Debug.Log($"[VrRoom_Page] {name} thumbnail clicked");
            controller.EnterGalleryFromThumbnail(this);
        }
    }
}
