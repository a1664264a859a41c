/*
 * Wraps a YoutubePlayer and a VideoPlayer found among its children so that a single URL can be
 * configured, preloaded and played from the inspector or a button. Awake links the two players,
 * and Start copies the public settings into the YoutubePlayer, then starts playback when autoPlay
 * is on. Videos flagged is360 are not played here: Play and Pause raise PlayVideo360 and
 * StopVideo360 game events carrying the URL instead. Flat videos go straight to the YoutubePlayer.
 */
using LightShaft.Scripts;
using UnityEngine;
using UnityEngine.UI;
using LightShaft.Scripts.YoutubeSimplifiedRequest;
using UnityEngine.Video;
using UnityEngine.Events;

namespace ELSALIA.GallerySystem
{
    public class YoutubeVRController : MonoBehaviour
    {
        public Button playButton;

        public bool autoPlay = true;
        public bool preloadVideo = true;
        public bool showThumbnail = true;
        public bool fullscreen = true;
        public YoutubeVideoQuality videoQuality = YoutubeVideoQuality.Hd;

        YoutubePlayer player;
        public string url;
        public bool is360;
        VideoPlayer videoPlayer;

        private void Awake()
        {
            // Both components are expected among the children, since player is used right away
            // without a null check.
            videoPlayer = GetComponentInChildren<VideoPlayer>();
            player = GetComponentInChildren<YoutubePlayer>();
            player.videoPlayer = videoPlayer;

            if (playButton != null)
            {
                playButton.onClick.AddListener(Play);
            }
        }

        private void Start()
        {
            ApplySettings();

            if (autoPlay)
            {
                Play();
            }
        }

        public void ApplySettings()
        {
            if (fullscreen)
            {
                // Fullscreen draws the video on the near plane of the YoutubePlayer's mainCamera,
                // scaled to fit inside the view.
                videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
                videoPlayer.aspectRatio = VideoAspectRatio.FitInside;
                videoPlayer.targetCamera = player.mainCamera;
            }

            player.showThumbnailBeforeVideoLoad = showThumbnail;
            player.autoPlayOnStart = autoPlay;
            player.videoQuality = videoQuality;
            player.is360 = is360;
            // Only one load path runs. With preloadVideo off, the thumbnail on and a URL set,
            // LoadUrl is called. With preloadVideo on, PreLoadVideo is called even for an empty
            // URL. With both preloadVideo and showThumbnail off, nothing is loaded.
            if (!preloadVideo && showThumbnail && !string.IsNullOrEmpty(url))
            {
                player.LoadUrl(url);
            }
            else if (preloadVideo)
            {
                player.PreLoadVideo(url);
            }
        }

        public void PlayUrl(string url)
        {
            // Plays the given URL directly, even on a 360 controller, and leaves the url field
            // unchanged.
            Debug.Log($"{Time.frameCount} [YoutubeVRController] Playing video: {url}", gameObject);
            player.Play(url);
        }

        public void Play()
        {
            if (is360)
            {
                GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(url));
            }
            else
            {
                Debug.Log($"{Time.frameCount} [YoutubeVRController] Playing video: {url}", gameObject);
                player.Play(url);
            }
        }

        public void Pause()
        {
            if (is360)
            {
                // For 360 videos, pausing is sent as a StopVideo360 event rather than as a pause.
                GameEventManager.Invoke(GameEvent.StopVideo360, new GameEventData(url));
            }
            else
            {
                Debug.Log($"{Time.frameCount} [YoutubeVRController] Pausing video: {url}", gameObject);
                player.Pause();
            }
        }

        /// <summary>
        /// 添加影片播放完成的監聽器
        /// 當影片播放完畢時會觸發此事件
        /// </summary>
        /// <param name="listener">事件監聽器</param>
        public void AddVideoFinishedListener(UnityAction listener)
        {
            // Listeners are silently not added when the player or its events object is missing, so
            // a later remove also does nothing.
            if (player != null && player.events != null)
            {
                player.events.OnVideoFinished.AddListener(listener);
            }
        }

        /// <summary>
        /// 移除影片播放完成的監聽器
        /// </summary>
        /// <param name="listener">事件監聽器</param>
        public void RemoveVideoFinishedListener(UnityAction listener)
        {
            if (player != null && player.events != null)
            {
                player.events.OnVideoFinished.RemoveListener(listener);
            }
        }
    }
}
