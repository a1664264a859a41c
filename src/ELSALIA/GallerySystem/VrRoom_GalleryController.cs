/*
 * Runs a gallery booth as a small state machine. The booth moves from the selection UI to one page
 * in thumbnail mode, then into gallery mode, and it has a separate state for 360 video. Awake
 * wires the buttons and initializes and hides the pages. Each OnEnable subscribes to the
 * StopVideo360 event and returns to selection. Opening a page, entering the gallery or playing a
 * video notifies the coordinator so other booths reset. ResetToTopLevel, which the coordinator
 * calls, stops a playing video and returns to selection.
 */
using System;
using System.Collections.Generic;
using CiviConnect.PrefabVariants;
using UnityEngine;
using UnityEngine.UI;

namespace ELSALIA.GallerySystem
{
    public class VrRoom_GalleryController : MonoBehaviour, IVrRoomBoothController
    {
        public string BoothId => boothId;
        /// <summary>
        /// GallerySelection shows the selection UI. The two gallery states show the current page in
        /// thumbnail or gallery mode. VRVideoState lasts while a 360 video plays.
        /// </summary>
        public enum ControllerState
        {
            GallerySelection,
            GalleryThumbnailState,
            GalleryState,
            VRVideoState
        }

        /// <summary>
        /// Pairs a selection button with the page it opens. A binding with a null button or page is
        /// not wired, and a binding with a null page is ignored everywhere.
        /// </summary>
        [Serializable]
        public class GalleryButtonBinding
        {
            public Button galleryButton;
            public VrRoom_Page page;
        }

        [SerializeField, Header("Gallery Selection UI")]
        private GameObject gallerySelectionUI;

        [SerializeField]
        private List<GalleryButtonBinding> galleryBindings = new List<GalleryButtonBinding>();


        [SerializeField, Header("VR Video UI")]
        private Button videoExitButton;

        [SerializeField, Header("Pause")]
        private GameObject pauseButtonHolder;

        [SerializeField]
        private Button pauseButton;

        [SerializeField, Header("Coordinator")]
        private VrRoom_BoothCoordinator boothCoordinator;

        [SerializeField]
        private string boothId = "VrRoom_Gallery";

        /// <summary>
        /// Serialized, but OnEnable overwrites it with GallerySelection.
        /// </summary>
        [SerializeField]
        private ControllerState currentState = ControllerState.GallerySelection;

        /// <summary>
        /// Keeps the exact delegate added to each button, because removing a newly built lambda
        /// would not match the one already subscribed.
        /// </summary>
        private readonly Dictionary<Button, UnityEngine.Events.UnityAction> galleryButtonActions = new Dictionary<Button, UnityEngine.Events.UnityAction>();

        /// <summary>
        /// Null in GallerySelection, and set only by OpenGalleryPage.
        /// </summary>
        private VrRoom_Page currentPage;

        private void Awake()
        {
            // Buttons are wired before the pages are initialized, and each page ends up hidden.
            BindButtons();
            InitializePages();
        }

        private void OnEnable()
        {
            GameEventManager.AddListener(GameEvent.StopVideo360, OnStopVideo360);
            // Every enable starts back at selection and clears the current page.
            EnterState(ControllerState.GallerySelection);
        }

        private void OnDisable()
        {
            GameEventManager.RemoveListener(GameEvent.StopVideo360, OnStopVideo360);
        }

        private void OnDestroy()
        {
            if (videoExitButton != null)
            {
                videoExitButton.onClick.RemoveListener(StopYouTubeVideo);
            }

            if (pauseButton != null)
            {
                pauseButton.onClick.RemoveListener(OnPauseButtonClick);
            }

            foreach (KeyValuePair<Button, UnityEngine.Events.UnityAction> kvp in galleryButtonActions)
            {
                if (kvp.Key != null)
                {
                    kvp.Key.onClick.RemoveListener(kvp.Value);
                }
            }
            galleryButtonActions.Clear();
        }

        private void BindButtons()
        {
            if (videoExitButton != null)
            {
                // Removing before adding keeps one subscription even if BindButtons runs again.
                videoExitButton.onClick.RemoveListener(StopYouTubeVideo);
                videoExitButton.onClick.AddListener(StopYouTubeVideo);
            }

            if (pauseButton != null)
            {
                pauseButton.onClick.RemoveListener(OnPauseButtonClick);
                pauseButton.onClick.AddListener(OnPauseButtonClick);
            }

            for (int i = 0; i < galleryBindings.Count; i++)
            {
                GalleryButtonBinding binding = galleryBindings[i];
                if (binding?.galleryButton == null || binding.page == null)
                {
                    continue;
                }
                // The captured local keeps the page this button was bound to, even if binding.page
                // is later changed.
                VrRoom_Page localPage = binding.page;

                // If the same button appears in two bindings, the earlier action is removed, so
                // the button opens the page of the later binding.
                if (galleryButtonActions.TryGetValue(binding.galleryButton, out UnityEngine.Events.UnityAction existingAction))
                {
                    binding.galleryButton.onClick.RemoveListener(existingAction);
                }

                UnityEngine.Events.UnityAction action = () => OpenGalleryPage(localPage);
                galleryButtonActions[binding.galleryButton] = action;
                binding.galleryButton.onClick.AddListener(action);
            }



        }

