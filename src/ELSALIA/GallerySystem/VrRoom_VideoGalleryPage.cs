/*
 * Fills a VR room video card with a YouTubeVideoSO's thumbnail, title and description. Each time
 * the card is enabled, it asks the scene's PlayerController to preload the 360 video, and it hands
 * play clicks to the VrRoom_GalleryController found in its parents. The view is redrawn on enable,
 * on Start, on inspector edits and whenever a LanguageSelected game event arrives, so the text
 * follows the chosen language while the card is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 置放在 VR 小房間的「影像」分頁畫面上：
    /// 顯示影片預覽圖、標題與說明文字，
    /// 並將播放請求交給 Gallery 控制器。
    /// </summary>
    public class VrRoom_VideoGalleryPage : MonoBehaviour
    {
        [SerializeField] private YouTubeVideoSO youTubeVideoSO;

        [SerializeField] private Image previewImage;
        [SerializeField] private Text titleText;
        [SerializeField] private Text descriptionText;

        [SerializeField] private Button playButton;
        private VrRoom_GalleryController galleryController;

        private void Start()
        {
            // The controller is looked up only once, here. On the first activation OnEnable runs
            // before Start, so RefreshView runs twice, and play clicks rely on this lookup having
            // found a controller.
            galleryController = GetComponentInParent<VrRoom_GalleryController>();
            BindButtons();
            RefreshView();
        }

        private void OnEnable()
        {
            // The listener is subscribed only while enabled and removed in OnDisable. A hidden
            // card therefore ignores language changes until it is shown again, and it is redrawn
            // then.
            GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
            PreloadVideo();
            RefreshView();
        }

        private void OnDisable()
        {
            GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
        }

        private void OnDestroy()
        {
            if (playButton != null)
            {
                playButton.onClick.RemoveListener(OnPlayButtonClick);
            }
        }

        private void OnValidate()
        {
            RefreshView();
        }

        private void BindButtons()
        {
            if (playButton == null)
            {
                return;
            }

            // Removing before adding keeps a single handler even if BindButtons is called more
            // than once.
            playButton.onClick.RemoveListener(OnPlayButtonClick);
            playButton.onClick.AddListener(OnPlayButtonClick);
        }

        public void RefreshView()
        {
            if (previewImage != null)
            {
                previewImage.sprite = youTubeVideoSO != null ? youTubeVideoSO.Thumbnail : null;
                previewImage.preserveAspect = true;
            }

            if (titleText != null)
            {
                // With no asset, or with an asset that has no title, the text is cleared to an
                // empty string rather than left as authored.
                titleText.text = youTubeVideoSO != null && youTubeVideoSO.HasTitle ? youTubeVideoSO.TitleLocKey : string.Empty;
            }

            if (descriptionText != null)
            {
                descriptionText.text = youTubeVideoSO != null && youTubeVideoSO.HasDescription ? youTubeVideoSO.DescriptionLocKey : string.Empty;
            }
        }
        
        private void OnLanguageSelected(GameEventData eventData)
        {
            RefreshView();
        }

        private void PreloadVideo()
        {
            // Nothing is preloaded when the asset or its URL is missing. Otherwise
            // FindObjectOfType searches the scene on every enable.
            if (youTubeVideoSO == null || string.IsNullOrEmpty(youTubeVideoSO.YoutubeURL))
            {
                return;
            }

            PlayerController playerController = FindObjectOfType<PlayerController>();
            if (playerController != null)
            {
                playerController.Preload360Video(youTubeVideoSO.YoutubeURL);
            }
        }

        private void OnPlayButtonClick()
        {
            Debug.Log($"[VrRoom_VideoGalleryPage] OnPlayButtonClick: {youTubeVideoSO.YoutubeURL}");
            galleryController.PlayYouTubeVideo(youTubeVideoSO);
        }
    }
}
