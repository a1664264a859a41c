/*
 * Drives a booth's map-based video gallery UI. Map buttons pick a YouTubeVideoSO and open a
 * preview popup with its thumbnail and title, and the play button starts either the 360 or the 2D
 * playback path by raising GameEventManager events. The single currentState field is changed only
 * through EnterState, which switches the root objects to match it. Button listeners are bound once
 * in Awake and removed in OnDestroy, while playback-event listeners live between OnEnable and
 * OnDisable. Stop buttons only raise stop events; the return to the preview happens in the
 * listeners for those events, so a user stop and a player-side stop take the same path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    public class VrRoom_MapGalleryController : MonoBehaviour, IVrRoomBoothController
    {
        /// <summary>
        /// Video2DPlayState has no root of its own: EnterState shows it inside the preview popup
        /// root, with the preview image holder hidden and the 2D stop button shown.
        /// </summary>
        public enum GalleryState
        {
            MapState,
            PreviewPopUpState,
            VRVideoPlayState,
            Video2DPlayState
        }

        // MapButton 設定
        // 每個地圖按鈕需要一個 SO，點擊後更新 PreviewPopUp 圖片
        [Serializable]
        public class MapButtonBinding
        {
            public Button mapButton;
            /// <summary>
            /// Tinted to clickedButtonBGColor when its map button is clicked; nothing in this class
            /// sets it back.
            /// </summary>
            public Image buttonBG;

            [Tooltip("點擊地圖按鈕後，Preview/Play 會使用的 YouTubeVideoSO")]
            public YouTubeVideoSO videoSO;

            // Inspector Debug 按鈕模擬點擊 MapButton

            private void DebugClickMapButton()
            {
                if (mapButton == null)
                {
                    UnityEngine.Debug.LogWarning(
                        "[VrRoom_MapGalleryController] MapButtonBinding.DebugClickMapButton: mapButton 為 null，無法模擬點擊。");
                    return;
                }
                // Invoking onClick runs every listener on the button, including the lambda
                // BindButtons registered, so this follows the same OnMapButtonClick path as a real
                // click.
                mapButton.onClick?.Invoke();
            }
        }

        [Header("State Roots")]
        [SerializeField] private GameObject mapStateRoot;
        [SerializeField] private GameObject previewPopUpRoot;
        [SerializeField] private GameObject vrVideoPlayStateRoot;

        [Header("Map Buttons")]
        [SerializeField] private List<MapButtonBinding> mapButtonBindings = new List<MapButtonBinding>();
        [SerializeField] private Color clickedButtonBGColor = Color.grey;

        [Header("Preview Popup")]
        [SerializeField] private Button previewCloseButton;
        [SerializeField] private Button previewPlayButton;
        [SerializeField] private Image previewImage;
        [SerializeField] private Text previewTitleText;
        [SerializeField] private GameObject previewImageHolder;

        [Header("2D Video")]
        [SerializeField] private GameObject screenObjectHolder;
        [SerializeField] private Button stop2DVideoButton;
        [SerializeField] private GameObject loadingImageObject;


        [Header("VR Video Play")]
        [Tooltip("可選：播放狀態中的退出按鈕，按下後會觸發 StopVideo360")]
        [SerializeField] private Button videoExitButton;

        [Header("Pause")]
        [SerializeField] private Button pauseButton;

        [Header("Debug")]
        [SerializeField] private bool debugLog;

        [Header("Coordinator")]
        [SerializeField] private VrRoom_BoothCoordinator boothCoordinator;
        [SerializeField] private string boothId = "VrRoom_MapGallery";

        /// <summary>
        /// Serialized so it can be watched in the Inspector, but OnEnable always forces MapState,
        /// whatever value it holds.
        /// </summary>
        [SerializeField] private GalleryState currentState = GalleryState.MapState;
        /// <summary>
        /// Kept when the preview is closed or a video stops, so the same video can be replayed
        /// without picking it again; only ResetToTopLevel and a new map click replace it.
        /// </summary>
        [SerializeField] private YouTubeVideoSO selectedVideoSO;

        /// <summary>
        /// Stores the exact delegate added to each map button, because a lambda can only be removed
        /// by passing that same instance back to RemoveListener. If two bindings share one button,
        /// the later binding removes the earlier lambda and overwrites the entry, so only the last
        /// binding's video is used for that button.
        /// </summary>
        private readonly Dictionary<Button, UnityEngine.Events.UnityAction> mapButtonActions = new Dictionary<Button, UnityEngine.Events.UnityAction>();
        public string BoothId => boothId;

        private void Awake()
        {
            // Bound in Awake rather than OnEnable, so repeated enable/disable cycles do not touch
            // the button listeners.
            BindButtons();
        }

        private void OnEnable()
        {
            GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
            GameEventManager.AddListener(GameEvent.StopVideo360, OnStopVideo360);
            GameEventManager.AddListener(GameEvent.StopVideo2D, OnStopVideo2D);
            GameEventManager.AddListener(GameEvent.Video2DStarted, OnVideo2DStarted);
            GameEventManager.AddListener(GameEvent.Video2DEnded, OnVideo2DEnded);
            GameEventManager.AddListener(GameEvent.Video2DFailed, OnVideo2DFailed);

            // Every enable starts from the map, with the 2D loading image and screen hidden.
            // selectedVideoSO is not cleared, so the preview still holds the last video while it
            // is hidden.
            Set2DLoadingVisible(false);
            Set2DScreenVisible(false);
            EnterState(GalleryState.MapState);
        }

        private void OnDisable()
        {
            GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
            GameEventManager.RemoveListener(GameEvent.StopVideo360, OnStopVideo360);
            GameEventManager.RemoveListener(GameEvent.StopVideo2D, OnStopVideo2D);
            GameEventManager.RemoveListener(GameEvent.Video2DStarted, OnVideo2DStarted);
            GameEventManager.RemoveListener(GameEvent.Video2DEnded, OnVideo2DEnded);
            GameEventManager.RemoveListener(GameEvent.Video2DFailed, OnVideo2DFailed);

            // Only hides the 2D visuals. It raises no stop event and leaves currentState unchanged
            // until the next OnEnable resets it.
            Set2DLoadingVisible(false);
            Set2DScreenVisible(false);
        }

        private void OnDestroy()
        {
            if (previewCloseButton != null)
            {
                previewCloseButton.onClick.RemoveListener(OnPreviewCloseButtonClick);
            }

            if (previewPlayButton != null)
            {
                previewPlayButton.onClick.RemoveListener(OnPreviewPlayButtonClick);
            }

            if (videoExitButton != null)
            {
                videoExitButton.onClick.RemoveListener(ExitVRVideoPlay);
            }
            if (pauseButton != null)
            {
                pauseButton.onClick.RemoveListener(OnPauseButtonClick);
            }
            if (stop2DVideoButton != null)
            {
                stop2DVideoButton.onClick.RemoveListener(OnStop2DVideoButtonClick);
            }

            // Uses the delegates stored by BindButtons, since a newly created lambda would not
            // match and would not be removed.
            foreach (var pair in mapButtonActions)
            {
                if (pair.Key != null)
                {
                    pair.Key.onClick.RemoveListener(pair.Value);
                }
            }

            mapButtonActions.Clear();
        }

        private void BindButtons()
        {
            if (previewCloseButton != null)
            {
                // Removing before adding keeps a repeated BindButtons call from registering the
                // same handler twice on one button.
                previewCloseButton.onClick.RemoveListener(OnPreviewCloseButtonClick);
                previewCloseButton.onClick.AddListener(OnPreviewCloseButtonClick);
            }

            if (previewPlayButton != null)
            {
                previewPlayButton.onClick.RemoveListener(OnPreviewPlayButtonClick);
                previewPlayButton.onClick.AddListener(OnPreviewPlayButtonClick);
            }

            if (videoExitButton != null)
            {
                videoExitButton.onClick.RemoveListener(ExitVRVideoPlay);
                videoExitButton.onClick.AddListener(ExitVRVideoPlay);
            }
            if (pauseButton != null)
            {
                pauseButton.onClick.RemoveListener(OnPauseButtonClick);
                pauseButton.onClick.AddListener(OnPauseButtonClick);
            }
            if (stop2DVideoButton != null)
            {
                stop2DVideoButton.onClick.RemoveListener(OnStop2DVideoButtonClick);
                stop2DVideoButton.onClick.AddListener(OnStop2DVideoButtonClick);
            }

            foreach (var binding in mapButtonBindings)
            {
                if (binding?.mapButton == null)
                {
                    continue;
                }

                // Copied into a local so that each lambda captures its own binding.
                MapButtonBinding localBinding = binding;

                // Drops the lambda from an earlier BindButtons run before creating a new one, so
                // one click never opens the preview twice.
                if (mapButtonActions.TryGetValue(binding.mapButton, out UnityEngine.Events.UnityAction oldAction))
                {
                    binding.mapButton.onClick.RemoveListener(oldAction);
                }

                UnityEngine.Events.UnityAction newAction = () => OnMapButtonClick(localBinding);

                mapButtonActions[binding.mapButton] = newAction;
                binding.mapButton.onClick.AddListener(newAction);
            }
        }

        private void OnMapButtonClick(MapButtonBinding binding)
        {
            if (binding?.buttonBG != null)
            {
                binding.buttonBG.color = clickedButtonBGColor;
            }
            // A null binding or a binding with no videoSO passes null. The preview then shows no
            // sprite and an empty title, and the play button refuses to play.
            OnMapButtonClick(binding?.videoSO);
        }

        /// <summary>
        /// Public entry point that can be called without a binding, in which case no button is
        /// tinted. The selection is stored and the preview refreshed before the popup is shown, so
        /// it never appears with the previous video's thumbnail.
        /// </summary>
        public void OnMapButtonClick(YouTubeVideoSO videoSO)
        {
            NotifyInteracted();

            selectedVideoSO = videoSO;
            UpdatePreviewImage();

            EnterState(GalleryState.PreviewPopUpState);

            if (debugLog)
            {
                string url = selectedVideoSO != null ? selectedVideoSO.YoutubeURL : "<null>";
                Debug.Log($"[VrRoom_MapGalleryController] Map button clicked. Selected SO URL: {url}", this);
            }
        }

        private void OnPreviewCloseButtonClick()
        {
            // Returns to the map but keeps selectedVideoSO.
            EnterState(GalleryState.MapState);
        }

        private void OnPreviewPlayButtonClick()
        {
            // On any failed check the method returns before EnterState, so the popup stays open in
            // PreviewPopUpState.
            if (selectedVideoSO == null)
            {
                Debug.LogWarning("[VrRoom_MapGalleryController] Selected video SO is null, cannot play.", this);
                return;
            }

            if (string.IsNullOrWhiteSpace(selectedVideoSO.YoutubeURL))
            {
                Debug.LogWarning("[VrRoom_MapGalleryController] Selected video SO URL is empty, cannot play.", this);
                return;
            }

            // Is360Video chooses the route. A 360 video switches to the VR root and raises
            // PlayVideo360. Any other video stays in the popup, shows the loading image and hides
            // the screen until Video2DStarted arrives, then raises PlayVideo2D.
            if (selectedVideoSO.Is360Video)
            {
                NotifyInteracted();
                // The state is set before the play event is raised, so the stop and end handlers,
                // which act only in the matching playing state, recognise a playing video.
                EnterState(GalleryState.VRVideoPlayState);

                // 保留原本 360 影片播放路線
                GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(selectedVideoSO.YoutubeURL, selectedVideoSO));
            }
            else
            {
                NotifyInteracted();
                EnterState(GalleryState.Video2DPlayState);
                Set2DLoadingVisible(true);
                Set2DScreenVisible(false);

                // 非 360 影片走 HISVideoPlayer 路線
                GameEventManager.Invoke(GameEvent.PlayVideo2D, new GameEventData(selectedVideoSO.YoutubeURL, selectedVideoSO));
            }
        }

        private void OnPauseButtonClick()
        {
            // Only raises the event; the gallery state does not change here.
            GameEventManager.Invoke(GameEvent.WindowPauseRequested);
        }

        // VR 影片播放中的返回按鈕
        public void ExitVRVideoPlay()
        {
            // Ignored outside VR playback, so a stray click cannot raise StopVideo360 from the map
            // or the preview.
            if (currentState != GalleryState.VRVideoPlayState)
            {
                return;
            }

            GameEventManager.Invoke(GameEvent.StopVideo360);
        }

        private void OnStopVideo360(GameEventData _)
        {
            // 若影片自行播完，也回到 Preview
            if (currentState == GalleryState.VRVideoPlayState)
            {
                // Goes back to the preview rather than the map, with the same video still
                // selected. A StopVideo360 received in any other state is ignored.
                EnterState(GalleryState.PreviewPopUpState);

                if (debugLog)
                {
                    Debug.Log("[VrRoom_MapGalleryController] 360 video exited. Back to PreviewPopUpState.", this);
                }
            }
        }


        // 2D 影片播放中的退出按鈕

        private void OnStop2DVideoButtonClick()
        {
            if (currentState != GalleryState.Video2DPlayState)
            {
                return;
            }
            GameEventManager.Invoke(GameEvent.StopVideo2D);
        }

        private void OnStopVideo2D(GameEventData _)
        {
            // The 2D visuals are hidden whatever the current state is; only the state change
            // depends on being in Video2DPlayState.
            Set2DLoadingVisible(false);
            Set2DScreenVisible(false);

            if (currentState == GalleryState.Video2DPlayState)
            {
                EnterState(GalleryState.PreviewPopUpState);

                if (debugLog)
                {
                    Debug.Log("[VrRoom_MapGalleryController] 2D video stopped. Back to PreviewPopUpState.", this);
                }
            }
        }

        private void OnVideo2DStarted(GameEventData _)
        {
            // Swaps the loading image for the video screen without checking currentState.
            Set2DLoadingVisible(false);
            Set2DScreenVisible(true);
        }

        private void OnVideo2DEnded(GameEventData _)
        {
            Set2DLoadingVisible(false);
            Set2DScreenVisible(false);

            if (currentState == GalleryState.Video2DPlayState)
            {
                EnterState(GalleryState.PreviewPopUpState);

                if (debugLog)
                {
                    Debug.Log("[VrRoom_MapGalleryController] 2D video ended. Back to PreviewPopUpState.", this);
                }
            }
        }

        private void OnVideo2DFailed(GameEventData _)
        {
            // Hides the loading image and the screen but stays in Video2DPlayState. The stop
            // button remains visible, and pressing it raises StopVideo2D, which brings the popup
            // back to the preview.
            Set2DLoadingVisible(false);
            Set2DScreenVisible(false);
        }

        private void OnLanguageSelected(GameEventData _)
        {
            // Reads the thumbnail and title again from the current selection.
            UpdatePreviewImage();
        }

        private void EnterState(GalleryState nextState)
        {
            // Mapping: MapState shows only mapStateRoot, PreviewPopUpState shows the popup root
            // with its image holder, VRVideoPlayState shows only vrVideoPlayStateRoot, and
            // Video2DPlayState shows the popup root with the image holder hidden and the 2D stop
            // button shown. Roots that are not assigned are skipped.
            currentState = nextState;

            bool is2DVideoPlayState = nextState == GalleryState.Video2DPlayState;

            if (mapStateRoot != null)
            {
                mapStateRoot.SetActive(nextState == GalleryState.MapState);
            }

            if (previewPopUpRoot != null)
            {
                previewPopUpRoot.SetActive(nextState == GalleryState.PreviewPopUpState|| is2DVideoPlayState);
            }

            if (vrVideoPlayStateRoot != null)
            {
                vrVideoPlayStateRoot.SetActive(nextState == GalleryState.VRVideoPlayState);
            }

            // 2D 影片播放中先隱藏原本的 Preview 圖與標題
            if (previewImageHolder != null)
            {
                previewImageHolder.SetActive(!is2DVideoPlayState);
            }

            // 只有 2D 影片播放中才顯示 Stop2DVideo 按鈕
            if (stop2DVideoButton != null)
            {
                stop2DVideoButton.gameObject.SetActive(is2DVideoPlayState);
            }

            if (debugLog)
            {
                Debug.Log($"[VrRoom_MapGalleryController] EnterState: {nextState}", this);
            }
        }

        private void UpdatePreviewImage()
        {
            if (previewImage == null)
            {
                // If previewImage is not assigned, the method returns here, so previewTitleText is
                // never updated either.
                return;
            }

            previewImage.sprite = selectedVideoSO != null ? selectedVideoSO.Thumbnail : null;

            if (previewTitleText != null)
            {
                // The title is set to the SO's TitleLocKey value as it is, or to empty when
                // nothing is selected.
                previewTitleText.text = selectedVideoSO != null ? selectedVideoSO.TitleLocKey : string.Empty;
            }
        }

        public void ResetToTopLevel()
        {

            // The matching stop event is raised while currentState still holds the playing state.
            // Whatever the stop listeners do in response, the EnterState(MapState) at the end sets
            // the final state.
            if (currentState == GalleryState.VRVideoPlayState)
            {
                GameEventManager.Invoke(GameEvent.StopVideo360);
            }
            else if (currentState == GalleryState.Video2DPlayState)
            {
                GameEventManager.Invoke(GameEvent.StopVideo2D);
            }
            // Clearing the selection before UpdatePreviewImage empties the preview sprite and
            // title.
            selectedVideoSO = null;
            UpdatePreviewImage();
            EnterState(GalleryState.MapState);
        }

        private void NotifyInteracted()
        {
            // The coordinator is optional; without one, interactions are simply not reported.
            if (boothCoordinator == null)
            {
                return;
            }
            boothCoordinator.NotifyInteracted(this);
        }

        private void Set2DLoadingVisible(bool visible)
        {
            // Null-safe toggle for the 2D loading image; an unassigned object makes this a no-op.
            if (loadingImageObject == null)
            {
                return;
            }
            loadingImageObject.SetActive(visible);
        }
        private void Set2DScreenVisible(bool visible)
        {
            // Null-safe toggle for the 2D screen holder; it is shown only between Video2DStarted
            // and a stop, end or failure event.
            if (screenObjectHolder == null)
            {
                return;
            }
            screenObjectHolder.SetActive(visible);
        }
    }
}
