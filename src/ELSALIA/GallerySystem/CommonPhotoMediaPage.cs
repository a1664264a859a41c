/*
 * Fills a photo page's thumbnail, title and description from a PhotoSO, and keeps the two texts in
 * step with the selected language. Initialize stores the asset and writes all three fields.
 * RefreshLocalizedText reuses the stored asset to rewrite only the texts, on each enable and on
 * every LanguageSelected event while enabled. A missing asset or UI reference is skipped; only
 * Initialize logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// A component for managing and synchronizing UI elements within a Card UI.
    /// It dynamically refreshes associated text (like Title and Description)
    /// by subscribing to global events such as LanguageSelected.
    /// </summary>
    public class CommonPhotoMediaPage : MonoBehaviour
    {
        /// <summary>
        /// When true, Start passes the inspector-assigned photoSO to Initialize; otherwise the
        /// thumbnail is set only when a caller runs Initialize.
        /// </summary>
        public bool autoInitialize = false;

        public PhotoSO photoSO;

        public Text titleText;
        public Text descriptionText;
        public Image thumbnailImage;


        private void Start()
        {
            if (autoInitialize)
            {
                Initialize(photoSO);
            }
        }


        private void OnEnable()
        {
            GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
            // Unity runs OnEnable before Start, so on first enable this fills the texts from an
            // inspector-assigned photoSO but not the thumbnail. It also catches a language change
            // made while the page was disabled.
            RefreshLocalizedText();
        }

        private void OnDisable()
        {
            GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
        }
        public void Initialize(PhotoSO photoSO)
        {
            // A null argument keeps the previously stored asset and leaves the UI as it was.
            if (photoSO == null)
            {
                Debug.LogWarning($"{Time.frameCount} [CommonPhotoMediaPage] photoSO is null, please assign a photoSO");
                return;
            }

            this.photoSO = photoSO;

            if (thumbnailImage != null)
            {
                thumbnailImage.sprite = photoSO.Thumbnail;
                thumbnailImage.preserveAspect = true;
            }
            
            // A missing title clears the text rather than leaving text from an earlier asset.
            if (titleText != null && photoSO.HasTitle)
            {
                titleText.text = photoSO.GetLocalizedTitle();
            }
            else if (titleText != null)
            {
                titleText.text = string.Empty;
            }

            if (descriptionText != null && photoSO.HasDescription)
            {
                descriptionText.text = photoSO.GetLocalizedDescription();
            }
            else if (descriptionText != null)
            {
                descriptionText.text = string.Empty;
            }
        }

        private void RefreshLocalizedText()
        {
            if (photoSO == null)
            {
                return;
            }

            if (titleText != null)
            {
                titleText.text = photoSO.HasTitle ? photoSO.GetLocalizedTitle() : string.Empty;
            }

            if (descriptionText != null)
            {
                descriptionText.text = photoSO.HasDescription ? photoSO.GetLocalizedDescription() : string.Empty;
            }
        }

        private void OnLanguageSelected(GameEventData data)
        {
            RefreshLocalizedText();
        }


        #region DEBUG
        void OnValidate()
        {
            // Runs in the editor when inspector values change, so an unassigned photoSO logs the
            // warning each time.
            Initialize(photoSO);
        }

        public void OnDebugInitialize()
        {
            Initialize(photoSO);
        }
        #endregion
    }
}
