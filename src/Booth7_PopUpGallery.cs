/*
 * Builds a horizontally scrolling pop-up gallery: each PhotoSO or YouTubeVideoSO in
 * subTopic.MediaItems gets a page under the scroll content, and navigation centres the chosen page
 * in the viewport. Start builds the pages and wires the buttons, leaving the content root hidden
 * until Show. Each navigation step rebuilds navigationTargets from the current children, with
 * currentImageIndex as the clamped cursor into it. Pages and title re-read localized text on
 * enable and on LanguageSelected events while enabled.
 */
using System.Collections.Generic;
using DG.Tweening;
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.UI;

public class Booth7_PopUpGallery : MonoBehaviour
{
    public bool autoInitialize;

    public SubTopicSO subTopic;

    public Text subTopicTitleText;
    public GameObject contentRootObject;

    public Button closeButton;
    public Button previousImageButton;
    public Button nextImageButton;

    public ScrollRect scrollRect;
    public RectTransform scrollRectContent;
    public HorizontalLayoutGroup horizontalLayoutGroup;

    public CommonPhotoMediaPage photoMediaPagePrefab;
    public CommonVideoMediaPage videoMediaPagePrefab;

    /// <summary>
    /// Content children that ClearMediaPages never destroys and that RebuildNavigationTargets
    /// counts as navigation targets even though they carry no page component.
    /// </summary>
    public List<RectTransform> persistentChildren = new();

    [Tooltip("滾動動畫時間（秒）")] public float scrollDuration = 0.3f;

    private List<CommonPhotoMediaPage> photoMediaPages = new();
    private List<CommonVideoMediaPage> videoMediaPages = new();
    private List<RectTransform> navigationTargets = new();
    private int currentImageIndex;
    /// <summary>
    /// Killed before each new scroll so two tweens never drive horizontalNormalizedPosition at
    /// once.
    /// </summary>
    private DG.Tweening.Tween _scrollTween;

    void Start()
    {
        InitializeScrollRect();
        InitializeButtons();
    }

    void OnEnable()
    {
        // Paired with RemoveListener in OnDisable, so a disabled gallery ignores language changes
        // and refreshes on its next enable instead.
        GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
        RefreshLocalizedContent();
    }

    void OnDisable()
    {
        GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
    }

    void InitializeButtons()
    {
        previousImageButton.onClick.AddListener(OnPreviousImageButtonClick);
        nextImageButton.onClick.AddListener(OnNextImageButtonClick);
        // Closing only deactivates the content root; the pages, scroll position and
        // currentImageIndex are kept, so Show reopens on the last viewed page.
        closeButton.onClick.AddListener(Hide);
    }

    void InitializeScrollRect()
    {
        // Clearing first lets this run again, as through OnDebugInitializeScrollRect, without
        // stacking a second set of pages.
        ClearMediaPages();

        foreach (MediaItemBaseSO mediaItem in subTopic.MediaItems)
        {
            if (mediaItem is PhotoSO photoSO)
            {
                CommonPhotoMediaPage commonPhotoMediaPage =
                    Instantiate(photoMediaPagePrefab, scrollRectContent);
                commonPhotoMediaPage.Initialize(photoSO);
                photoMediaPages.Add(commonPhotoMediaPage);
            }
            else if (mediaItem is YouTubeVideoSO youTubeVideoSO)
            {
                CommonVideoMediaPage commonVideoMediaPage =
                    Instantiate(videoMediaPagePrefab, scrollRectContent);
                commonVideoMediaPage.Initialize(youTubeVideoSO);
                videoMediaPages.Add(commonVideoMediaPage);
            }
        }

        RebuildNavigationTargets();
        // Starts at the first target with no animation; with no targets ShowPhotoMediaPage only
        // logs a warning.
        currentImageIndex = 0;
        ShowPhotoMediaPage(currentImageIndex, false);
        contentRootObject.SetActive(false);
        InitializeSubTopicTitleText();
    }

