/*
 * Wall page for a single YouTube video. It fills its thumbnail card and localized title, and asks
 * the scene's PlayerController to preload the 360 video each time the page becomes the active one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    public class Wall360_VideoGalleryPage : Wall360_Page
    {
        public YouTubeVideoSO youTubeVideoSO;
        public Wall360_VideoThumbnailUI videoThumbnailUI;
        public I2.Loc.LocalizedString titleLocKey;
        public Text titleText;

        private void Start()
        {
            Initialize();
        }

        public override void Initialize()
        {
            videoThumbnailUI.Initialize(youTubeVideoSO);
            if(titleText != null)
            {
                titleText.text = titleLocKey;
            }
        }

        /// <summary>
        /// This runs from Wall360_Page.SetActive(true), so paging away and back requests the
        /// preload again.
        /// </summary>
        public override void OnActive()
        {
            base.OnActive();

            // 當切換到影片頁面時，預載入 360 影片
            if (youTubeVideoSO != null && !string.IsNullOrEmpty(youTubeVideoSO.YoutubeURL))
            {
                PlayerController playerController = FindObjectOfType<PlayerController>();
                if (playerController != null)
                {
                    playerController.Preload360Video(youTubeVideoSO.YoutubeURL);
                }
            }
        }

        /// <summary>
        /// Takes the same path as a click on the card's play button, ending in Wall360Controller's
        /// PlayVideo360 event.
        /// </summary>
        public void SimulatePlay()
        {
            videoThumbnailUI.OnPlayButtonClick();
        }

        public void SimulateStop()
        {
            Wall360Controller.Instance.StopYouTubeVideo();
        }
    }
}
