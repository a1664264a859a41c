/*
 * Pages through the media items of one SubTopicSO, showing a photo page or a YouTube video page
 * for the current item and hiding the previous/next buttons at the ends. Start wires the buttons
 * and sets the title. OnEnable subscribes to LanguageSelected and redraws the title and the
 * current item, and the same redraw runs on each language change. ShowPhoto clamps the index,
 * records currentMediaItemBaseSO, switches the page roots and refreshes the buttons, while the
 * click handlers only move the index by one and call it.
 */
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.UI;

public class MiniGallery : MonoBehaviour
{
    // ============================================================
    // 欄位定義
    // ============================================================
    #region Fields

    public bool autoInitialize = false;

    public SubTopicSO subTopic;

    #region 子主題內部頁面相關

    [Header("子主題內部頁面相關")]
    public Text subTopicTitleText;
    public Button previousImageButton;
    public Button nextImageButton;
    public GameObject commonPhotoMediaPageRoot;
    public CommonPhotoMediaPage commonPhotoMediaPage;
    public GameObject commonVideoMediaPageRoot;
    public CommonVideoMediaPage commonVideoMediaPage;

    #endregion

    /// <summary>
    /// Kept within 0 to MediaItems.Count - 1 by ShowPhoto's clamp, and left unchanged when there
    /// are no items.
    /// </summary>
    private int currentImageIndex = 0; // 當前顯示的圖片索引

    /// <summary>
    /// The last item handed to the photo or video page, set by each ShowPhoto call that finds
    /// items.
    /// </summary>
    public MediaItemBaseSO currentMediaItemBaseSO;

    #endregion

    // ============================================================
    // 生命週期
    // ============================================================

    #region 生命週期
    private void Start()
    {
        InitializeButtons();
        InitializeSubTopicTitleText();
        RefreshButtonState();

        // Unity runs OnEnable before Start, so when the subtopic has items the current one is
        // already shown by then; autoInitialize additionally forces item 0.
        if (autoInitialize)
            ShowPhoto(0);
    }
    #endregion

    // ============================================================
    // 事件註冊與取消
    // ============================================================
    #region 事件註冊與取消

    private void OnEnable()
    {
        // 監聽語言切換事件，更新子主題標題文字與媒體圖片說明
        GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
        RefreshLocalizedContent();
    }

    private void OnDisable()
    {
        // Keeps each AddListener in OnEnable matched by a RemoveListener, so a disabled gallery
        // stops reacting to language changes.
        GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
    }
    #endregion

    // ============================================================
    // 私有方法
    // ============================================================
    #region 私有方法

    #region 子主題內部頁面相關

    private void InitializeSubTopicTitleText()
    {
        if (subTopicTitleText != null && subTopic != null)
        {
            subTopicTitleText.text = subTopic.GetLocalizedTitle();
        }
    }

    #endregion

    #region 在地化處理
    /// <summary>
    /// 重新整理本地化內容（被 OnEnable 與 LanguageSelected 事件呼叫）
    /// </summary>
    private void RefreshLocalizedContent()
    {
        // 更新子主題標題文字
        InitializeSubTopicTitleText();

        // 若子主題已載入，重新顯示當前媒體項目以更新圖片說明
        if (subTopic == null || subTopic.MediaItems == null || subTopic.MediaItems.Count == 0)
        {
            return;
        }

        // Redraws the same item in the new language, and the clamp guards an index beyond a
        // shorter list; for example index 4 with 3 items becomes 2.
        int clampedIndex = Mathf.Clamp(currentImageIndex, 0, subTopic.MediaItems.Count - 1);
        ShowPhoto(clampedIndex);
    }

    private void OnLanguageSelected(GameEventData _)
    {
        RefreshLocalizedContent();
    }
    #endregion  

    #region 圖片換頁
    private void InitializeButtons()
    {
        if (previousImageButton != null)
        {
            previousImageButton.onClick.AddListener(OnPreviousImageButtonClick);
        }

        if (nextImageButton != null)
        {
            nextImageButton.onClick.AddListener(OnNextImageButtonClick);
        }
    }

