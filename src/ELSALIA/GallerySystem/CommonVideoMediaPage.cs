/*
 * Drives a video page for a YouTubeVideoSO: it fills the thumbnail and localized texts, and its
 * play button raises PlayVideo2D or PlayVideo360 with the asset's URL and the asset itself. Text
 * handling matches the photo page: Initialize writes everything, and RefreshLocalizedText rewrites
 * the texts on enable and on LanguageSelected. In Video2D mode the page swaps between an idle view
 * (play button, thumbnail) and a playing view (stop button, video2DScreen). It returns to idle
 * when it stops the video or hears StopVideo2D or Video2DEnded. Start wires the buttons and sets
 * the idle view before the optional Initialize.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ELSALIA.GallerySystem
{
    public class CommonVideoMediaPage : MonoBehaviour
    {
        public bool autoInitialize = false;
        /// <summary>
        /// OnEnable adds the 2D listeners and OnDisable removes them by the same test, so they stay
        /// paired only while this is unchanged during the enabled period.
        /// </summary>
        public CommonVideoMediaType mediaType = CommonVideoMediaType.Video2D;

        public YouTubeVideoSO youTubeVideoSO;
        public GameObject video2DScreen;
        public Text titleText;
        public Text descriptionText;
        public Image thumbnailImage;
        public Button playButton;
        public Button stop2DVideoButton;

        private void Start()
        {
            BindButtons();
            ApplyInitialUIState();

            if (autoInitialize)
            {
                Initialize(youTubeVideoSO);
            }
        }

        private void OnEnable()
        {
            GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
            // Runs before Start on first enable, so the texts come from an inspector-assigned
            // asset even without autoInitialize.
            RefreshLocalizedText();

            if (mediaType == CommonVideoMediaType.Video2D)
            {
                GameEventManager.AddListener(GameEvent.StopVideo2D, OnStopVideo2DEvent);
                GameEventManager.AddListener(GameEvent.Video2DEnded, OnVideoEnded);
            }
        }

        private void OnDisable()
        {
            GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);

            if (mediaType == CommonVideoMediaType.Video2D)
            {
                GameEventManager.RemoveListener(GameEvent.StopVideo2D, OnStopVideo2DEvent);
                GameEventManager.RemoveListener(GameEvent.Video2DEnded, OnVideoEnded);
            }
        }

        private void OnDestroy()
        {
            // Button listeners are added in Start, so they are removed here rather than in
            // OnDisable.
            if (playButton != null)
            {
                playButton.onClick.RemoveListener(OnPlayButtonClick);
            }

            if (stop2DVideoButton != null)
            {
                stop2DVideoButton.onClick.RemoveListener(OnStop2DVideoButtonClick);
            }
        }

        public void Initialize(YouTubeVideoSO youTubeVideoSO)
        {
            if (youTubeVideoSO == null)
            {
                Debug.LogWarning($"{Time.frameCount} [CommonVideoMediaPage] youTubeVideoSO is null, please assign a youTubeVideoSO");
                return;
            }

            this.youTubeVideoSO = youTubeVideoSO;

            if (thumbnailImage != null)
            {
                thumbnailImage.sprite = youTubeVideoSO.Thumbnail;
                thumbnailImage.preserveAspect = true;
            }

            if (titleText != null && youTubeVideoSO.HasTitle)
            {
                titleText.text = youTubeVideoSO.GetLocalizedTitle();
            }
            else if (titleText != null)
            {
                titleText.text = string.Empty;
            }

            if (descriptionText != null && youTubeVideoSO.HasDescription)
            {
                descriptionText.text = youTubeVideoSO.GetLocalizedDescription();
            }
            else if (descriptionText != null)
            {
                descriptionText.text = string.Empty;
            }
        }

        private void RefreshLocalizedText()
        {
            if (youTubeVideoSO == null)
            {
                return;
            }

            if (titleText != null)
            {
                titleText.text = youTubeVideoSO.HasTitle ? youTubeVideoSO.GetLocalizedTitle() : string.Empty;
            }

            if (descriptionText != null)
            {
                descriptionText.text = youTubeVideoSO.HasDescription ? youTubeVideoSO.GetLocalizedDescription() : string.Empty;
            }
        }

        private void OnLanguageSelected(GameEventData data)
        {
            RefreshLocalizedText();
        }

        #region UI ACTION

        private void BindButtons()
        {
            if (playButton != null)
            {
                // Removing before adding keeps a single listener when this runs more than once, as
                // it does from both Start and OnValidate.
                playButton.onClick.RemoveListener(OnPlayButtonClick);
                playButton.onClick.AddListener(OnPlayButtonClick);
            }

            if (stop2DVideoButton != null)
            {
                stop2DVideoButton.onClick.RemoveListener(OnStop2DVideoButtonClick);
                stop2DVideoButton.onClick.AddListener(OnStop2DVideoButtonClick);
            }
        }

        private void OnPlayButtonClick()
        {
            // A blank or whitespace URL counts as no video, so no event is raised and the view
            // stays idle.
            if (youTubeVideoSO == null || string.IsNullOrWhiteSpace(youTubeVideoSO.YoutubeURL))
            {
                Debug.LogWarning($"{Time.frameCount} [CommonVideoMediaPage] Invalid video data, cannot play video.");
                return;
            }

            // The 360 path changes nothing on this page; only 2D playback switches the view here.
            if (mediaType == CommonVideoMediaType.Video360)
            {
                GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(new object[]
                {
                    youTubeVideoSO.YoutubeURL,
                    youTubeVideoSO
                }));
            }
            else
            {
                // Switches to the playing view before raising the event. As for 360, the payload
                // holds the URL at index 0 and the asset at index 1.
                Set2DPlaybackUIState(true);

                GameEventManager.Invoke(GameEvent.PlayVideo2D, new GameEventData(new object[]
                {
                    youTubeVideoSO.YoutubeURL,
                    youTubeVideoSO
                }));
            }
        }

        private void OnStop2DVideoButtonClick()
        {
            if (mediaType != CommonVideoMediaType.Video2D)
            {
                return;
            }

            GameEventManager.Invoke(GameEvent.StopVideo2D);
            // When enabled, this page also receives its own StopVideo2D event; setting the idle
            // view twice is harmless because it only sets active flags.
            Set2DPlaybackUIState(false);
        }

        private void OnVideoEnded(GameEventData data)
        {
            if (mediaType != CommonVideoMediaType.Video2D)
            {
                return;
            }

            Set2DPlaybackUIState(false);
        }

        /// <summary>
        /// The event data is ignored, so a StopVideo2D raised by any page returns every enabled 2D
        /// page to idle.
        /// </summary>
        private void OnStopVideo2DEvent(GameEventData data)
        {
            if (mediaType != CommonVideoMediaType.Video2D)
            {
                return;
            }

            Set2DPlaybackUIState(false);
        }

        private void ApplyInitialUIState()
        {
            // Video2D starts idle; for 360 only the stop button is hidden, and the play button,
            // screen and thumbnail keep their scene state.
            if (mediaType == CommonVideoMediaType.Video2D)
            {
                Set2DPlaybackUIState(false);
            }
            else
            {
                if (stop2DVideoButton != null)
                {
                    stop2DVideoButton.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// True shows the stop button and video2DScreen and hides the play button and thumbnail;
        /// false does the reverse, and any unassigned reference is skipped.
        /// </summary>
        private void Set2DPlaybackUIState(bool isPlaying2D)
        {
            if (playButton != null)
            {
                playButton.gameObject.SetActive(!isPlaying2D);
            }

            if (stop2DVideoButton != null)
            {
                stop2DVideoButton.gameObject.SetActive(isPlaying2D);
            }

            if (video2DScreen != null)
            {
                video2DScreen.SetActive(isPlaying2D);
            }

            if (thumbnailImage != null)
            {
                thumbnailImage.gameObject.SetActive(!isPlaying2D);
            }
        }

        #endregion

        #region DEBUG

        /// <summary>
        /// Runs in the editor on inspector changes, reapplying the texts, button listeners and idle
        /// view; a null asset logs the warning each time.
        /// </summary>
        void OnValidate()
        {
            Initialize(youTubeVideoSO);
            BindButtons();
            ApplyInitialUIState();
        }

        public void OnDebugInitialize()
        {
            Initialize(youTubeVideoSO);
        }

        public void OnDebugPlay()
        {
            OnPlayButtonClick();
        }

        public void OnDebugStop2D()
        {
            OnStop2DVideoButtonClick();
        }

        #endregion
    }
}
