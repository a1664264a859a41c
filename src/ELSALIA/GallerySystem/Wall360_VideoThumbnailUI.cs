/*
 * Video card on the wall. It shows a YouTubeVideoSO's preview, title and description, and on click
 * asks the Wall360Controller singleton to play it, which raises a PlayVideo360 event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    public class Wall360_VideoThumbnailUI : MonoBehaviour
    {
        private YouTubeVideoSO youTubeVideoSO;
        public Text titleText;
        public Text descriptionText;
        public Image previewImage;
        public Button playButton;

        public void Initialize(YouTubeVideoSO youTubeVideoSO)
        {
            this.youTubeVideoSO = youTubeVideoSO;
            if (previewImage != null)
            {
                previewImage.sprite = youTubeVideoSO.Thumbnail;
                previewImage.preserveAspect = true;
            }

            // Text is overwritten only when the asset has it, so otherwise earlier content stays.
            // The asset must be non-null.
            if (titleText != null && youTubeVideoSO.HasTitle)
            {
                titleText.text = youTubeVideoSO.TitleLocKey;
            }

            if (descriptionText != null && youTubeVideoSO.HasDescription)
            {
                descriptionText.text = youTubeVideoSO.DescriptionLocKey;
            }

            if (playButton != null)
            {
                // Remove-then-add keeps a single click handler when Initialize runs again, for
                // example from both Start and SimulateInitialize.
                playButton.onClick.RemoveListener(OnPlayButtonClick);
                playButton.onClick.AddListener(OnPlayButtonClick);
            }
        }

        public void OnPlayButtonClick()
        {
            Wall360Controller.Instance.PlayYouTubeVideo(youTubeVideoSO);
        }
    }
}