    public void ShowPhoto(int index)
    {
        // With no items the pages are left as they are and only the buttons are refreshed, which
        // hides both.
        if (subTopic == null || subTopic.MediaItems == null || subTopic.MediaItems.Count == 0)
        {
            // 空的子主題時，隱藏按鈕
            RefreshButtonState();
            return;
        }
        // 確保索引在有效範圍內
        currentImageIndex = Mathf.Clamp(index, 0, subTopic.MediaItems.Count - 1);
        // Example: index 5 with 3 items clamps to 2, and index -1 clamps to 0.
        currentMediaItemBaseSO = subTopic.MediaItems[currentImageIndex];

        // Only PhotoSO and YouTubeVideoSO are handled; any other item type leaves both page roots
        // as they were, though the field and the buttons still update.
        switch (currentMediaItemBaseSO)
        {
            // Each case activates its own root and deactivates the other so only the matching page
            // is visible, then initializes that page with the item.
            case PhotoSO photoSO:
                if (commonPhotoMediaPageRoot != null)
                {
                    commonPhotoMediaPageRoot.SetActive(true);
                }

                if (commonVideoMediaPageRoot != null)
                {
                    commonVideoMediaPageRoot.SetActive(false);
                }

                if (commonPhotoMediaPage != null)
                {
                    commonPhotoMediaPage.Initialize(photoSO);
                }
                break;
            case YouTubeVideoSO youTubeVideoSO:
                if (commonPhotoMediaPageRoot != null)
                {
                    commonPhotoMediaPageRoot.SetActive(false);
                }

                if (commonVideoMediaPageRoot != null)
                {
                    commonVideoMediaPageRoot.SetActive(true);
                }

                if (commonVideoMediaPage != null)
                {
                    commonVideoMediaPage.Initialize(youTubeVideoSO);
                }
                break;
        }

        // 更新按鈕狀態
        RefreshButtonState();
    }

    private void RefreshButtonState()
    {
        // Each button shows only when there is more than one item and a step in its direction
        // exists. Example: with 3 items, index 0 shows only Next and index 2 shows only Previous;
        // with 1 item both are hidden.
        int mediaCount = subTopic != null && subTopic.MediaItems != null ? subTopic.MediaItems.Count : 0;
        bool hasMultiple = mediaCount > 1;

        if (previousImageButton != null)
        {
            bool shouldShow = hasMultiple && currentImageIndex > 0;
            previousImageButton.gameObject.SetActive(shouldShow);
        }

        if (nextImageButton != null)
        {
            bool shouldShow = hasMultiple && currentImageIndex < mediaCount - 1;
            nextImageButton.gameObject.SetActive(shouldShow);
        }
    }

    private void OnPreviousImageButtonClick()
    {
        if (subTopic == null || subTopic.MediaItems == null || subTopic.MediaItems.Count == 0)
        {
            return;
        }

        // At the first item the click only re-syncs the buttons, which hides Previous if it was
        // showing.
        if (currentImageIndex <= 0)
        {
            RefreshButtonState();
            return; // 已經是最前面，不做處理
        }

        Debug.Log($"{Time.frameCount} [MiniGallery] OnPreviousImageButtonClick");
        currentImageIndex--;
        ShowPhoto(currentImageIndex);
    }

    private void OnNextImageButtonClick()
    {
        if (subTopic == null || subTopic.MediaItems == null || subTopic.MediaItems.Count == 0)
        {
            return;
        }

        // At the last item the click only re-syncs the buttons.
        if (currentImageIndex >= subTopic.MediaItems.Count - 1)
        {
            RefreshButtonState();
            return; // 已經是最後面，不做處理
        }

        Debug.Log($"{Time.frameCount} [MiniGallery] OnNextImageButtonClick");
        currentImageIndex++;
        ShowPhoto(currentImageIndex);
    }
    #endregion

    #endregion

    // ============================================================
    // Debug 方法
    // ============================================================
    #region Debug 方法

    // ------------------------------------------------------------
    // 圖片換頁
    // ------------------------------------------------------------
    /// <summary>
    /// [Debug] 模擬切換至上一張照片
    /// </summary>
    public void OnDebugToThePreviousPhotoMediaPage()
    {
        OnPreviousImageButtonClick();
    }

    /// <summary>
    /// [Debug] 模擬切換至下一張照片
    /// </summary>
    public void OnDebugToTheNextPhotoMediaPage()
    {
        OnNextImageButtonClick();
    }

    // ------------------------------------------------------------
    // 在地化處理
    // ------------------------------------------------------------

    /// <summary>
    /// [Debug] 測試更新子主題標題文字
    /// </summary>
    public void OnDebugInitializeSubTopicTitleText()
    {
        InitializeSubTopicTitleText();
    }

    #endregion

    // ============================================================
    // Editor Callback 方法
    // ============================================================
    #region Editor Callback 方法

    private void OnValidate()
    {
        // OnValidate runs in the editor when inspector values change, so the title text is updated
        // from the assigned subtopic without entering play mode.
        InitializeSubTopicTitleText();
    }
    #endregion
}