        private void InitializePages()
        {
            for (int i = 0; i < galleryBindings.Count; i++)
            {
                GalleryButtonBinding binding = galleryBindings[i];
                if (binding?.page == null)
                {
                    continue;
                }

                // Hands this controller to the page and then hides the page until a button opens
                // it.
                binding.page.Initialize(this);
                binding.page.SetActive(false);
            }
        }

        public void OpenGalleryPage(VrRoom_Page page)
        {
            if (page == null)
            {
                return;
            }
            // The coordinator is notified first, so it resets the other booths and skips this one.
            NotifyInteracted();
            currentPage = page;
            // The state must be set before ShowCurrentPage, because ShowCurrentPage picks
            // thumbnail or gallery mode from currentState.
            EnterState(ControllerState.GalleryThumbnailState);
            ShowCurrentPage();
        }

        public void EnterGalleryFromThumbnail(VrRoom_Page requestPage)
        {
            // Requests from a page other than the current one, or outside thumbnail state, are
            // stale and ignored.
            if (requestPage == null || requestPage != currentPage)
            {
                return;
            }

            if (currentState != ControllerState.GalleryThumbnailState)
            {
                return;
            }
            NotifyInteracted();
            EnterState(ControllerState.GalleryState);
            ShowCurrentPage();
        }

        private void ShowCurrentPage()
        {
            for (int i = 0; i < galleryBindings.Count; i++)
            {
                GalleryButtonBinding binding = galleryBindings[i];
                if (binding?.page == null)
                {
                    continue;
                }
                // Every page gets the mode call, and only the current page gets true; for example,
                // with three pages the other two are switched off in that same mode.
                var isCurrentPage = binding.page == currentPage;
                if (currentState == ControllerState.GalleryState)
                {
                    binding.page.SetGalleryModeActive(isCurrentPage);
                }
                else
                {
                    binding.page.SetThumbnailModeActive(isCurrentPage);
                }
            }
        }

        private void SetAllPagesInactive()
        {
            for (int i = 0; i < galleryBindings.Count; i++)
            {
                GalleryButtonBinding binding = galleryBindings[i];
                if (binding?.page != null)
                {
                    // Gallery mode is switched off on every bound page.
                    binding.page.SetGalleryModeActive(false);
                }
            }
        }

        private void EnterState(ControllerState nextState)
        {
            currentState = nextState;

            if (gallerySelectionUI != null)
            {
                gallerySelectionUI.SetActive(nextState == ControllerState.GallerySelection);
            }

            // The pause button is hidden while a page is in gallery mode or a video plays, and
            // shown in selection and thumbnail states.
            bool isInPageContext = nextState == ControllerState.GalleryState || nextState == ControllerState.VRVideoState;
            if (pauseButtonHolder != null)
            {
                pauseButtonHolder.SetActive(!isInPageContext);
            }

            // Going back to selection hides all pages and forgets the current page, so a later
            // EnterGalleryFromThumbnail request is ignored until a page is reopened.
            if (nextState == ControllerState.GallerySelection)
            {
                SetAllPagesInactive();
                currentPage = null;
            }
        }

        public void PlayYouTubeVideo(YouTubeVideoSO youTubeVideoSO)
        {
            // A null asset or empty URL only logs a warning, and the booth keeps its current
            // state.
            if (youTubeVideoSO == null || string.IsNullOrEmpty(youTubeVideoSO.YoutubeURL))
            {
                Debug.LogWarning("[VrRoom_GalleryController] Cannot play video: SO or URL is empty.", this);
                return;
            }
            NotifyInteracted();

            // The state is set before the PlayVideo360 event is raised.
            EnterState(ControllerState.VRVideoState);
            GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(youTubeVideoSO.YoutubeURL, youTubeVideoSO));
        }

        /// <summary>
        /// Only raises the event; while enabled, this booth leaves video state through
        /// OnStopVideo360.
        /// </summary>
        public void StopYouTubeVideo()
        {
            GameEventManager.Invoke(GameEvent.StopVideo360);
        }

        private void OnPauseButtonClick()
        {
            GameEventManager.Invoke(GameEvent.WindowPauseRequested);
        }

        public void ReturnToGallerySelection()
        {
            EnterState(ControllerState.GallerySelection);
        }

        public void ResetToTopLevel()
        {
            // StopVideo360 is raised only when this booth is in video state.
            if (currentState == ControllerState.VRVideoState)
            {
                GameEventManager.Invoke(GameEvent.StopVideo360);
            }
            ReturnToGallerySelection();
        }

        private void NotifyInteracted()
        {
            // Without a coordinator, interactions here never reset other booths.
            if (boothCoordinator == null)
            {
                return;
            }

            boothCoordinator.NotifyInteracted(this);
        }

        private void OnStopVideo360(GameEventData _)
        {
            // Stop events from elsewhere are ignored unless this booth is in video state, so a
            // booth showing a page is not sent back to selection.
            if (currentState == ControllerState.VRVideoState)
            {
                ReturnToGallerySelection();
            }
        }
    }
}