    void InitializeSubTopicTitleText()
    {
        if (subTopicTitleText != null)
        {
            subTopicTitleText.text = subTopic != null ? subTopic.GetLocalizedTitle() : string.Empty;
        }
    }

    void RefreshLocalizedContent()
    {
        InitializeSubTopicTitleText();

        // Re-initializing a page with its own SO makes it re-read localized text; entries whose
        // page has been destroyed compare equal to null and are skipped.
        for (int i = 0; i < photoMediaPages.Count; i++)
        {
            if (photoMediaPages[i] != null)
            {
                photoMediaPages[i].Initialize(photoMediaPages[i].photoSO);
            }
        }

        for (int i = 0; i < videoMediaPages.Count; i++)
        {
            if (videoMediaPages[i] != null)
            {
                videoMediaPages[i].Initialize(videoMediaPages[i].youTubeVideoSO);
            }
        }
    }

    void OnLanguageSelected(GameEventData eventData)
    {
        RefreshLocalizedContent();
    }

    void ClearMediaPages()
    {
        for (int i = scrollRectContent.childCount - 1; i >= 0; i--)
        {
            Transform child = scrollRectContent.GetChild(i);

            if (persistentChildren.Contains(child as RectTransform))
            {
                continue;
            }

            Destroy(child.gameObject);
        }

        photoMediaPages.Clear();
        videoMediaPages.Clear();
    }

    public void Show()
    {
        contentRootObject.SetActive(true);
    }

    public void Hide()
    {
        contentRootObject.SetActive(false);
    }

    /// <summary>
    /// Steps back one target, clamped at 0, then shows previous only above the first target and
    /// next only below the last; with 3 targets, moving from 1 to 0 hides previous and shows next.
    /// </summary>
    public void OnPreviousImageButtonClick()
    {
        Debug.Log($"{Time.frameCount} [Booth7_PopUpGallery] OnPreviousImageButtonClick");
        RebuildNavigationTargets();
        if (navigationTargets.Count == 0)
        {
            return;
        }

        currentImageIndex = Mathf.Max(0, currentImageIndex - 1);
        ShowPhotoMediaPage(currentImageIndex);
        previousImageButton.gameObject.SetActive(currentImageIndex > 0);
        nextImageButton.gameObject.SetActive(currentImageIndex < navigationTargets.Count - 1);
    }

    public void OnNextImageButtonClick()
    {
        Debug.Log($"{Time.frameCount} [Booth7_PopUpGallery] OnNextImageButtonClick");
        RebuildNavigationTargets();
        if (navigationTargets.Count == 0)
        {
            return;
        }

        // Clamped at the last target: with 4 targets and index 3 the index stays 3, the view is
        // re-centred on it, and next is hidden because 3 < 3 is false.
        currentImageIndex = Mathf.Min(navigationTargets.Count - 1, currentImageIndex + 1);
        ShowPhotoMediaPage(currentImageIndex);
        previousImageButton.gameObject.SetActive(currentImageIndex > 0);
        nextImageButton.gameObject.SetActive(currentImageIndex < navigationTargets.Count - 1);
    }

    /// <summary>
    /// Centres any navigation target, whether photo, video or persistent child; an out-of-range
    /// index logs a warning and leaves currentImageIndex unchanged.
    /// </summary>
    void ShowPhotoMediaPage(int index, bool animate = true)
    {
        RebuildNavigationTargets();

        if (index < 0 || index >= navigationTargets.Count)
        {
            Debug.LogWarning($"{Time.frameCount} [Booth7_PopUpGallery] Invalid index: {index}");
            return;
        }

        currentImageIndex = index;
        // animate 是「這次導航要不要動畫」，duration 才是「動畫要跑多久」；
        // 兩個混用會把「要不要動畫」當成「動畫時長 0 秒」處理，等於永遠沒動畫
        ScrollToCenterOnItem(index, animate ? scrollDuration : 0f);
    }

