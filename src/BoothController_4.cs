/*
 * Centres one item at a time from a list of RectTransforms inside a vertical ScrollRect, stepping
 * on previous/next events raised by ScrollView_NavButton components. Each click reports
 * interaction to the booth coordinator and moves currentImageIndex within the list.
 * ShowTargetObject then works out a normalized scroll position, tweens to it with DOTween and
 * flips the nav buttons at either end. The index and the running tween are shared by these paths,
 * and ResetToTopLevel kills the tween and returns to item 0.
 */
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BoothController_4 : MonoBehaviour, IVrMapBoothController
{
    // ============================================================
    // 欄位定義
    // ============================================================
    #region Fields

    [SerializeField]
    private string boothId = "Booth_4";

    [SerializeField]
    private VrMap_BoothCoordinator boothCoordinator;

    public string BoothId => boothId;

    #region 圖片滾動相關欄位

    [Header("圖片滾動相關")]
    public List<ScrollView_NavButton> scrollViewNavButtons = new List<ScrollView_NavButton>();
    public ScrollRect scrollRect;
    public RectTransform scrollRectContent;
    public VerticalLayoutGroup verticalLayoutGroup;
    public List<RectTransform> scrollRectTargetObjects = new List<RectTransform>();

    [Tooltip("滾動動畫時間（秒）")]
    public float scrollDuration = 0.3f;

    /// <summary>
    /// Kept between 0 and scrollRectTargetObjects.Count - 1 by the click handlers and
    /// ShowTargetObject.
    /// </summary>
    private int currentImageIndex = 0; // 當前顯示的圖片索引
    /// <summary>
    /// Held so that a new scroll or a reset can kill the tween still running, rather than letting
    /// two tweens write verticalNormalizedPosition.
    /// </summary>
    Tween _scrollTween;

    #endregion

    #endregion

    // ============================================================
    // 生命週期
    // ============================================================
    #region 生命週期
    private void Start()
    {
        InitializeButtons();
    }
    #endregion

    // ============================================================
    // 私有方法
    // ============================================================
    #region 私有方法

    #region 初始化
    private void InitializeButtons()
    {
        foreach (var navButton in scrollViewNavButtons)
        {
            navButton.OnPreviousButtonClickEvent += OnPreviousButtonClick;
            navButton.OnNextButtonClickEvent += OnNextButtonClick;
        }
    }
    #endregion

    #region 圖片滾動相關
    private void OnPreviousButtonClick()
    {
        // Reports the interaction before the bounds check, so a click at the first item still
        // counts as interaction.
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_4] OnPreviousButtonClick");

        // 向上一張滾動
        if (currentImageIndex <= 0)
        {
            return;
        }
        currentImageIndex--;
        ShowTargetObject(currentImageIndex);
    }

    private void OnNextButtonClick()
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_4] OnNextButtonClick");

        // 向下一張滾動
        if (currentImageIndex >= scrollRectTargetObjects.Count - 1)
        {
            return;
        }
        currentImageIndex++;
        ShowTargetObject(currentImageIndex);
    }

    private void ShowTargetObject(int index)
    {
        if (index < 0 || index >= scrollRectTargetObjects.Count)
        {
            return;
        }

        currentImageIndex = index;

        // 捲動並將該圖片顯示在視野中央
        ScrollToCenterOnItem(index, scrollDuration);

        UpdateNavButtonStates();
    }

    private void UpdateNavButtonStates()
    {
        // Only the ends change the buttons: the last item shows Previous, the first shows Next,
        // and a middle item keeps whatever type the click itself set. With one item or none,
        // isLast is true and wins, so Previous is shown.
        bool isFirst = currentImageIndex <= 0;
        bool isLast = currentImageIndex >= scrollRectTargetObjects.Count - 1;

        foreach (var navButton in scrollViewNavButtons)
        {
            if (isLast)
            {
                navButton.SetButtonType(ScrollView_NavButton.ButtonType.Previous);
            }
            else if (isFirst)
            {
                navButton.SetButtonType(ScrollView_NavButton.ButtonType.Next);
            }
        }
    }

    private void ScrollToCenterOnItem(int index, float duration = 0.3f)
    {
        // 編輯模式下使用瞬時滾動，避免 DOTween 無法在非執行期運作
        if (!Application.isPlaying)
        {
            duration = 0f;
        }

        // Rebuilds the layout now, so the content height and the target's localPosition reflect
        // layout changes made this frame before they are read.
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRectContent);

        RectTransform target = scrollRectTargetObjects[index];

        float contentHeight = scrollRectContent.rect.height;
        float viewportHeight = scrollRect.viewport.rect.height;

        // 可滾動範圍
        float scrollableHeight = contentHeight - viewportHeight;

        // Content no taller than the viewport cannot scroll, so it snaps to the top and returns,
        // which also avoids dividing by zero or a negative height below.
        if (scrollableHeight <= 0f)
        {
            scrollRect.verticalNormalizedPosition = 1f;
            return;
        }

        // offset is the distance from the content's pivot up to its top edge, so subtracting the
        // target's local y gives its depth from the top. Example: height 1000, pivot y 1, viewport
        // 400, target y -600 gives depth 600, minus half the viewport gives 400, and 1 - 400/600 ≈
        // 0.33. A target near the top yields a value above 1, which is clamped to 1.
        var pivot = scrollRectContent.pivot;

        // 使用 pivot.y 動態計算 Content 的內部 Y 偏移量，以支援自適應的移動 Pivot
        float offset = contentHeight * (1f - pivot.y);

        // 計算 target.localPosition.y 到頂部的距離
        float targetDistanceFromTop = offset - target.localPosition.y;

        // 計算讓目標物件「置中」所需的頂部距離
        float targetCenterDistanceFromTop = targetDistanceFromTop - viewportHeight / 2;

        // 轉換為 normalized value（0→底部, 1→頂部）
        float normalized = 1f - (targetCenterDistanceFromTop / scrollableHeight);

        // 安全限制範圍
        normalized = Mathf.Clamp01(normalized);

        // Kill 舊動畫
        _scrollTween?.Kill();

        if (duration > 0f)
        {
            // The getter reads the live value, so the ease-out tween starts from wherever the view
            // is now.
            _scrollTween = DOTween
                .To(() => { return scrollRect.verticalNormalizedPosition; },
                    (y) => scrollRect.verticalNormalizedPosition = y,
                    normalized,
                    duration)
                .SetEase(Ease.OutCubic);
        }
        else
        {
            // Zero duration, which includes every call outside play mode, sets the position at
            // once.
            scrollRect.verticalNormalizedPosition = normalized;
        }
    }
    #endregion

    #endregion

    // ============================================================
    // 公開方法
    // ============================================================
    #region 公開方法

    /// <summary>
    /// 重置到初始狀態（由 VrMap_BoothCoordinator 呼叫）
    /// </summary>
    public void ResetToTopLevel()
    {
        _scrollTween?.Kill();

        // 回到第一張
        currentImageIndex = 0;
        // With targets present, ShowTargetObject(0) starts a fresh tween back to item 0 over
        // scrollDuration; without targets the view only snaps to the top.
        if (scrollRectTargetObjects != null && scrollRectTargetObjects.Count > 0)
        {
            ShowTargetObject(0);
        }
        else if (scrollRect != null)
        {
            scrollRect.verticalNormalizedPosition = 1f;
        }

        // Runs in both branches so the nav buttons are set even when the list is empty, in which
        // case Previous is shown.
        UpdateNavButtonStates();
    }

    #region 輔助方法
    private void NotifyInteracted()
    {
        boothCoordinator?.NotifyInteracted(this);
    }
    #endregion

    #endregion

    // ============================================================
    // Debug 方法
    // ============================================================
    #region Debug 方法

    // ------------------------------------------------------------
    // 攤位導航控制
    // ------------------------------------------------------------

    /// <summary>
    /// [Debug] 模擬點擊上一張按鈕
    /// </summary>
    public void OnDebugPreviousButtonClick()
    {
        OnPreviousButtonClick();
    }

    /// <summary>
    /// [Debug] 模擬點擊下一張按鈕
    /// </summary>
    public void OnDebugNextButtonClick()
    {
        OnNextButtonClick();
    }

    /// <summary>
    /// [Debug] 模擬滾動到指定索引
    /// </summary>
    /// <param name="index">目標索引</param>
    public void OnDebugScrollToIndex(int index)
    {
        ShowTargetObject(index);
    }

    #endregion
}
