/*
 * Inspector-authored description of one YouTube video: its URL, 360 flag, optional duration,
 * skybox material and loop-recovery settings, plus a small in-memory state machine for loaded,
 * playing and fullscreen flags. The state methods only flip those flags and log; they play nothing
 * themselves. The expected order is Load, then StartPlayback, then EnterFullscreen360Mode for 360
 * videos. StopPlayback clears playing and fullscreen together, and Unload stops playback before
 * clearing loaded. Because the runtime flags live on the shared asset, every component holding the
 * same asset sees the same state.
 */
using UnityEngine;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// YouTube 影片的 ScriptableObject 定義
    /// </summary>
    [CreateAssetMenu(fileName = "New YouTube Video", menuName = "ELSALIA/Gallery/YouTube Video", order = 2)]
    public class YouTubeVideoSO : MediaItemBaseSO
    {
        [Tooltip("YouTube video URL")]
        [SerializeField] private string youtubeURL;

        [Tooltip("Whether this is a 360° panoramic video")]
        [SerializeField] private bool is360Video = false;

        [SerializeField] private bool changeSkyboxMaterialAfterPlay = true;

        [Tooltip("Video duration in seconds (optional, for UI display)")]
        [SerializeField] private float videoDuration = 0f;

        [SerializeField] private Material skyboxMaterial;
        [Tooltip("Enable loop playback for this video in HISPlayer flow (2D/360)")]
        [SerializeField] private bool loopPlayback = false;
        /// <summary>
        /// The loop fields below are copied into a fresh PlaybackLoopConfig on every read of
        /// LoopConfig. Their Min attributes clamp them in the inspector, so the near-end threshold
        /// cannot be set below 50 ms there.
        /// </summary>
        [Tooltip("Loop recovery mode")]
        [SerializeField] private PlaybackLoopRecoveryMode loopRecoveryMode = PlaybackLoopRecoveryMode.SeekThenRestartFallback;
        [Tooltip("Wait time after seek before checking health (ms)")]
        [SerializeField, Min(0)] private int loopSeekFallbackDelayMilliseconds = 800;
        [Tooltip("Near-end threshold for health check (ms)")]
        [SerializeField, Min(50)] private int loopSeekThresholdMilliseconds = 600;
        [Tooltip("Minimum interval between loop recovery attempts (ms)")]
        [SerializeField, Min(0)] private int loopRecoveryCooldownMilliseconds = 800;

        // 運行時狀態
        private bool isLoaded = false;
        /// <summary>
        /// These runtime flags are private and not marked SerializeField, so Unity does not save
        /// them with the asset.
        /// </summary>
        private bool isPlaying = false;
        private bool isFullscreenMode = false;

        #region Public Properties

        /// <summary>
        /// YouTube 影片 URL
        /// </summary>
        public string YoutubeURL => youtubeURL;

        /// <summary>
        /// 是否為 360°全景影片
        /// </summary>
        public bool Is360Video => is360Video;

        /// <summary>
        /// 影片時長（秒，可選）
        /// </summary>
        public float VideoDuration => videoDuration;

        /// <summary>
        /// Both skybox values are only stored here, for playback code to read.
        /// </summary>
        public bool ChangeSkyboxMaterialAfterPlay => changeSkyboxMaterialAfterPlay;
        public Material SkyboxMaterial => skyboxMaterial;

        /// <summary>
        /// 是否啟用循環播放
        /// </summary>
        public bool LoopPlayback => loopPlayback;

        /// <summary>
        /// 轉換為播放迴圈設定
        /// </summary>
        public PlaybackLoopConfig LoopConfig => new PlaybackLoopConfig
        {
            enabled = loopPlayback,
            mode = loopRecoveryMode,
            seekFallbackDelayMilliseconds = loopSeekFallbackDelayMilliseconds,
            seekThresholdMilliseconds = loopSeekThresholdMilliseconds,
            recoveryCooldownMilliseconds = loopRecoveryCooldownMilliseconds
        };

        #endregion

        #region IMediaAsset Implementation

        /// <summary>
        /// 加載 YouTube 影片資源
        /// </summary>
        public override void Load()
        {
            // A second Load is refused with a warning, so a caller must Unload before loading
            // again.
            if (isLoaded)
            {
                Debug.LogWarning($"[YouTubeVideoSO] {name} is already loaded, no need to reload.", this);
                return;
            }

            // An empty URL leaves isLoaded false, so StartPlayback will refuse afterwards.
            if (string.IsNullOrEmpty(youtubeURL))
            {
                Debug.LogError($"[YouTubeVideoSO] {name} youtubeURL is empty, cannot load!", this);
                return;
            }

            // YouTube 影片不需要預加載
            isLoaded = true;
            Debug.Log($"[YouTubeVideoSO] {name} ready (YouTube streaming mode).", this);
        }

        /// <summary>
        /// 卸載 YouTube 影片資源
        /// </summary>
        public override void Unload()
        {
            // Unloading an asset that was never loaded does nothing.
            if (!isLoaded)
            {
                return;
            }

            // 停止播放
            StopPlayback();

            // isLoaded is cleared only after StopPlayback, which itself returns early when nothing
            // is playing.
            isLoaded = false;
            Debug.Log($"[YouTubeVideoSO] {name} unloaded.", this);
        }

        /// <summary>
        /// 開始播放 YouTube 影片
        /// </summary>
        public void StartPlayback()
        {
            // Playing requires a prior successful Load. Without one, only a warning is logged and
            // isPlaying stays false.
            if (!isLoaded)
            {
                Debug.LogWarning($"[YouTubeVideoSO] {name} is not loaded yet, please call Load() first.", this);
                return;
            }

            isPlaying = true;
            Debug.Log($"[YouTubeVideoSO] {name} started playing. Is360: {is360Video}", this);
        }

        /// <summary>
        /// 停止 YouTube 影片播放
        /// </summary>
        public void StopPlayback()
        {
            if (!isPlaying)
            {
                return;
            }

            // Stopping also drops fullscreen mode, so a later EnterFullscreen360Mode needs
            // StartPlayback first.
            isPlaying = false;
            isFullscreenMode = false;
            Debug.Log($"[YouTubeVideoSO] {name} stopped playing.", this);
        }


        /// <summary>
        /// 暫停 YouTube 影片播放
        /// </summary>
        public void PausePlayback()
        {
            // Pause and resume change no state; while playing they only log, so IsPlaying stays
            // true through a pause.
            if (!isPlaying)
            {
                return;
            }

            Debug.Log($"[YouTubeVideoSO] {name} paused.", this);
        }

        /// <summary>
        /// 繼續播放 YouTube 影片
        /// </summary>
        public void ResumePlayback()
        {
            if (!isPlaying)
            {
                return;
            }

            Debug.Log($"[YouTubeVideoSO] {name} resumed.", this);
        }

        /// <summary>
        /// 進入 360°全景模式
        /// </summary>
        public void EnterFullscreen360Mode()
        {
            // Both checks must pass: a non-360 asset is refused first, then one that is not
            // playing.
            if (!is360Video)
            {
                Debug.LogWarning($"[YouTubeVideoSO] {name} is not a 360° video, cannot enter panoramic mode!", this);
                return;
            }

            if (!isPlaying)
            {
                Debug.LogWarning($"[YouTubeVideoSO] {name} is not playing, please call StartPlayback() first.", this);
                return;
            }

            isFullscreenMode = true;
            Debug.Log($"[YouTubeVideoSO] {name} entered 360° Fullscreen mode.", this);
        }

        /// <summary>
        /// 退出 360°全景模式
        /// </summary>
        public void ExitFullscreen360Mode()
        {
            if (!isFullscreenMode)
            {
                return;
            }

            isFullscreenMode = false;
            Debug.Log($"[YouTubeVideoSO] {name} exited 360° Fullscreen mode.", this);
        }

        #endregion

        #region Public Runtime Methods

        /// <summary>
        /// 檢查是否已加載
        /// </summary>
        public bool IsLoaded => isLoaded;

        /// <summary>
        /// 檢查是否正在播放
        /// </summary>
        public bool IsPlaying => isPlaying;

        /// <summary>
        /// 檢查是否在全景模式
        /// </summary>
        public bool IsFullscreenMode => isFullscreenMode;

        #endregion

        #region Unity Lifecycle

        protected override void OnValidate()
        {
            base.OnValidate();

            // These URL checks only warn in the editor. A URL containing neither youtube.com nor
            // youtu.be is still kept, and Load accepts any non-empty URL.
            if (string.IsNullOrEmpty(youtubeURL))
            {
                Debug.LogWarning($"[YouTubeVideoSO] {name} youtubeURL is empty!", this);
            }

            if (!string.IsNullOrEmpty(youtubeURL) && !youtubeURL.Contains("youtube.com") && !youtubeURL.Contains("youtu.be"))
            {
                Debug.LogWarning($"[YouTubeVideoSO] {name} youtubeURL format may be incorrect!", this);
            }
        }

        /// <summary>
        /// Unity calls this when the asset object is destroyed. Routing through Unload stops
        /// playback and clears the flags, and does nothing if the asset was never loaded.
        /// </summary>
        private void OnDestroy()
        {
            Unload();
        }

        #endregion
    }
}
