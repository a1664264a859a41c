/*
 * Shows a booth's content on a panel, either as a grid panel or as one media item at a time.
 * Photos go onto a UI Image, and 2D or 360 YouTube videos go to a YoutubeSimplifiedRequest player.
 * SelectSubTopic, SelectMediaByIndex and both Navigate methods all end in ShowSingleMediaMode,
 * which stops and unloads the previous item, records the new item, sub-topic and index, loads it
 * and routes it by MediaType to DisplayPhoto or DisplayVideo. The video controls read
 * currentMediaType to decide whether a player is in use. Awake locates the player, Start hides
 * both panels and configures it, and OnDestroy stops what is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using LightShaft.Scripts;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 媒體展示控制器
    /// 負責展示介面的顯示與切換
    /// </summary>
    public class MediaDisplayController : MonoBehaviour
    {
        [Header("UI References")]
        [Tooltip("Grid mode UI component (to be implemented)")]
        [SerializeField] private GameObject gridModeUI;
        
        [Tooltip("Single media mode UI component (to be implemented)")]
        [SerializeField] private GameObject singleMediaUI;
        
        [Header("Media Display Components")]
        [Tooltip("UI Image for displaying photos")]
        [SerializeField] private Image photoDisplayImage;
        
        [Tooltip("YouTube Player component for video playback")]
        [SerializeField] private YoutubeSimplifiedRequest youtubePlayer;
        
        [Header("Video Quality Settings")]
        [Tooltip("Default video quality for playback")]
        [SerializeField] private YoutubeSimplifiedRequest.YoutubeVideoQuality defaultVideoQuality = YoutubeSimplifiedRequest.YoutubeVideoQuality.Hd;
        
        [Header("Settings")]
        [Tooltip("Enable debug logging")]
        [SerializeField] private bool debugMode = false;
        
        // 當前狀態
        private BoothSO currentBoothData;
        /// <summary>
        /// The sub-topic the shown item was opened from. Next, Previous and SelectMediaByIndex work
        /// within it and do nothing without it.
        /// </summary>
        private SubTopicSO currentSubTopic;
        private MediaItemBaseSO currentMediaItem;
        /// <summary>
        /// Zero-based position of the shown item in currentSubTopic.MediaItems, used as the base
        /// for wrapping navigation.
        /// </summary>
        private int currentMediaIndex = 0;
        private DisplayMode currentMode = DisplayMode.None;
        /// <summary>
        /// Type of the last item shown, starting as Photo. StopCurrentMedia and the video controls
        /// branch on it, and HideAllDisplays does not reset it.
        /// </summary>
        private MediaType currentMediaType = MediaType.Photo;
        
        // Properties
        public DisplayMode CurrentMode => currentMode;
        public MediaItemBaseSO CurrentMediaItem => currentMediaItem;
        public SubTopicSO CurrentSubTopic => currentSubTopic;
        
        private void Awake()
        {
            // Runs in Awake so the player reference is filled in before Start configures it.
            ValidateComponents();
        }
        
        private void Start()
        {
            // Resets all tracked state and hides both panels before any selection is made.
            HideAllDisplays();
            InitializeYouTubePlayer();
        }
        
        private void OnDestroy()
        {
            // Pauses a video and unloads the shown item when the component is destroyed.
            StopCurrentMedia();
        }
        
        /// <summary>
        /// 驗證必要組件
        /// </summary>
        private void ValidateComponents()
        {
            // 嘗試自動尋找組件
            if (youtubePlayer == null)
            {
                // GetComponentInChildren also checks this GameObject but skips inactive ones, so a
                // player on a disabled child is not found.
                youtubePlayer = GetComponentInChildren<YoutubeSimplifiedRequest>();
                if (youtubePlayer == null)
                    Debug.LogWarning("[MediaDisplayController] No YoutubeSimplifiedRequest found! Video playback will not work.");
            }
            
            // 驗證 UI 組件
            if (photoDisplayImage == null)
                Debug.LogWarning("[MediaDisplayController] No RawImage assigned for photo display!");
        }
        
        /// <summary>
        /// 初始化 YouTube 播放器
        /// </summary>
        private void InitializeYouTubePlayer()
        {
            if (youtubePlayer == null) return;
            
            // 基本設定
            youtubePlayer.autoPlayOnStart = false;
            youtubePlayer.videoQuality = defaultVideoQuality;
            
            // 訂閱播放器事件
            if (youtubePlayer.events != null)
            {
                // Listeners are added once here, and they only log when debugMode is on.
                youtubePlayer.events.OnVideoStarted.AddListener(OnVideoStarted);
                youtubePlayer.events.OnVideoFinished.AddListener(OnVideoFinished);
            }
            
            if (debugMode)
                Debug.Log("[MediaDisplayController] YouTube player initialized");
        }
        
        /// <summary>
        /// 顯示網格模式
        /// </summary>
        public void ShowGridMode(BoothSO boothData)
        {
            // A null booth logs an error and leaves the panels and state as they were.
            if (boothData == null)
            {
                Debug.LogError("[MediaDisplayController] Cannot show grid mode - booth data is null!");
                return;
            }
            
            // Only the booth and the mode are recorded. A media item already showing is not
            // stopped or unloaded; only the panels switch.
            currentBoothData = boothData;
            currentMode = DisplayMode.Grid;
            
            // 隱藏單張模式 UI
            if (singleMediaUI != null)
                singleMediaUI.SetActive(false);
            
            // 顯示網格模式 UI
            if (gridModeUI != null)
            {
                gridModeUI.SetActive(true);
                // This log is written whether or not debugMode is on.
                Debug.Log("[MediaDisplayController] Grid mode UI activated (UI implementation pending)");
            }
            else
            {
                Debug.LogWarning("[MediaDisplayController] Grid mode UI is not assigned!");
            }
            
            if (debugMode)
            {
                Debug.Log($"[MediaDisplayController] Showing grid mode for booth: {boothData.BoothID}");
                Debug.Log($"  - Sub-Topics: {boothData.GetSubTopicCount()}");
            }
        }
        
        /// <summary>
        /// 顯示單張媒體模式
        /// </summary>
        public void ShowSingleMediaMode(MediaItemBaseSO mediaItem, SubTopicSO parentSubTopic)
        {
            // A null item is rejected before anything is stopped, so the current media keeps
            // playing.
            if (mediaItem == null)
            {
                Debug.LogError("[MediaDisplayController] Cannot show single media mode - media item is null!");
                return;
            }
            
            // 停止當前媒體
            StopCurrentMedia();
            
            // StopCurrentMedia ran first because it reads currentMediaItem and currentMediaType of
            // the previous item. Overwriting these fields before it would stop and unload the new
            // item instead.
            currentMediaItem = mediaItem;
            // The parent may be null. The index below is then left at its old value, and
            // navigation has no sub-topic to work in.
            currentSubTopic = parentSubTopic;
            // The item is loaded before DisplayMediaByType because DisplayPhoto reads its texture
            // through GetLoadedTexture.
            currentMode = DisplayMode.SingleMedia;
            // Stored so later stop and video calls know which kind of item is showing.
            currentMediaType = mediaItem.MediaType;
            
            // 更新當前索引
            if (currentSubTopic != null)
                currentMediaIndex = currentSubTopic.MediaItems.IndexOf(mediaItem);
            
            // 隱藏網格模式 UI
            if (gridModeUI != null)
                gridModeUI.SetActive(false);
            
            // 顯示單張模式 UI
            if (singleMediaUI != null)
                singleMediaUI.SetActive(true);
            else
                Debug.LogWarning("[MediaDisplayController] Single media UI is not assigned!");
            
            // 載入媒體
            mediaItem.Load();
            
            // 根據媒體類型顯示
            DisplayMediaByType(mediaItem);
            
            if (debugMode)
            {
                Debug.Log($"[MediaDisplayController] Showing single media mode:");
                Debug.Log($"  - Media ID: {mediaItem.MediaID}");
                Debug.Log($"  - Media Type: {mediaItem.MediaType}");
                Debug.Log($"  - Has Title: {mediaItem.ShouldShowTitle()}");
                Debug.Log($"  - Has Description: {mediaItem.ShouldShowDescription()}");
            }
        }
        
        /// <summary>
        /// 根據媒體類型顯示媒體
        /// </summary>
        private void DisplayMediaByType(MediaItemBaseSO mediaItem)
        {
            // Routing goes by the MediaType value. The as-casts give null when the object is not
            // of the matching class, and DisplayPhoto and DisplayVideo report that as an error.
            // Video2D and Video360 differ only in the is360 flag.
            switch (mediaItem.MediaType)
            {
                case MediaType.Photo:
                    DisplayPhoto(mediaItem as PhotoSO);
                    break;
                    
                case MediaType.Video2D:
                    DisplayVideo(mediaItem as YouTubeVideoSO, false);
                    break;
                    
                case MediaType.Video360:
                    DisplayVideo(mediaItem as YouTubeVideoSO, true);
                    break;
                    
                default:
                    Debug.LogError($"[MediaDisplayController] Unknown media type: {mediaItem.MediaType}");
                    break;
            }
        }
        
        /// <summary>
        /// 隱藏所有展示介面
        /// </summary>
        public void HideAllDisplays()
        {
            if (gridModeUI != null)
                gridModeUI.SetActive(false);
            
            if (singleMediaUI != null)
                singleMediaUI.SetActive(false);
            
            // Clears the tracked item without stopping or unloading it. currentMediaIndex and
            // currentMediaType keep their values.
            currentMode = DisplayMode.None;
            currentMediaItem = null;
            currentSubTopic = null;
            currentBoothData = null;
            
            if (debugMode)
                Debug.Log("[MediaDisplayController] All displays hidden");
        }
        
        /// <summary>
        /// 切換到下一個媒體
        /// </summary>
        public void NavigateToNext()
        {
            // currentSubTopic is set only by ShowSingleMediaMode and cleared by HideAllDisplays.
            // Without it there is nothing to step through.
            if (currentSubTopic == null)
            {
                Debug.LogWarning("[MediaDisplayController] Cannot navigate - no current sub-topic!");
                return;
            }
            
            int mediaCount = currentSubTopic.GetMediaCount();
            // An empty sub-topic returns before the current item is unloaded.
            if (mediaCount == 0) return;
            
            // 卸載當前媒體
            if (currentMediaItem != null)
                currentMediaItem.Unload();
            
            // 移動到下一個（循環）
            currentMediaIndex = (currentMediaIndex + 1) % mediaCount;
            
            // The index wraps: with 4 items, index 3 moves to (3 + 1) % 4 = 0. If that slot
            // returns null, the index stays moved and nothing new is shown.
            MediaItemBaseSO nextMedia = currentSubTopic.GetMediaItem(currentMediaIndex);
            if (nextMedia != null)
            {
                ShowSingleMediaMode(nextMedia, currentSubTopic);
            }
            
            // The position is printed one-based, so index 0 of 4 appears as 1/4.
            if (debugMode)
                Debug.Log($"[MediaDisplayController] Navigated to next media: {currentMediaIndex + 1}/{mediaCount}");
        }
        
        /// <summary>
        /// 切換到上一個媒體
        /// </summary>
        public void NavigateToPrevious()
        {
            if (currentSubTopic == null)
            {
                Debug.LogWarning("[MediaDisplayController] Cannot navigate - no current sub-topic!");
                return;
            }
            
            int mediaCount = currentSubTopic.GetMediaCount();
            if (mediaCount == 0) return;
            
            // 卸載當前媒體
            if (currentMediaItem != null)
                currentMediaItem.Unload();
            
            // 移動到上一個（循環）
            currentMediaIndex = (currentMediaIndex - 1 + mediaCount) % mediaCount;
            
            // Adding mediaCount keeps the dividend non-negative, since C# % keeps the sign of the
            // dividend. With 4 items, index 0 gives (0 - 1 + 4) % 4 = 3, the last item.
            MediaItemBaseSO prevMedia = currentSubTopic.GetMediaItem(currentMediaIndex);
            if (prevMedia != null)
            {
                ShowSingleMediaMode(prevMedia, currentSubTopic);
            }
            
            if (debugMode)
                Debug.Log($"[MediaDisplayController] Navigated to previous media: {currentMediaIndex + 1}/{mediaCount}");
        }
        
        /// <summary>
        /// 檢查是否可以前進
        /// </summary>
        public bool HasNext()
        {
            if (currentSubTopic == null) return false;
            // Navigation wraps, so any sub-topic with two or more items always has a next item. A
            // single item gives false.
            return currentSubTopic.GetMediaCount() > 1;
        }
        
        /// <summary>
        /// 檢查是否可以後退
        /// </summary>
        public bool HasPrevious()
        {
            if (currentSubTopic == null) return false;
            // Same rule as HasNext, since stepping back also wraps.
            return currentSubTopic.GetMediaCount() > 1;
        }
        
        /// <summary>
        /// 選擇子主題進入展示模式
        /// </summary>
        public void SelectSubTopic(SubTopicSO subTopic)
        {
            if (subTopic == null)
            {
                Debug.LogWarning("[MediaDisplayController] Cannot select null sub-topic!");
                return;
            }
            
            // Empty sub-topics are refused before any current media is stopped, so the display
            // keeps what it was showing.
            if (subTopic.GetMediaCount() == 0)
            {
                Debug.LogWarning($"[MediaDisplayController] Sub-topic {subTopic.SubTopicID} has no media items!");
                return;
            }
            
            // Selection always starts at the first item. A null first slot leaves the display
            // unchanged apart from the debug log.
            MediaItemBaseSO firstMedia = subTopic.GetMediaItem(0);
            if (firstMedia != null)
            {
                ShowSingleMediaMode(firstMedia, subTopic);
            }
            
            if (debugMode)
                Debug.Log($"[MediaDisplayController] Selected sub-topic: {subTopic.SubTopicID}");
        }
        
        /// <summary>
        /// 選擇特定媒體（從清單中）
        /// </summary>
        public void SelectMediaByIndex(int index)
        {
            if (currentSubTopic == null)
            {
                Debug.LogWarning("[MediaDisplayController] Cannot select media - no current sub-topic!");
                return;
            }
            
            // Range handling is left to GetMediaItem. A null result leaves the current item
            // showing.
            MediaItemBaseSO selectedMedia = currentSubTopic.GetMediaItem(index);
            if (selectedMedia != null)
            {
                ShowSingleMediaMode(selectedMedia, currentSubTopic);
            }
        }
        
        /// <summary>
        /// 展示照片
        /// </summary>
        private void DisplayPhoto(PhotoSO photoSO)
        {
            // Also reached when a Photo-typed item is not a PhotoSO, since the as-cast then yields
            // null.
            if (photoSO == null)
            {
                Debug.LogError("[MediaDisplayController] PhotoSO is null!");
                return;
            }
            
            // The Image is required. Without it the video player is left as it was.
            if (photoDisplayImage == null)
            {
                Debug.LogError("[MediaDisplayController] Photo display image is not assigned!");
                return;
            }
            
            // 停用影片播放器
            if (youtubePlayer != null && youtubePlayer.gameObject != null)
                youtubePlayer.gameObject.SetActive(false);
            
            // 啟用照片顯示
            photoDisplayImage.gameObject.SetActive(true);
            
            // 載入並顯示照片
            Texture2D photoTexture = photoSO.GetLoadedTexture();
            // Without a loaded texture, only a warning is logged and the Image keeps its current
            // sprite.
            if (photoTexture != null)
            {
                // 將 Texture2D 轉換為 Sprite
                Sprite photoSprite = Sprite.Create(
                    photoTexture,
                    new Rect(0, 0, photoTexture.width, photoTexture.height),
                    new Vector2(0.5f, 0.5f)
                );
                // The sprite spans the whole texture with a centered pivot, and a new sprite is
                // made each time a photo is displayed.
                photoDisplayImage.sprite = photoSprite;
                
                if (debugMode)
                    Debug.Log($"[MediaDisplayController] Displaying photo: {photoSO.MediaID}");
            }
            else
            {
                Debug.LogWarning($"[MediaDisplayController] Photo {photoSO.MediaID} texture is null!");
            }
        }
        
        /// <summary>
        /// 展示影片
        /// </summary>
        private void DisplayVideo(YouTubeVideoSO videoSO, bool is360)
        {
            // Also reached when a video-typed item is not a YouTubeVideoSO.
            if (videoSO == null)
            {
                Debug.LogError("[MediaDisplayController] YouTubeVideoSO is null!");
                return;
            }
            
            if (youtubePlayer == null)
            {
                Debug.LogError("[MediaDisplayController] YouTube player is not assigned!");
                return;
            }
            
            // 停用照片顯示
            if (photoDisplayImage != null)
                photoDisplayImage.gameObject.SetActive(false);
            
            // 啟用影片播放器
            youtubePlayer.gameObject.SetActive(true);
            
            // 設定播放器參數
            youtubePlayer.youtubeUrl = videoSO.YoutubeURL;
            // The URL and the 360 flag are set before Play so the player starts with this item's
            // settings.
            youtubePlayer.is360 = is360;
            
            // 開始播放
            youtubePlayer.Play();
            
            if (debugMode)
                Debug.Log($"[MediaDisplayController] Playing video: {videoSO.MediaID}, Is360: {is360}");
        }
        
        /// <summary>
        /// 停止當前媒體
        /// </summary>
        private void StopCurrentMedia()
        {
            // 停止影片
            if (youtubePlayer != null && currentMediaType != MediaType.Photo)
            {
                // Any non-photo type counts as video: the player is paused and its GameObject
                // deactivated.
                youtubePlayer.Pause();
                youtubePlayer.gameObject.SetActive(false);
            }
            
            // 隱藏照片
            if (photoDisplayImage != null && currentMediaType == MediaType.Photo)
            {
                // Clearing the sprite drops the image's reference before the item unloads its
                // texture; the sprite DisplayPhoto created for the shown photo is destroyed.
                if (currentMediaItem != null)
                    Destroy(photoDisplayImage.sprite);
                photoDisplayImage.sprite = null;
            }
            
            // 卸載媒體資源
            if (currentMediaItem != null)
            {
                // Unload runs after the sprite is cleared, while currentMediaItem still names the
                // outgoing item.
                currentMediaItem.Unload();
            }
        }
        
        /// <summary>
        /// 影片開始播放回調
        /// </summary>
        private void OnVideoStarted()
        {
            if (debugMode)
                Debug.Log("[MediaDisplayController] Video started playing");
        }
        
        /// <summary>
        /// 影片播放完成回調
        /// </summary>
        private void OnVideoFinished()
        {
            if (debugMode)
                Debug.Log("[MediaDisplayController] Video finished playing");
        }
        
        /// <summary>
        /// 暫停影片
        /// </summary>
        public void PauseVideo()
        {
            // Skipped while currentMediaType is Photo, including before any item has been shown,
            // since the field starts as Photo.
            if (youtubePlayer != null && currentMediaType != MediaType.Photo)
            {
                youtubePlayer.Pause();
            }
        }
        
        /// <summary>
        /// 恢復影片
        /// </summary>
        public void ResumeVideo()
        {
            if (youtubePlayer != null && currentMediaType != MediaType.Photo)
            {
                // Calls Play again on the same player.
                youtubePlayer.Play();
            }
        }
        
        /// <summary>
        /// 停止影片
        /// </summary>
        public void StopVideo()
        {
            if (youtubePlayer != null && currentMediaType != MediaType.Photo)
            {
                // Same stop as in StopCurrentMedia, but the item stays loaded and remains the
                // current item.
                youtubePlayer.Pause();
                youtubePlayer.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// 進入 360 全屏模式
        /// </summary>
        public void Enter360FullscreenMode()
        {
            if (currentMediaItem == null)
            {
                Debug.LogWarning("[MediaDisplayController] Cannot enter 360 mode - no current media!");
                return;
            }
            
            // Checks the item's MediaType, not the player's is360 flag.
            if (currentMediaItem.MediaType != MediaType.Video360)
            {
                Debug.LogWarning("[MediaDisplayController] Current media is not a 360 video!");
                return;
            }
            
            if (debugMode)
                Debug.Log("[MediaDisplayController] Entered 360 fullscreen mode");
        }
        
        /// <summary>
        /// 退出 360 全屏模式
        /// </summary>
        public void Exit360FullscreenMode()
        {
            if (debugMode)
                Debug.Log("[MediaDisplayController] Exited 360 fullscreen mode");
        }
        
        /// <summary>
        /// 刷新當前顯示的在地化內容
        /// </summary>
        public void RefreshLocalizedContent()
        {
            if (debugMode)
                Debug.Log("[MediaDisplayController] Localized content refreshed");
        }
        
        /// <summary>
        /// 在 Inspector 中右鍵執行：輸出 Display Controller 狀態
        /// </summary>
        [ContextMenu("Debug: Print Current State")]
        private void DebugPrintCurrentState()
        {
            // Prints regardless of debugMode. The index here is zero-based, unlike in the
            // navigation logs.
            Debug.Log($"[MediaDisplayController] Current State:");
            Debug.Log($"  - Mode: {currentMode}");
            Debug.Log($"  - Booth: {(currentBoothData != null ? currentBoothData.BoothID : "None")}");
            Debug.Log($"  - Sub-Topic: {(currentSubTopic != null ? currentSubTopic.SubTopicID : "None")}");
            Debug.Log($"  - Media: {(currentMediaItem != null ? currentMediaItem.MediaID : "None")}");
            Debug.Log($"  - Media Index: {currentMediaIndex}");
        }
    }
}