    private void ScrollToCenterOnItem(int index, float duration)
    {
        if (!Application.isPlaying)
        {
            duration = 0f;
        }

        // Forces the layout group to place freshly instantiated children and size the content now,
        // so the positions and width read below are current.
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRectContent);

        RectTransform targetItem = navigationTargets[index];

        float contentWidth = scrollRectContent.rect.width;
        float viewportWidth = scrollRect.viewport.rect.width;
        float scrollableWidth = contentWidth - viewportWidth;
        // Content no wider than the viewport has nothing to scroll, and dividing by a zero or
        // negative width would give a meaningless position.
        if (scrollableWidth <= 0f)
        {
            scrollRect.horizontalNormalizedPosition = 0f;
            return;
        }

        // localPosition.x is measured from the content's pivot; adding contentWidth times pivot.x
        // measures from the content's left edge instead, which is the item's centre when the
        // item's own pivot x is 0.5.
        float itemCenter = targetItem.localPosition.x + contentWidth * scrollRectContent.pivot.x;

        // Example: content 2000 wide with pivot 0, viewport 800, item at x 700 gives (700 - 400) /
        // 1200 = 0.25; an item at x 200 gives a negative value that Clamp01 turns into 0, since
        // the view cannot scroll past the left end.
        float targetNormalizedPosition = Mathf.Clamp01((itemCenter - viewportWidth / 2f) / scrollableWidth);

        _scrollTween?.Kill();
        if (duration > 0f)
        {
            _scrollTween = DG.Tweening.DOTween.To(
                    () => scrollRect.horizontalNormalizedPosition,
                    x => scrollRect.horizontalNormalizedPosition = x,
                    targetNormalizedPosition,
                    duration)
                .SetEase(DG.Tweening.Ease.OutCubic);
        }
        else
        {
            scrollRect.horizontalNormalizedPosition = targetNormalizedPosition;
        }
    }

    void ToTheFirstPhotoMediaPage()
    {
        ShowPhotoMediaPage(0);
    }

    void ToTheLastPhotoMediaPage()
    {
        RebuildNavigationTargets();
        if (navigationTargets.Count == 0)
        {
            return;
        }

        ShowPhotoMediaPage(navigationTargets.Count - 1);
    }

    /// <summary>
    /// Children without a RectTransform, and ones that are neither persistent nor a photo or video
    /// page, are left out, so other objects under the content never become stops.
    /// </summary>
    void RebuildNavigationTargets()
    {
        navigationTargets.Clear();

        for (int i = 0; i < scrollRectContent.childCount; i++)
        {
            Transform child = scrollRectContent.GetChild(i);
            RectTransform rectTransform = child as RectTransform;
            if (rectTransform == null)
            {
                continue;
            }

            if (persistentChildren.Contains(rectTransform) ||
                child.GetComponent<CommonPhotoMediaPage>() != null ||
                child.GetComponent<CommonVideoMediaPage>() != null)
            {
                navigationTargets.Add(rectTransform);
            }
        }
    }

    /// <summary>
    /// Public entry points that call the private steps directly; OnDebugActive and OnDebugInactive
    /// match Show and Hide.
    /// </summary>
    public void OnDebugInitializeScrollRect()
    {
        InitializeScrollRect();
    }

    public void OnDebugClearMediaPages()
    {
        ClearMediaPages();
    }

    public void OnDebugInitializeSubTopicTitleText()
    {
        InitializeSubTopicTitleText();
    }

    public void OnDebugToTheFirstPhotoMediaPage()
    {
        ToTheFirstPhotoMediaPage();
    }

    public void OnDebugToThePreviousPhotoMediaPage()
    {
        OnPreviousImageButtonClick();
    }

    public void OnDebugToTheNextPhotoMediaPage()
    {
        OnNextImageButtonClick();
    }

    public void OnDebugToTheLastPhotoMediaPage()
    {
        ToTheLastPhotoMediaPage();
    }

    public void OnDebugActive()
    {
        contentRootObject.SetActive(true);
    }

    public void OnDebugInactive()
    {
        contentRootObject.SetActive(false);
    }
}
