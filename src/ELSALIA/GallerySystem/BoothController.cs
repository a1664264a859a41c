/*
 * Runs the display for one booth. It builds pages of four media thumbnails, each page holding
 * items from a single SubTopic, and in SubTopicSelection mode it also builds pages of four
 * SubTopic cards. It then moves between four view states (booth thumbnail, SubTopic selection,
 * media grid, single media) in response to button clicks, thumbnail and card events, and player
 * enter and exit calls. Start runs Initialize, which registers with GalleryManager, wires the
 * buttons, shows the booth thumbnail, and starts building pages over several frames. The flat list
 * allMediaItems and the per-SubTopic first-page and first-media index lists are the shared map
 * that every navigation method reads. Each Show* method sets currentViewState before calling
 * UpdateNavigationButtons, because that method decides the button visibility from it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using System;

namespace ELSALIA.GallerySystem
{
    /// <summary>
    /// 展览馆控制器 - 负责管理具体展馆的展示逻辑
    /// </summary>
    [SelectionBase]
    public class BoothController : MonoBehaviour
    {
        /// <summary>
        /// Decides what OnPlayerEnter and OnBoothThumbnailClick open. It also decides whether
        /// SubTopic selection pages are built in Initialize, and whether the page buttons wrap
        /// inside one SubTopic or over every page.
        /// </summary>
        [Tooltip("Gallery navigation mode")]
        [SerializeField] private GalleryNavigationMode navigationMode = GalleryNavigationMode.DirectToMedia;

        /// <summary>
        /// Supplies the SubTopics, titles, descriptions and cover item. When it is null, Initialize
        /// logs and returns before registering, so no listeners are wired and no pages are built.
        /// </summary>
        [Tooltip("Booth ScriptableObject data")]
        [SerializeField] private BoothSO boothData;

        /// <summary>
        /// Must carry a GalleryPageController. InitializeGalleryPage reads that component from each
        /// instance and subscribes to its thumbnail event.
        /// </summary>
        [Tooltip("Gallery page prefab")]
        [SerializeField] private GameObject galleryPagePrefab;
        /// <summary>
        /// Each gallery page is created as a child of this container, in global page order.
        /// </summary>
        [Tooltip("Gallery page container")]
        [SerializeField] private Transform galleryPageContainer;
        /// <summary>
        /// Not read in this class itself.
        /// </summary>
        [Tooltip("Photo thumbnail prefab")]
        [SerializeField] private GameObject photoThumbnailPrefab;
        /// <summary>
        /// Must carry a SubTopicGalleryPageController. InitializeSubTopicPages logs an error and
        /// builds nothing when this prefab or its container is null.
        /// </summary>
        [SerializeField][Tooltip("SubTopic gallery page prefab")] private GameObject subTopicPagePrefab;
        [Tooltip("SubTopic page container")]
        [SerializeField] private Transform subTopicPageContainer;
        public Canvas canvas_Panel;
        public Canvas canvas_Monitor;
        /// <summary>
        /// Optional. Every access uses a null check, and whether it is assigned decides if the
        /// return button shows in SubTopic selection and in the media grid outside
        /// SubTopicSelection mode.
        /// </summary>
        [SerializeField] private Image boothThumbnailImage;
        [SerializeField] private Text boothTitleText;
        [SerializeField] private Text mediaTitleText;
        [SerializeField] private Text mediaDescriptionText;
        /// <summary>
        /// Parent of the next and previous page buttons. UpdateNavigationButtons activates it only
        /// when the current scope has more than one page.
        /// </summary>
        [SerializeField] private GameObject changePageButtonContainer;
        [SerializeField] private Button nextPageButton;
        [SerializeField] private Button previousPageButton;
        /// <summary>
        /// The photo buttons step through allMediaItems and are shown only in the single media view
        /// when the scope holds more than one item.
        /// </summary>
        [SerializeField] private Button nextPhotoButton;
        [SerializeField] private Button previousPhotoButton;
        /// <summary>
        /// Shown only for a YouTube item that is not 360. Clicking it plays the item's URL again in
        /// youtubeSimplified.
        /// </summary>
        [SerializeField] private Button playVideoButton;
        /// <summary>
        /// Shown only for a 360 YouTube item. It raises the PlayVideo360 event instead of playing
        /// the video locally.
        /// </summary>
        [SerializeField] private Button open360VideoButton;
        [SerializeField] private Button close360VideoButton;
        /// <summary>
        /// Climbs one view level per click. See OnReturnToGridModeButtonClick.
        /// </summary>
        [SerializeField] private Button returnButton;

        /// <summary>
        /// Active only in the MediaGrid state.
        /// </summary>
        [Tooltip("Grid mode UI component")]
        [SerializeField] private GameObject gridModeUI;
        /// <summary>
        /// Optional. Active only in the SubTopicSelection state.
        /// </summary>
        [Tooltip("SubTopic selection mode UI component")]
        [SerializeField] private GameObject subTopicGridUI;
        /// <summary>
        /// Active in SingleMedia and also in BoothThumbnail, where photoDisplayImage inside it
        /// shows the booth cover.
        /// </summary>
        [Tooltip("Single media mode UI component")]
        [SerializeField] private GameObject singleMediaUI;
        /// <summary>
        /// Shows the cover in the booth thumbnail view and the thumbnail sprite for photos and 360
        /// videos. It is hidden for a regular video.
        /// </summary>
        [Tooltip("Photo display image")]
        [SerializeField] private Image photoDisplayImage;
        /// <summary>
        /// Plays regular YouTube items directly. It is hidden for photos, 360 items and the booth
        /// thumbnail view.
        /// </summary>
        [Tooltip("YouTube player")]
        [SerializeField] private YoutubeSimplified youtubeSimplified;

        // State management
        private List<MediaItemBaseSO> allMediaItems = new List<MediaItemBaseSO>();
        /// <summary>
        /// The item last opened in the single view. The video buttons and the language refresh read
        /// it, and nothing clears it when the view changes.
        /// </summary>
        private MediaItemBaseSO currentMediaItem;
        /// <summary>
        /// Every media page, in SubTopic order. Its list index is the global page index that the
        /// start and end bounds and subTopicFirstPageIndices refer to.
        /// </summary>
        private List<GalleryPageController> galleryPageControllers = new List<GalleryPageController>();
        /// <summary>
        /// Set by ShowGalleryPage. Only the Select1 to Select4 debug helpers read it, so it is null
        /// until a page has been shown.
        /// </summary>
        private GalleryPageController currentGalleryPageController;
        /// <summary>
        /// Global page index of the visible media page. ShowGalleryPage updates it only when the
        /// index is valid.
        /// </summary>
        private int currentGalleryPageIndex;
        /// <summary>
        /// Global index into allMediaItems. It can be -1 when the item shown in the single view is
        /// not in that list, such as a booth cover that belongs to no SubTopic.
        /// </summary>
        private int currentMediaIndex;
        /// <summary>
        /// Index of the visible SubTopic selection page. It wraps within subTopicPageControllers.
        /// </summary>
        private int currentSubTopicPageIndex;
        /// <summary>
        /// Read by UpdateNavigationButtons, the return button and the language refresh. Until
        /// ShowBoothThumbnails first runs from InitializeUI, it holds the enum's default value.
        /// </summary>
        private BoothViewState currentViewState;

        [Tooltip("Player tag for trigger detection")]
        public bool resetProgressOnEnter = true;
        /// <summary>
        /// Gates most of the logs. Button click logs, and errors for invalid indices, are written
        /// regardless.
        /// </summary>
        [SerializeField] private bool debugMode = false;

        // SubTopic navigation state tracking
        private List<SubTopicGalleryPageController> subTopicPageControllers = new List<SubTopicGalleryPageController>();
        /// <summary>
        /// Holds one entry per boothData.SubTopics entry, in the same order. A SubTopic that is
        /// null or has no items gets -1, so a SubTopic index can be used here directly.
        /// </summary>
        private List<int> subTopicFirstPageIndices = new List<int>(); // SubTopic index -> first page index
        /// <summary>
        /// Aligned with subTopicFirstPageIndices. Each value is the position in allMediaItems of
        /// that SubTopic's first item, or -1.
        /// </summary>
        private List<int> subTopicFirstMediaIndices = new List<int>(); // SubTopic index -> first media index
        private int currentSubTopicIndex = -1; // -1 means not in SubTopic browsing mode
        /// <summary>
        /// Both bounds are inclusive global page indices set by EnterSubTopic. They steer
        /// navigation only while currentSubTopicIndex is 0 or more.
        /// </summary>
        private int currentSubTopicPageStartIndex = -1; // first page index of current SubTopic
        private int currentSubTopicPageEndIndex = -1; // last page index of current SubTopic

        private UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite> loadHandle;

        /// <summary>
        /// 获取当前展馆数据
        /// </summary>
        public BoothSO BoothData => boothData;

        /// <summary>
        /// 玩家是否在展馆内
        /// </summary>
        public bool IsPlayerInside { get; private set; }

        /// <summary>
        /// 组件初始化
        /// </summary>
        private void Start()
        {
            // Setup runs in Start, but OnEnable runs earlier. The first RefreshLocalizedTexts
            // therefore runs before the buttons are wired and before any page exists.
            Initialize();
        }

        /// <summary>
        /// Subscribes on every enable and unsubscribes in OnDisable, so a disabled booth gets no
        /// language callbacks and is never subscribed twice.
        /// </summary>
        private void OnEnable()
        {
            // 监听语言切换事件
            GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
            // Refreshing at once picks up a language change made while the booth was disabled.
            RefreshLocalizedTexts();
        }

        /// <summary>
        /// Pairs with the AddListener in OnEnable.
        /// </summary>
        private void OnDisable()
        {
            // 移除语言切换事件监听
            GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
        }

        /// <summary>
        /// 销毁时取消所有事件订阅，防止 Addressables 异步加载完成后调用已销毁组件的回调
        /// </summary>
        private void OnDestroy()
        {
            // 从管理器注销
            if (GalleryManager.Instance != null)
            {
                // Checking GalleryManager.Instance for null keeps teardown from failing when the
                // manager is already gone.
                GalleryManager.Instance.UnregisterBooth(this);
            }

            // 取消 GalleryPageController 事件订阅，防止 Addressables 异步加载完成后调用已销毁组件的回调
            foreach (var page in galleryPageControllers)
            {
                if (page != null)
                {
                    // Only the handler added in InitializeGalleryPage is removed. Null entries are
                    // skipped, because pages destroyed together with the booth compare as null
                    // under Unity's equality.
                    page.thumbnailSelectButtonClickEvent -= OnThumbnailSelectButtonClick;
                }
            }
            // Clearing afterwards leaves no page references to be read during teardown.
            galleryPageControllers.Clear();

            // 取消 SubTopicGalleryPageController 事件订阅
            foreach (var subTopicPage in subTopicPageControllers)
            {
                if (subTopicPage != null)
                {
                    // Removes the EnterSubTopic subscription made in InitializeSubTopicPages.
                    subTopicPage.OnSubTopicSelected -= EnterSubTopic;
                }
            }
            // Cleared for the same reason as the gallery page list.
            subTopicPageControllers.Clear();
        }
        
        #region Initialization

        /// <summary>
        /// 初始化展馆
        /// </summary>
        private void Initialize()
        {
            // 验证数据
            if (boothData == null)
            {
                // The log includes the frame count and passes this component as context, so the
                // message can be matched to the object.
                Debug.LogError($"{Time.frameCount}[BoothController] {name} has no BoothSO assigned!", this);
                return;
            }

            // 注册到管理器
            GalleryManager.Instance.RegisterBooth(this);

            // 初始化UI
            InitializeUI();

            // 初始化画廊页面
            InitializeGalleryPage().Forget();

            // 初始化 SubTopic 选择模式（为每个 SubTopic 创建专用页面）
            if (navigationMode == GalleryNavigationMode.SubTopicSelection)
            {
                // Both builders start here without being awaited. Each runs synchronously until
                // its first DelayFrame, then both continue frame by frame, side by side.
                InitializeSubTopicPages().Forget();
            }
        }

        /// <summary>
        /// 语言切换回调
        /// </summary>
        private void OnLanguageSelected(GameEventData data)
        {
            // The event payload is ignored. The refresh reads the current language through the
            // localized getters.
            RefreshLocalizedTexts();
        }

        /// <summary>
        /// 刷新本地化文本
        /// </summary>
        private void RefreshLocalizedTexts()
        {
            // Can be reached from OnEnable before Initialize, so it guards the only data it relies
            // on.
            if (boothData == null) return;

            // 刷新UI文本
            if (boothTitleText != null)
            {
                // boothTitleText always shows the booth title, whatever the view state.
                boothTitleText.text = boothData.GetBoothLocalizedTitle();
            }

            // 如果当前在单媒体查看状态，同时刷新媒体描述
            if (currentViewState == BoothViewState.SingleMedia && currentMediaItem != null)
            {
                if (mediaTitleText != null)
                {
                    mediaTitleText.text = currentMediaItem.GetLocalizedTitle();
                }
                if (mediaDescriptionText != null)
                {
                    mediaDescriptionText.text = currentMediaItem.GetLocalizedDescription();
                }
                return;
            }

            // 在画廊/SubTopic 选择状态下：刷新媒体标题为当前子页或 booth 标题
            UpdateMediaTitleForCurrentState();
            if (mediaDescriptionText != null)
            {
                mediaDescriptionText.text = boothData.GetBoothLocalizedDescription();
            }
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitializeUI()
        {
            // 更新标题
            boothTitleText.text = boothData.GetBoothLocalizedTitle();

            // 配置导航按钮
            nextPageButton.onClick.AddListener(OnNextPageButtonClick);
            previousPageButton.onClick.AddListener(OnPreviousPageButtonClick);
            nextPhotoButton.onClick.AddListener(OnNextPhotoButtonClick);
            previousPhotoButton.onClick.AddListener(OnPreviousPhotoButtonClick);
            open360VideoButton.onClick.AddListener(OnOpen360VideoButtonClick);
            playVideoButton.onClick.AddListener(OnPlayVideoButtonClick);
            close360VideoButton.onClick.AddListener(OnClose360VideoButtonClick);
            returnButton.onClick.AddListener(OnReturnToGridModeButtonClick);

            // 初始显示booth thumbnails
            ShowBoothThumbnails();
        }

        /// <summary>
        /// 初始化画廊页面
        /// </summary>
        private async UniTask InitializeGalleryPage()
        {
            // Every list is reset first, so the page lists and index lists are rebuilt from
            // nothing and stay aligned.
            allMediaItems = new List<MediaItemBaseSO>();
            galleryPageControllers.Clear();
            subTopicFirstPageIndices.Clear();
            subTopicFirstMediaIndices.Clear();

            // With no SubTopics all lists stay empty. EnterSubTopic and ShowSubTopic then reject
            // every index, and the page buttons stay hidden.
            if (boothData.SubTopics == null || boothData.SubTopics.Count == 0)
            {
                if (debugMode)
                {
                    Debug.LogWarning($"[BoothController] {name} has no SubTopics configured!");
                }
                return;
            }

            // 按 SubTopic 生成页面，确保每页 MediaItem 来自同一个 SubTopic
            for (int subTopicIndex = 0; subTopicIndex < boothData.SubTopics.Count; subTopicIndex++)
            {
                var subTopic = boothData.SubTopics[subTopicIndex];

                // A null SubTopic, or one with a null MediaItems list, is handled like an empty
                // one.
                if (subTopic == null || subTopic.MediaItems == null)
                {
                    // 占位：保持索引对齐
                    subTopicFirstPageIndices.Add(-1);
                    subTopicFirstMediaIndices.Add(-1);
                    continue;
                }

                // Null media entries are dropped, so page contents and allMediaItems hold only
                // real items.
                var items = subTopic.MediaItems
                    .Where(m => m != null)
                    .ToList();

                // A SubTopic whose items were all null also gets -1 in both index lists, so
                // navigation treats it as empty.
                if (items.Count == 0)
                {
                    subTopicFirstPageIndices.Add(-1);
                    subTopicFirstMediaIndices.Add(-1);
                    continue;
                }

                // 记录当前 SubTopic 第一个媒体和第一页的全局索引
                subTopicFirstPageIndices.Add(galleryPageControllers.Count);
                // Both starts are taken before this SubTopic's items and pages are added. Example:
                // SubTopic 0 with 5 items makes pages 0 to 1 and media 0 to 4, so SubTopic 1
                // records first page 2 and first media 5.
                subTopicFirstMediaIndices.Add(allMediaItems.Count);
                allMediaItems.AddRange(items);

                // Four items per page, rounding up. 5 items give ceil(1.25) = 2 pages, and 4 items
                // give 1.
                int pageCount = Mathf.CeilToInt(items.Count / 4f);

                for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
                {
                    // Page slices of the SubTopic's own list. With 5 items, page 0 takes items 0
                    // to 3 and page 1 takes only item 4, so a page can hold 1 to 4 items.
                    var pageItems = items
                        .Skip(pageIndex * 4)
                        .Take(4)
                        .ToArray();

                    // Pages are added to the container in the same order as
                    // galleryPageControllers.
                    GameObject pageGameObject = Instantiate(galleryPagePrefab, galleryPageContainer);
                    var pageController = pageGameObject.GetComponent<GalleryPageController>();
                    pageController.Initialize(pageItems);
                    // This page's thumbnail clicks now open the single view. OnDestroy removes the
                    // handler.
                    pageController.thumbnailSelectButtonClickEvent += OnThumbnailSelectButtonClick;
                    galleryPageControllers.Add(pageController);

                    if (debugMode)
                    {
                        Debug.Log($"[BoothController] Created page (SubTopic {subTopicIndex}) {pageIndex + 1}/{pageCount} with {pageItems.Length} media items");
                    }

                    // Waits one frame after each page is created, so building a large booth is
                    // spread over several frames. Until the loop finishes, galleryPageControllers
                    // and the index lists hold only part of the booth, and navigation that runs
                    // during that time sees fewer pages. Destroying the booth cancels the wait.
                    await UniTask.DelayFrame(1, cancellationToken: this.GetCancellationTokenOnDestroy());
                }
            }

            // Can be reached when every SubTopic was null or empty, as well as through the early
            // return above.
            if (allMediaItems.Count == 0 && debugMode)
            {
                Debug.LogWarning($"[BoothController] {name} has no media items to display!");
            }
        }

        /// <summary>
        /// 初始化 SubTopic 页面（为每个 SubTopic 创建专用页面）
        /// </summary>
        private async UniTask InitializeSubTopicPages()
        {
            // Only the SubTopic page list is reset. The index lists it depends on are rebuilt by
            // InitializeGalleryPage.
            subTopicPageControllers.Clear();

            // With no SubTopics no selection page is made, and ShowSubTopicPage then warns and
            // shows nothing.
            if (boothData.SubTopics == null || boothData.SubTopics.Count == 0)
            {
                if (debugMode)
                {
                    Debug.LogWarning($"[BoothController] {name} has no SubTopics to display!");
                }
                return;
            }

            // Unlike a missing gallery prefab, this case is checked and logged before any page is
            // created.
            if (subTopicPagePrefab == null || subTopicPageContainer == null)
            {
                Debug.LogError($"[BoothController] {name} missing SubTopic page prefab or container!");
                return;
            }

            // Null SubTopics are kept (the page hides their slots), so each card reports the
            // index that subTopicFirstPageIndices and EnterSubTopic use.
            var subTopics = boothData.SubTopics.ToList();
            // Four SubTopics per selection page, rounding up: 6 SubTopics give 2 pages.
            int pageCount = Mathf.CeilToInt(subTopics.Count / 4f);

            // Each page receives up to four consecutive SubTopics.
            for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
            {
                var pageSubTopics = subTopics
                    .Skip(pageIndex * 4)
                    .Take(4)
                    .ToArray();

                // Selection pages are added to their container in the same order as
                // subTopicPageControllers.
                GameObject pageGameObject = Instantiate(subTopicPagePrefab, subTopicPageContainer);
                var pageController = pageGameObject.GetComponent<SubTopicGalleryPageController>();
                // pageIndex * 4 is the index of this page's first entry in boothData.SubTopics.
                // Example: page 2 starts at 8.
                pageController.Initialize(pageSubTopics, pageIndex * 4);
                // A card click calls EnterSubTopic with the card's global SubTopic index. Indices
                // whose pages are not built yet are rejected there.
                pageController.OnSubTopicSelected += EnterSubTopic;
                subTopicPageControllers.Add(pageController);

                if (debugMode)
                {
                    Debug.Log($"[BoothController] Created SubTopic page {pageIndex + 1}/{pageCount} with {pageSubTopics.Length} SubTopics");
                }

                // Spreads building over frames like the gallery pages, and is cancelled when this
                // component is destroyed.
                await UniTask.DelayFrame(1, cancellationToken: this.GetCancellationTokenOnDestroy());
            }
        }
        
        #endregion

        #region Player Interaction
        
        /// <summary>
        /// 玩家进入触发器
        /// </summary>
        public void OnTriggerPlayerEnter()
        {
            // Only sets the flag and makes this booth current in GalleryManager. It does not call
            // OnPlayerEnter, which is public and can be called separately.
            IsPlayerInside = true;

            if (debugMode)
            {
                Debug.Log($"{Time.frameCount}[BoothController] Player entered booth: {name}");
            }

            // 通知管理器当前所在的展馆
            GalleryManager.Instance.SetCurrentBooth(this);
        }

        /// <summary>
        /// 玩家离开触发器
        /// </summary>
        public void OnTriggerPlayerExit()
        {
            // Clears the flag, tells GalleryManager, then returns the display to the booth
            // thumbnail through OnPlayerExit.
            IsPlayerInside = false;

            if (debugMode)
            {
                Debug.Log($"{Time.frameCount}[BoothController] Player exited booth: {name}");
            }

            // 通知管理器
            GalleryManager.Instance.ClearCurrentBooth(this);

            // 处理退出逻辑
            OnPlayerExit();
        }

        /// <summary>
        /// 玩家进入展馆时调用
        /// </summary>
        public void OnPlayerEnter()
        {            
            // Chooses the first view from navigationMode. Progress is reset first when
            // resetProgressOnEnter is set.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} Player entered, NavigationMode: {navigationMode}");
            }
            
            // 重置状态（仅在需要时）
            if (resetProgressOnEnter)
            {
                // The SubTopic page bounds are left as they were. They have no effect while
                // currentSubTopicIndex is -1.
                currentMediaIndex = 0;
                currentGalleryPageIndex = 0;
                currentSubTopicIndex = -1;
                currentSubTopicPageIndex = 0;
            }

            // Only the three listed modes are handled. Any other navigationMode value leaves the
            // view unchanged.
            switch (navigationMode)
            {
                case GalleryNavigationMode.DirectToMedia:
                    // ShowGalleryPage enters grid mode again by itself. When no page exists yet,
                    // it logs an error, and the grid view set here stays with the booth title.
                    ShowGridMode();
                    ShowGalleryPage(currentGalleryPageIndex);
                    break;
                    
                case GalleryNavigationMode.SubTopicSelection:
                    // ShowSubTopicSelectionMode also sets currentSubTopicIndex back to -1, so even
                    // without the reset above, entering shows the selection rather than an earlier
                    // SubTopic.
                    ShowSubTopicSelectionMode();
                    break;

                case GalleryNavigationMode.KeepBoothThumbnail:
                    // KeepBoothThumbnail stays on the current view and only refreshes the button
                    // visibility.
                    UpdateNavigationButtons();
                    break;
            }
        }
        
        /// <summary>
        /// 玩家离开展馆
        /// </summary>
        public void OnPlayerExit()
        {
            // 返回到展馆缩略图模式
            ShowBoothThumbnails();
        }

        #endregion

        #region UI Navigation

        /// <summary>
        /// 下一页按钮点击
        /// </summary>
        private void OnNextPageButtonClick()
        {
            // Handles three cases: browsing one SubTopic, choosing among SubTopic selection pages,
            // or paging through every media page.
            Debug.Log($"[BoothController] {name} next page button clicked");
            // In SubTopicSelection with a SubTopic open, paging wraps inside that SubTopic's
            // inclusive range.
            if (navigationMode == GalleryNavigationMode.SubTopicSelection && currentSubTopicIndex >= 0)
            {
                // 在 SubTopic 浏览模式下，循环在当前 SubTopic 的页面范围内
                currentGalleryPageIndex++;
                // Example: with the range 2 to 4, stepping from page 4 goes back to 2.
                if (currentGalleryPageIndex > currentSubTopicPageEndIndex)
                {
                    currentGalleryPageIndex = currentSubTopicPageStartIndex;
                }
            }
            else if (navigationMode == GalleryNavigationMode.SubTopicSelection)
            {
                // 在 SubTopicSelection 选择模式下，循环浏览 SubTopic 页面
                currentSubTopicPageIndex++;
                // On the selection screen, the selection pages wrap. With 3 pages, index 2 steps
                // to 0.
                if (currentSubTopicPageIndex >= subTopicPageControllers.Count)
                {
                    currentSubTopicPageIndex = 0;
                }
                // The early return skips ShowGalleryPage, so the grid never shows while the
                // selection screen is up.
                ShowSubTopicPage(currentSubTopicPageIndex);
                return;
            }
            else
            {
                currentGalleryPageIndex++;
                // Wraps over every page. With 3 pages, 2 steps to 0. With no pages the index
                // becomes 0, and ShowGalleryPage logs it as invalid.
                if (currentGalleryPageIndex >= galleryPageControllers.Count)
                {
                    currentGalleryPageIndex = 0;
                }
            }
            // Shows the page and also resets the grid UI and the title to the page's SubTopic.
            ShowGalleryPage(currentGalleryPageIndex);
        }

        /// <summary>
        /// 上一页按钮点击
        /// </summary>
        private void OnPreviousPageButtonClick()
        {
            // Mirrors OnNextPageButtonClick, stepping backward with the same wrap rules.
            Debug.Log($"[BoothController] {name} previous page button clicked");
            if (navigationMode == GalleryNavigationMode.SubTopicSelection && currentSubTopicIndex >= 0)
            {
                // 在 SubTopic 浏览模式下，循环在当前 SubTopic 的页面范围内
                currentGalleryPageIndex--;
                // Example: with the range 2 to 4, stepping back from page 2 goes to 4.
                if (currentGalleryPageIndex < currentSubTopicPageStartIndex)
                {
                    currentGalleryPageIndex = currentSubTopicPageEndIndex;
                }
            }
            else if (navigationMode == GalleryNavigationMode.SubTopicSelection)
            {
                // 在 SubTopicSelection 选择模式下，循环浏览 SubTopic 页面
                currentSubTopicPageIndex--;
                if (currentSubTopicPageIndex < 0)
                {
                    // With 3 selection pages, 0 steps back to 2. With none, the index becomes -1
                    // and ShowSubTopicPage returns early with a warning.
                    currentSubTopicPageIndex = subTopicPageControllers.Count - 1;
                }
                ShowSubTopicPage(currentSubTopicPageIndex);
                return;
            }
            else
            {
                currentGalleryPageIndex--;
                if (currentGalleryPageIndex < 0)
                {
                    // Wraps to the last page. With no pages the index becomes -1, and
                    // ShowGalleryPage rejects it.
                    currentGalleryPageIndex = galleryPageControllers.Count - 1;
                }
            }
            ShowGalleryPage(currentGalleryPageIndex);
        }

        /// <summary>
        /// 下一张照片按钮点击
        /// </summary>
        private void OnNextPhotoButtonClick()
        {
            // Walks allMediaItems globally, so it can step past the end of the open SubTopic into
            // the next one. Example: with 7 items, index 6 steps to 0.
            Debug.Log($"[BoothController] {name} next photo button clicked");
            currentMediaIndex++;
            if (currentMediaIndex >= allMediaItems.Count)
            {
                // With an empty list the index becomes 0, and ShowSingleMediaItem logs that no
                // media is loaded.
                currentMediaIndex = 0;
            }
            ShowSingleMediaItem(currentMediaIndex);
        }

        /// <summary>
        /// 上一张照片按钮点击
        /// </summary>
        private void OnPreviousPhotoButtonClick()
        {
            Debug.Log($"[BoothController] {name} previous photo button clicked");
            currentMediaIndex--;
            if (currentMediaIndex < 0)
            {
                // Example: with 7 items, index 0 steps back to 6. If the index was -1, as after
                // opening a cover that belongs to no SubTopic, it becomes -2 and then wraps to the
                // last item.
                currentMediaIndex = allMediaItems.Count - 1;
            }
            ShowSingleMediaItem(currentMediaIndex);
        }

        /// <summary>
        /// 播放视频按钮点击
        /// </summary>
        private void OnPlayVideoButtonClick()
        {
            // Only a YouTubeVideoSO item is played. For any other item, or none, the click does
            // nothing.
            Debug.Log($"[BoothController] {name} play video button clicked");
            var youtubeVideoSO = currentMediaItem as YouTubeVideoSO;
            if (youtubeVideoSO != null)
            {
                // Replays the URL in the embedded player. The button is shown only for a YouTube
                // item that is not 360.
                youtubeSimplified.PlayUrl(youtubeVideoSO.YoutubeURL);
            }
        }

        /// <summary>
        /// 打开360视频按钮点击
        /// </summary>
        private void OnOpen360VideoButtonClick()
        {
            Debug.Log($"[BoothController] {name} open 360 video button clicked");
            // Playback is left to whichever listener handles PlayVideo360. It receives the URL and
            // the item.
            var youtubeVideoSO = currentMediaItem as YouTubeVideoSO;
            if (youtubeVideoSO != null)
            {
                // This is the only path that raises PlayVideo360 for the 360 player.
                GameEventManager.Invoke(GameEvent.PlayVideo360, new GameEventData(youtubeVideoSO.YoutubeURL, youtubeVideoSO));
            }
            else
            {
                Debug.LogError($"[BoothController] {name} current media item is not a YouTube video!");
            }
        }

        /// <summary>
        /// 关闭360视频按钮点击
        /// </summary>
        private void OnClose360VideoButtonClick()
        {
            Debug.Log($"[BoothController] {name} close 360 video button clicked");
            // Raises StopVideo360 with no data, and this class changes no UI state for it.
            GameEventManager.Invoke(GameEvent.StopVideo360);
        }

        /// <summary>
        /// 返回grid模式按钮点击
        /// </summary>
        private void OnReturnToGridModeButtonClick()
        {
            // Climbs one level: single media goes to the grid, the grid goes to the SubTopic
            // selection or the booth thumbnail, and the selection goes to the booth thumbnail.
            Debug.Log($"[BoothController] {name} Return button clicked. Current state: {currentViewState}");

            switch (currentViewState)
            {
                case BoothViewState.SingleMedia:
                    // 从单媒体体返回到当前画廊页面
                    ShowGalleryPage(currentGalleryPageIndex);
                    break;

                // Grid state is reached both from SubTopic browsing and from DirectToMedia or
                // KeepBoothThumbnail, so the mode decides where return goes.
                case BoothViewState.MediaGrid:
                    // SubTopicSelection 模式下需要返回到 SubTopic 选择，否则返回 booth thumbnail
                    if (navigationMode == GalleryNavigationMode.SubTopicSelection)
                    {
                        // 重置 SubTopic 浏览状态
                        currentSubTopicIndex = -1;
                        // Returning to the selection always starts at its first page.
                        currentSubTopicPageIndex = 0;
                        ShowSubTopicSelectionMode();
                    }
                    else
                    {
                        ShowBoothThumbnails();
                    }
                    break;

                case BoothViewState.SubTopicSelection:
                    // The selection screen goes straight back to the booth thumbnail.
                    ShowBoothThumbnails();
                    break;

                case BoothViewState.BoothThumbnail:
                    // The button is hidden in this state, so this case is reached only through the
                    // debug helper.
                    Debug.LogWarning($"[BoothController] {name} Already at BoothThumbnail level");
                    break;
            }
        }

        /// <summary>
        /// 照片选择按钮点击
        /// </summary>
        private void OnThumbnailSelectButtonClick(MediaItemBaseSO mediaItem)
        {
            // Raised by a GalleryPageController for one of its page items.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} thumbnail select button clicked: {mediaItem.MediaID}");
            }
            // The overload called next sets currentMediaItem again and finds the item's global
            // index with IndexOf.
            currentMediaItem = mediaItem;
            ShowSingleMediaItem(mediaItem);
        }
        
        #endregion

        #region View State Management

        /// <summary>
        /// 显示网格模式
        /// </summary>
        private void ShowGridMode()
        {
            // The state is set first, because UpdateNavigationButtons below reads it.
            currentViewState = BoothViewState.MediaGrid;

            // 调整UI可见性
            gridModeUI.SetActive(true);
            // Exactly one of the three UI roots stays active. The selection UI is optional, hence
            // the null check.
            if (subTopicGridUI != null) subTopicGridUI.SetActive(false);
            singleMediaUI.SetActive(false);

            // 隐藏播放视频按钮
            open360VideoButton.gameObject.SetActive(false);
            // All video controls are hidden in the grid.
            playVideoButton.gameObject.SetActive(false);
            close360VideoButton.gameObject.SetActive(false);
            // The booth cover image is hidden while browsing media.
            boothThumbnailImage?.gameObject.SetActive(false);

            // 显示 booth 介绍
            ShowBoothMsg();

            // 更新按钮状态
            UpdateNavigationButtons();
            
            // ShowGalleryPage calls this method on every page change, so this log repeats each
            // time.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} View state changed to: {currentViewState}");
            }
        }

        /// <summary>
        /// 显示SubTopic选择模式
        /// </summary>
        private void ShowSubTopicSelectionMode()
        {
            // The state is set before the buttons are computed.
            currentViewState = BoothViewState.SubTopicSelection;
            // The selection browses no SubTopic, so one left open (e.g. by leaving the booth)
            // no longer steers the page buttons.
            currentSubTopicIndex = -1;

            // 调整UI可见性
            if (subTopicGridUI != null) subTopicGridUI.SetActive(true);
            // Only the selection UI stays visible.
            gridModeUI.SetActive(false);

            singleMediaUI.SetActive(false);

            // 隐藏播放视频按钮
            open360VideoButton.gameObject.SetActive(false);
            playVideoButton.gameObject.SetActive(false);
            close360VideoButton.gameObject.SetActive(false);
            // The cover image is hidden on the selection screen as well.
            boothThumbnailImage?.gameObject.SetActive(false);

            // 显示 booth 介绍
            ShowBoothMsg();

            // Shows the remembered selection page. If the pages are not built yet, it warns and
            // returns, but the buttons are still updated below.
            ShowSubTopicPage(currentSubTopicPageIndex);

            // 更新按钮状态
            UpdateNavigationButtons();
            
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} View state changed to: {currentViewState}");
            }
        }

        /// <summary>
        /// 显示单张媒体模式
        /// </summary>
        private void ShowSingleMediaMode()
        {
            // Only switches the UI roots and the buttons. The caller, ShowSingleMediaItem, picks
            // the photo or video display.
            currentViewState = BoothViewState.SingleMedia;
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} showing single media mode", gameObject);
            }
            
            // 调整UI可见性
            gridModeUI.SetActive(false);
            if (subTopicGridUI != null) subTopicGridUI.SetActive(false);
            singleMediaUI.SetActive(true);
            
            // The button counts depend on currentSubTopicIndex and the list sizes, not on the
            // item, so running before the item is set still gives the right result.
            UpdateNavigationButtons();
            
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} View state changed to: {currentViewState}");
            }
        }

        /// <summary>
        /// 显示展馆缩略图模式
        /// </summary>
        private void ShowBoothThumbnails()
        {
            // This view also serves as the starting point when the booth is created and whenever
            // the player leaves.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} showing booth thumbnails with {boothData.SubTopics.Count} sub-topics");
            }

            // The buttons are computed from this state below.
            currentViewState = BoothViewState.BoothThumbnail;

            // 调整UI可见性
            gridModeUI.SetActive(false);
            if (subTopicGridUI != null) subTopicGridUI.SetActive(false);
            // The booth thumbnail view reuses singleMediaUI and photoDisplayImage to show the
            // cover image. It is therefore shown here, and the video and its controls are hidden.
            singleMediaUI.SetActive(true);
            boothThumbnailImage?.gameObject.SetActive(true);
            photoDisplayImage.gameObject.SetActive(true);
            // Hiding the player object stops a regular video from staying visible behind the
            // cover.
            youtubeSimplified.gameObject.SetActive(false);

            // 隐藏播放视频按钮
            open360VideoButton.gameObject.SetActive(false);
            playVideoButton.gameObject.SetActive(false);
            close360VideoButton.gameObject.SetActive(false);

            // In this state the return, page and photo buttons are all hidden.
            UpdateNavigationButtons();
            
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} View state changed to: {currentViewState}");
            }

            // 显示图片
            if (boothData.ThumbnailMediaItem != null)
            {
                // The cover is set only when ThumbnailMediaItem exists. Otherwise
                // photoDisplayImage keeps whatever sprite it last had.
                photoDisplayImage.sprite = boothData.ThumbnailMediaItem.Thumbnail;
                photoDisplayImage.preserveAspect = true;
                if (boothThumbnailImage != null)
                {
                    boothThumbnailImage.sprite = boothData.ThumbnailMediaItem.Thumbnail;
                    boothThumbnailImage.preserveAspect = true;
                }
            }

            // 刷新展馆标题（避免 SingleMedia 后标题残留媒体标题）
            boothTitleText.text = boothData.GetBoothLocalizedTitle();

            // Sets the media title and description back to the booth's.
            ShowBoothMsg();
        }

        /// <summary>
        /// 点击展馆缩略图
        /// </summary>
        public void OnBoothThumbnailClick()
        {
            // A booth cover item takes priority over navigationMode. Return then leads to
            // ShowGalleryPage on the remembered page.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} booth thumbnail clicked");
            }

            // 优先显示 BoothSO 启用的缩略图媒体
            if (boothData?.ThumbnailMediaItem != null)
            {
                // currentMediaIndex becomes the cover's position in allMediaItems, or -1 when the
                // cover is in no SubTopic. In that case next photo goes to item 0, because -1 + 1
                // = 0.
                ShowSingleMediaItem(boothData.ThumbnailMediaItem);
                return;
            }

            // Without a cover item, the mode chooses between the grid and the SubTopic selection.
            switch (navigationMode)
            {
                case GalleryNavigationMode.DirectToMedia:
                // KeepBoothThumbnail builds no SubTopic pages, so its cover opens the media grid.
                case GalleryNavigationMode.KeepBoothThumbnail:
                    // ShowGalleryPage switches to grid mode again, and sets the title from the
                    // page's SubTopic.
                    ShowGridMode();
                    ShowGalleryPage(currentGalleryPageIndex);
                    break;

                case GalleryNavigationMode.SubTopicSelection:
                    // Always starts browsing from the selection screen.
                    ShowSubTopicSelectionMode();
                    break;
            }
        }

        /// <summary>
        /// 显示展馆标题和描述
        /// </summary>
        private void ShowBoothMsg()
        {
            // Writes the booth title into mediaTitleText, not boothTitleText. ShowGalleryPage then
            // replaces it with the SubTopic title.
            mediaTitleText.text = boothData.GetBoothLocalizedTitle();
            mediaDescriptionText.text = boothData.GetBoothLocalizedDescription();
        }

        /// <summary>
        /// 按当前视图状态刷新媒体标题（用于语言切换时保持 SubTopic 标题不被 booth 标题覆盖）
        /// </summary>
        private void UpdateMediaTitleForCurrentState()
        {
            // In the grid, the title comes from the SubTopic that owns the visible page.
            if (currentViewState == BoothViewState.MediaGrid)
            {
                // Uses the first-page map. Example: with first pages [0, -1, 3], page 2 belongs to
                // SubTopic 0.
                int subTopicIndex = GetSubTopicIndexForPage(currentGalleryPageIndex);
                // Bounds are checked again, because the index lists and boothData.SubTopics are
                // read separately.
                if (subTopicIndex >= 0 && boothData?.SubTopics != null && subTopicIndex < boothData.SubTopics.Count)
                {
                    var subTopic = boothData.SubTopics[subTopicIndex];
                    if (subTopic != null)
                    {
                        mediaTitleText.text = subTopic.GetLocalizedTitle();
                        if (debugMode)
                        {
                            Debug.Log($"[BoothController] {name} Updated title to SubTopic: {subTopic.SubTopicID}");
                        }
                        return;
                    }
                }
                // 未匹配到 SubTopic：退回 booth 标题
                ShowBoothMsg();
                // A page with no matching SubTopic falls back to the booth title and description.
                return;
            }

            // SingleMedia is left out here. RefreshLocalizedTexts handles that state itself before
            // calling this method.
            if (currentViewState == BoothViewState.SubTopicSelection || currentViewState == BoothViewState.BoothThumbnail)
            {
                ShowBoothMsg();
            }
        }

        /// <summary>
        /// 根据全局页面索引查找所属 SubTopic 索引
        /// </summary>
        /// <param name="pageIndex">全局页面索引</param>
        /// <returns>SubTopic 索引，未找到返回 -1</returns>
        private int GetSubTopicIndexForPage(int pageIndex)
        {
            // Before the gallery build records its first SubTopic, every page maps to -1.
            if (subTopicFirstPageIndices == null || subTopicFirstPageIndices.Count == 0)
            {
                return -1;
            }

            // Scans from the last SubTopic down and returns the first start at or below the page.
            // Example: with [0, -1, 3], page 4 gives 2 and page 2 gives 0. Entries of -1 are
            // skipped.
            for (int i = subTopicFirstPageIndices.Count - 1; i >= 0; i--)
            {
                if (subTopicFirstPageIndices[i] >= 0 && pageIndex >= subTopicFirstPageIndices[i])
                {
                    return i;
                }
            }
            // Reached only when the page comes before every recorded start, such as a negative
            // index.
            return -1;
        }

        #endregion

        /// <summary>
        /// Sets the return button, the page button container and the photo buttons from
        /// currentViewState, navigationMode and the sizes of the current scope. It runs from each
        /// Show* view method after the state is set.
        /// </summary>
        private void UpdateNavigationButtons()
        {
            // 更新返回按钮可见性
            bool showReturnButton = false;
            // The cover image being assigned stands for having a thumbnail level to return to.
            bool hasBoothThumbnail = boothThumbnailImage != null;

            switch (currentViewState)
            {
                case BoothViewState.BoothThumbnail:
                    // booth thumbnail 是起点，没有更上一级
                    showReturnButton = false;
                    break;
                case BoothViewState.SubTopicSelection:
                    // 有 image 时返回 booth thumbnail，没有 image 则保持原有行为（返回自身 = 显示按钮）
                    showReturnButton = hasBoothThumbnail;
                    break;
                case BoothViewState.MediaGrid:
                    // SubTopicSelection 模式下直接进入的某个 SubTopic 页面集合，返回应回到 SubTopic 选择或 booth
                    if (navigationMode == GalleryNavigationMode.SubTopicSelection)
                    {
                        showReturnButton = true;
                    }
                    else
                    {
                        showReturnButton = hasBoothThumbnail;
                    }
                    break;
                case BoothViewState.SingleMedia:
                    // The single view can always return to its grid page.
                    showReturnButton = true;
                    break;
            }

            // Visibility alone decides whether the return action can be reached.
            returnButton.gameObject.SetActive(showReturnButton);

            // 更新翻页按钮可见性（多页才显示）
            bool showPageButtons = false;
            bool showPhotoButtons = false;

            // Page buttons appear only when the current scope has more than one page. Photo
            // buttons appear only in the single view.
            if (currentViewState == BoothViewState.SubTopicSelection)
            {
                // Counts selection pages, which are being built over frames, so the result can
                // grow on later calls.
                showPageButtons = subTopicPageControllers != null && subTopicPageControllers.Count > 1;
            }
            else if (currentViewState == BoothViewState.MediaGrid)
            {
                if (navigationMode == GalleryNavigationMode.SubTopicSelection && currentSubTopicIndex >= 0)
                {
                    // Bounds are inclusive. Example: the range 2 to 4 gives 3 pages, so the
                    // buttons show.
                    int pageCount = currentSubTopicPageEndIndex - currentSubTopicPageStartIndex + 1;
                    showPageButtons = pageCount > 1;
                }
                else
                {
                    // Outside SubTopic browsing, the count is every gallery page built so far.
                    showPageButtons = galleryPageControllers != null && galleryPageControllers.Count > 1;
                }
            }
            else if (currentViewState == BoothViewState.SingleMedia)
            {
                // Counts the items of the open SubTopic. Example: first media [0, -1, 5] with 9
                // items: SubTopic 0 runs from 0 to 4, which is 5 items, and SubTopic 2 has no
                // later start, so it runs from 5 to 8, which is 4 items.
                if (navigationMode == GalleryNavigationMode.SubTopicSelection && currentSubTopicIndex >= 0)
                {
                    // 当前 SubTopic 的媒体数量
                    int startMedia = currentSubTopicIndex < subTopicFirstMediaIndices.Count
                        ? subTopicFirstMediaIndices[currentSubTopicIndex]
                        : 0;
                    // Ends before the first media of the next SubTopic that has media, as the
                    // page range does; empty ones (-1) are skipped.
                    int nextFirstMedia = subTopicFirstMediaIndices.Skip(currentSubTopicIndex + 1).FirstOrDefault(i => i >= 0);
                    // A result of 0 from FirstOrDefault means no later SubTopic has media, so the
                    // count runs to the end of allMediaItems.
                    int endMedia = nextFirstMedia > 0 ? nextFirstMedia - 1 : allMediaItems.Count - 1;
                    int mediaCount = endMedia - startMedia + 1;
                    // The photo buttons are shown for the SubTopic's own count, but
                    // OnNextPhotoButtonClick still steps through the whole list.
                    showPhotoButtons = mediaCount > 1;
                }
                else
                {
                    // Outside SubTopic browsing, the photo buttons depend on the total media
                    // count.
                    showPhotoButtons = allMediaItems != null && allMediaItems.Count > 1;
                }
            }

            // The page buttons are toggled as a group through their container. The photo buttons
            // are toggled one by one below.
            if (changePageButtonContainer != null)
            {
                changePageButtonContainer.SetActive(showPageButtons);
            }
            // Null checks allow either photo button to be left unassigned.
            if (nextPhotoButton != null) nextPhotoButton.gameObject.SetActive(showPhotoButtons);
            if (previousPhotoButton != null) previousPhotoButton.gameObject.SetActive(showPhotoButtons);

            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} Navigation buttons updated - Return: {showReturnButton}, PageButtons: {showPageButtons}, PhotoButtons: {showPhotoButtons}");
            }
        }

        /// <summary>
        /// 按全局索引显示单张媒体（画廊模式使用全局索引）
        /// </summary>
        /// <param name="photoIndex">全局媒体索引</param>
        public void ShowSingleMediaItem(int photoIndex)
        {
            // Checks for an empty list first, then the range, so an empty list logs that no media
            // is loaded rather than that the index is out of range.
            if (allMediaItems == null || allMediaItems.Count == 0)
            {
                Debug.LogError($"[BoothController] {name} has no media items loaded!");
                return;
            }
            // Bounds cover 0 to Count - 1. Example: with 7 items, index 7 is rejected.
            if (photoIndex < 0 || photoIndex >= allMediaItems.Count)
            {
                Debug.LogError($"[BoothController] {name} photoIndex {photoIndex} out of range (0..{allMediaItems.Count - 1})");
                return;
            }

            // allMediaItems holds no nulls when built by InitializeGalleryPage, so the null check
            // below covers any other source.
            var mediaItem = allMediaItems[photoIndex];

            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} showing single media item with {mediaItem.MediaID} (global index {photoIndex})");
            }

            // A null item logs an error and leaves the view unchanged.
            if (mediaItem == null)
            {
                Debug.LogError($"[BoothController] {name} target media item is null!");
                return;
            }

            // 记录全局索引
            currentMediaIndex = photoIndex;

            // The overload finds the index again with IndexOf, which returns the first match. An
            // item listed at both 2 and 6 and shown through index 6 leaves currentMediaIndex at 2.
            ShowSingleMediaItem(mediaItem);
        }

        /// <summary>
        /// 按 MediaItem 显示单张媒体（SubTopicSelection 模式使用）
        /// </summary>
        /// <param name="mediaItem">要显示的媒体项</param>
        /// <param name="parentSubTopic">所属 SubTopic</param>
        public void ShowSingleMediaItem(MediaItemBaseSO mediaItem, SubTopicSO parentSubTopic = null)
        {
            // Switches to the single view, writes the item's texts, then chooses the display by
            // type: PhotoSO first, then a 360 YouTubeVideoSO, then any other YouTubeVideoSO. An
            // item of another type leaves the previous image or video visible.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} showing single media mode with {mediaItem.MediaID}", gameObject);
            }

            // 切换到单张视图
            ShowSingleMediaMode();

            // 更新媒体项信息
            currentMediaItem = mediaItem;

            // 设置当前媒体索引（如果 allMediaItems 已加载则可定位；否则保持为 -1）
            currentMediaIndex = allMediaItems != null ? allMediaItems.IndexOf(mediaItem) : -1;

            // 更新UI文本
            mediaTitleText.text = mediaItem.GetLocalizedTitle();
            // The title and description come from the item itself until the view changes or the
            // language refresh rewrites them.
            mediaDescriptionText.text = mediaItem.GetLocalizedDescription();

            // 进入单媒体模式时隐藏缩略图区域（它只是首页入口）
            boothThumbnailImage?.gameObject.SetActive(false);

            // 根据媒体类型调整显示
            var photoSO = mediaItem as PhotoSO;
            // Photos show their Thumbnail sprite in photoDisplayImage. No separate full image is
            // loaded here.
            if (photoSO != null)
            {
                if (debugMode)
                {
                    Debug.Log($"[BoothController] {name} showing photo mode", gameObject);
                }
                photoDisplayImage.gameObject.SetActive(true);
                youtubeSimplified.gameObject.SetActive(false);
                // preserveAspect, set below, keeps the sprite's proportions inside the image rect.
                photoDisplayImage.sprite = photoSO.Thumbnail;
                // 隐藏播放视频按钮
                open360VideoButton.gameObject.SetActive(false);
                playVideoButton.gameObject.SetActive(false);

                // The return stops the YouTube checks below from running for a photo.
                photoDisplayImage.preserveAspect = true;
                return;
            }

            var youtube360Video = mediaItem as YouTubeVideoSO;
            // Must be checked before the general YouTube branch. Otherwise a 360 item would play
            // in the flat embedded player.
            if (youtube360Video != null && youtube360Video.Is360Video)
            {
                if (debugMode)
                {
                    Debug.Log($"[BoothController] {name} showing YouTube 360 video mode", gameObject);
                }
                photoDisplayImage.gameObject.SetActive(true);
                youtubeSimplified.gameObject.SetActive(false);
                // The 360 item shows its thumbnail. Playback starts only through the open 360
                // button.
                photoDisplayImage.sprite = youtube360Video.Thumbnail;
                // 显示播放视频按钮
                open360VideoButton.gameObject.SetActive(true);
                // Only the 360 button is offered. playVideoButton would replay the URL in the flat
                // player.
                playVideoButton.gameObject.SetActive(false);

                // 预缓存 360 视频以加速后续播放
                GameEventManager.Invoke(GameEvent.PreloadVideo360, new GameEventData(youtube360Video.YoutubeURL));

                return;
            }

            var youtubeVideoSO = mediaItem as YouTubeVideoSO;
            // Regular YouTube items play immediately when opened. The button only starts them
            // again.
            if (youtubeVideoSO != null)
            {
                if (debugMode)
                {
                    Debug.Log($"[BoothController] {name} showing YouTube video mode", gameObject);
                }
                photoDisplayImage.gameObject.SetActive(false);
                youtubeSimplified.gameObject.SetActive(true);
                // Playback starts at once. The player was activated on the line above.
                youtubeSimplified.PlayUrl(youtubeVideoSO.YoutubeURL);
                open360VideoButton.gameObject.SetActive(false);
                // The close 360 button is left as it was in every branch. The view switches above
                // have already hidden it.
                playVideoButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 切换指定索引的画廊页面
        /// </summary>
        /// <param name="pageIndex">页面索引</param>
        public void ShowGalleryPage(int pageIndex)
        {
            // Validates the index, switches to grid mode, then shows only the chosen page and sets
            // the title from its SubTopic.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} showing gallery page {pageIndex}");
            }
            // While pages are still being built, the count can be lower than the final total, so
            // an index that will later be valid can be rejected here.
            if (pageIndex < 0 || pageIndex >= galleryPageControllers.Count)
            {
                Debug.LogError($"[BoothController] {name} invalid page index {pageIndex} (0..{galleryPageControllers.Count - 1})");
                return;
            }

            // Runs on every page change, so the grid UI, the buttons and the booth message reset
            // before the SubTopic title is applied.
            ShowGridMode();
            currentGalleryPageIndex = pageIndex;
            // The debug Select helpers use this page.
            currentGalleryPageController = galleryPageControllers[pageIndex];

            // 显示当前页面，隐藏其他页面
            for (int i = 0; i < galleryPageControllers.Count; i++)
            {
                // Pages are hidden with a zero scale rather than SetActive, so their GameObjects
                // stay active while out of view.
                galleryPageControllers[i].gameObject.transform.localScale = (i == pageIndex) 
                    ? Vector3.one 
                    : Vector3.zero;
            }

            // 更新标题：切换页面时保持当前状态语义
            // - MediaGrid: 显示当前页所属 SubTopic 标题
            // - SubTopicSelection: 显示 booth 标题
            UpdateMediaTitleForCurrentState();
        }

        /// <summary>
        /// 切换指定索引的 SubTopic 页面（在 SubTopicSelection 选择模式下）
        /// </summary>
        public void ShowSubTopicPage(int pageIndex)
        {
            // Shows one selection page. It does not change the view state or the buttons.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} showing SubTopic page {pageIndex}");
            }

            // An empty list is reported as a warning. An out-of-range index is reported as an
            // error below.
            if (subTopicPageControllers == null || subTopicPageControllers.Count == 0)
            {
                Debug.LogWarning($"[BoothController] {name} has no SubTopic pages!");
                return;
            }

            // Range is 0 to Count - 1. With 2 pages, index 2 is rejected.
            if (pageIndex < 0 || pageIndex >= subTopicPageControllers.Count)
            {
                Debug.LogError($"[BoothController] {name} invalid SubTopic page index {pageIndex}");
                return;
            }

            // The index is stored only when valid, so a rejected call leaves the earlier value
            // unchanged.
            currentSubTopicPageIndex = pageIndex;

            // 显示当前页面，隐藏其他页面
            for (int i = 0; i < subTopicPageControllers.Count; i++)
            {
                // Hides the other selection pages with a zero scale, as ShowGalleryPage does for
                // media pages.
                subTopicPageControllers[i].gameObject.transform.localScale = (i == pageIndex)
                    ? Vector3.one
                    : Vector3.zero;
            }
        }

        /// <summary>
        /// 进入指定 SubTopic（从 SubTopicSelection 选择模式切换到 SubTopic 浏览模式）
        /// </summary>
        /// <param name="subTopicIndex">SubTopic 索引</param>
        public void EnterSubTopic(int subTopicIndex)
        {
            // Subscribed to every SubTopicGalleryPageController. The index given is a position in
            // boothData.SubTopics.
            if (debugMode)
            {
                Debug.Log($"[BoothController] {name} entering SubTopic {subTopicIndex}");
            }

            // 验证索引有效性
            if (subTopicIndex < 0 || subTopicIndex >= subTopicFirstPageIndices.Count)
            {
                // While the gallery build runs, this list covers only the SubTopics handled so
                // far, so a later one is rejected here until its pages exist.
                Debug.LogWarning($"[BoothController] {name} invalid SubTopic index: {subTopicIndex}");
                return;
            }

            // -1 marks a SubTopic that is null or has no items, so it opens nothing.
            int firstPageIndex = subTopicFirstPageIndices[subTopicIndex];
            if (firstPageIndex < 0)
            {
                Debug.LogWarning($"[BoothController] {name} SubTopic {subTopicIndex} has no pages");
                return;
            }

            // 隐藏缩略图
            boothThumbnailImage?.gameObject.SetActive(false);

            // 设置 SubTopic 浏览状态
            currentSubTopicIndex = subTopicIndex;
            // The start is the SubTopic's first page. The end is derived below.
            currentSubTopicPageStartIndex = firstPageIndex;

            // 计算结束页面：下一个 SubTopic 起始页的前一个，或最后一页
            if (subTopicIndex + 1 < subTopicFirstPageIndices.Count)
            {
                // The end of this SubTopic's range is one before the first page of the next
                // SubTopic that has pages; empty ones (-1) are skipped. When none follows, 0 is
                // read and the range runs to the last page of the gallery. Example: first pages
                // [0, -1, 3] make SubTopic 0 cover pages 0 to 2.
                int nextFirst = subTopicFirstPageIndices.Skip(subTopicIndex + 1).FirstOrDefault(i => i >= 0);
                // nextFirst can never be 0 here, because this SubTopic already holds page 0 or a
                // later one. So 0 can only come from FirstOrDefault finding no later start.
                currentSubTopicPageEndIndex = nextFirst > 0 ? nextFirst - 1 : galleryPageControllers.Count - 1;
            }
            else
            {
                // The last SubTopic runs to the last gallery page.
                currentSubTopicPageEndIndex = galleryPageControllers.Count - 1;
            }

            if (debugMode)
            {
                // Logs the inclusive page range used by the page buttons.
                Debug.Log($"[BoothController] {name} SubTopic {subTopicIndex} page range: {currentSubTopicPageStartIndex} to {currentSubTopicPageEndIndex}");
            }

            // 切换到 MediaGrid 模式
            ShowGridMode();

            // 切换到该 SubTopic 的第一页
            ShowGalleryPage(firstPageIndex);
        }

        /// <summary>
        /// 强制显示指定SubTopic目录的画廊第一页
        /// </summary>
        /// <param name="subTopicIndex">SubTopic 索引</param>
        public void ShowSubTopic(int subTopicIndex)
        {
            // Opens a SubTopic's first page without setting currentSubTopicIndex or the page
            // bounds. The page buttons then follow whatever browsing state was already set.
            if (boothData == null)
            {
                Debug.LogError($"[BoothController] {name} has no BoothSO assigned!");
                return;
            }

            // Same index bounds as EnterSubTopic, but reported as an error with the valid range.
            if (subTopicIndex < 0 || subTopicIndex >= subTopicFirstPageIndices.Count)
            {
                Debug.LogError($"[BoothController] {name} invalid subTopicIndex {subTopicIndex} (0..{subTopicFirstPageIndices.Count - 1})");
                return;
            }
            
            // -1 means no pages were made for this SubTopic.
            int firstPageIndex = subTopicFirstPageIndices[subTopicIndex];
            if (firstPageIndex < 0)
            {
                Debug.LogWarning($"[BoothController] {name} subTopic {subTopicIndex} has no media to show.");
                return;
            }

            // 设置当前媒体索引为该 SubTopic 第一个媒体
            int firstMediaIndex = subTopicIndex < subTopicFirstMediaIndices.Count ? subTopicFirstMediaIndices[subTopicIndex] : -1;
            // Checks against both -1 and the current length of allMediaItems.
            if (firstMediaIndex >= 0 && firstMediaIndex < allMediaItems.Count)
            {
                // Only the media position is set. ShowGalleryPage below does not read it.
                currentMediaIndex = firstMediaIndex;
            }

            // 直接显示画廊第一页
            ShowGalleryPage(firstPageIndex);
        }

        #region Debug Methods

        /// <summary>
        /// Debug: 模拟玩家进入
        /// </summary>
        private void SimulatePlayerEnter()
        {
            // Unlike OnTriggerPlayerEnter, this does not make the booth current in GalleryManager,
            // but it does run OnPlayerEnter.
            IsPlayerInside = true;
            OnPlayerEnter();
        }

        /// <summary>
        /// Debug: 模拟玩家离开
        /// </summary>
        private void SimulatePlayerExit()
        {
            // Skips the GalleryManager notice that OnTriggerPlayerExit sends, and only returns the
            // view to the booth thumbnail.
            IsPlayerInside = false;
            OnPlayerExit();
        }

        /// <summary>
        /// Debug: 模拟点击上一页按钮
        /// </summary>
        private void SimulatePreviousGalleryPage()
        {
            // Follows the same mode-dependent wrap rules as the previous page button.
            OnPreviousPageButtonClick();
        }

        /// <summary>
        /// Debug: 模拟点击下一页按钮
        /// </summary>
        private void SimulateNextGalleryPage()
        {
            // Follows the same mode-dependent wrap rules as the next page button.
            OnNextPageButtonClick();
        }

        /// <summary>
        /// Debug: 模拟点击第一个照片选择按钮
        /// </summary>
        private void Select1()
        {
            // Raises the visible page's thumbnail event for its first item. It relies on a page
            // having been shown so that currentGalleryPageController is set.
            currentGalleryPageController.thumbnailSelectButtonClickEvent?.Invoke(currentGalleryPageController.MediaItems[0]);
        }
        /// <summary>
        /// Debug: 模拟点击第二个照片选择按钮
        /// </summary>
        private void Select2()
        {
            // Reads the page's second item. A page holding fewer items makes this index invalid.
            currentGalleryPageController.thumbnailSelectButtonClickEvent?.Invoke(currentGalleryPageController.MediaItems[1]);
        }
        /// <summary>
        /// Debug: 模拟点击第三个照片选择按钮
        /// </summary>
        private void Select3()
        {
            // Reads the third item of the visible page. The last page of a SubTopic can hold fewer
            // items.
            currentGalleryPageController.thumbnailSelectButtonClickEvent?.Invoke(currentGalleryPageController.MediaItems[2]);
        }
        /// <summary>
        /// Debug: 模拟点击第四个照片选择按钮
        /// </summary>
        private void Select4()
        {
            // Reads the fourth item, the last slot of a page.
            currentGalleryPageController.thumbnailSelectButtonClickEvent?.Invoke(currentGalleryPageController.MediaItems[3]);
        }
        /// <summary>
        /// Debug: 模拟点击上一张照片按钮
        /// </summary>
        private void SimulatePreviousPhoto()
        {
            // Steps back through allMediaItems with the same global wrap as the button.
            OnPreviousPhotoButtonClick();
        }

        /// <summary>
        /// Debug: 模拟点击下一张照片按钮
        /// </summary>
        private void SimulateNextPhoto()
        {
            // Steps forward through allMediaItems, wrapping from the last item to the first.
            OnNextPhotoButtonClick();
        }

        /// <summary>
        /// Debug: 模拟点击打开360视频按钮
        /// </summary>
        private void SimulateOpen360Video()
        {
            // Has an effect only when the current item is a YouTubeVideoSO. Otherwise it logs an
            // error.
            OnOpen360VideoButtonClick();
        }

        /// <summary>
        /// Debug: 模拟点击关闭360视频按钮
        /// </summary>
        private void SimulateClose360Video()
        {
            // Raises StopVideo360 whatever the view state is.
            OnClose360VideoButtonClick();
        }

        /// <summary>
        /// Debug: 模拟点击播放视频按钮
        /// </summary>
        private void SimulatePlayVideo()
        {
            // Replays the current YouTube item, if there is one, in the embedded player.
            OnPlayVideoButtonClick();
        }

        /// <summary>
        /// Debug: 模拟返回grid模式
        /// </summary>
        private void SimulateReturnToGridMode()
        {
            // Climbs one view level, as the return button does.
            OnReturnToGridModeButtonClick();
        }

        /// <summary>
        /// Debug: 进入 SubTopic 选择模式（SubTopicSelection）
        /// </summary>
        private void DebugShowSubTopicSelection()
        {
            // Switches the mode at runtime. Selection pages are built only in Initialize when the
            // serialized mode is SubTopicSelection, so without them this shows no selection page.
            navigationMode = GalleryNavigationMode.SubTopicSelection;
            // 重置浏览状态
            currentSubTopicIndex = -1;
            // Leaves SubTopic browsing and starts at the first selection page, as the return
            // button does from the grid.
            currentSubTopicPageIndex = 0;
            ShowSubTopicSelectionMode();
        }

        /// <summary>
        /// Debug: 进入 SubTopic 0
        /// </summary>
        private void DebugEnterSubTopic0()
        {
            // Indices are positions in boothData.SubTopics and follow EnterSubTopic's validation.
            EnterSubTopic(0);
        }

        /// <summary>
        /// Debug: 进入 SubTopic 1
        /// </summary>
        private void DebugEnterSubTopic1()
        {
            // Opens the second SubTopic's page range, if it has pages.
            EnterSubTopic(1);
        }

        /// <summary>
        /// Debug: 进入 SubTopic 2
        /// </summary>
        private void DebugEnterSubTopic2()
        {
            // Opens the third SubTopic. It is rejected when that SubTopic is empty or not yet
            // built.
            EnterSubTopic(2);
        }

        /// <summary>
        /// Debug: 进入 SubTopic 3
        /// </summary>
        private void DebugEnterSubTopic3()
        {
            // Opens the fourth SubTopic under the same rules.
            EnterSubTopic(3);
        }

        /// <summary>
        /// Debug: SubTopic 选择页面上一页
        /// </summary>
        private void DebugPrevSubTopicPage()
        {
            // Unlike the page buttons, these helpers check for an empty list first, so the index
            // never leaves the valid range.
            if (subTopicPageControllers == null || subTopicPageControllers.Count == 0)
            {
                Debug.LogWarning($"[BoothController] {name} no SubTopic pages to navigate.");
                return;
            }
            currentSubTopicPageIndex--;
            // Wraps backward. With 3 pages, 0 becomes 2.
            if (currentSubTopicPageIndex < 0) currentSubTopicPageIndex = subTopicPageControllers.Count - 1;
            ShowSubTopicPage(currentSubTopicPageIndex);
        }

        /// <summary>
        /// Debug: SubTopic 选择页面下一页
        /// </summary>
        private void DebugNextSubTopicPage()
        {
            if (subTopicPageControllers == null || subTopicPageControllers.Count == 0)
            {
                Debug.LogWarning($"[BoothController] {name} no SubTopic pages to navigate.");
                return;
            }
            currentSubTopicPageIndex++;
            // Wraps forward. With 3 pages, 2 becomes 0.
            if (currentSubTopicPageIndex >= subTopicPageControllers.Count) currentSubTopicPageIndex = 0;
            ShowSubTopicPage(currentSubTopicPageIndex);
        }

        /// <summary>
        /// Debug: 打印展馆信息
        /// </summary>
        private void DebugPrintBoothInfo()
        {
            // Logs the booth data as configured, not the pages built at runtime.
            if (boothData == null)
            {
                Debug.Log($"[BoothController] {name} has no BoothSO assigned!");
                return;
            }

            Debug.Log($"[BoothController] {name} Info:");
            Debug.Log($"  - Booth ID: {boothData.BoothID}");
            Debug.Log($"  - Title: {boothData.GetBoothLocalizedTitle()}");
            // These counts come from BoothSO and can differ from allMediaItems, which drops null
            // items and skips null SubTopics.
            Debug.Log($"  - Sub-Topics: {boothData.GetSubTopicCount()}");
            Debug.Log($"  - Total Media: {boothData.GetTotalMediaCount()}");
            Debug.Log($"  - Auto Load On Enter: {boothData.AutoLoadOnEnter}");
            Debug.Log($"  - Auto Unload On Exit: {boothData.AutoUnloadOnExit}");
        }

        #endregion
    }
}
