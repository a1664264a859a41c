/*
 * Shows one of two buttons, previous or next, according to currentType, and raises a matching
 * Action when either is clicked. A click first switches currentType to its own direction,
 * refreshes which button is visible and then invokes the event. Subscribers such as the booth
 * controllers therefore see the updated type and can override it with SetButtonType. Start needs
 * both buttons assigned and resets currentType to defaultType.
 */
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ScrollView_NavButton : MonoBehaviour
{
    // ============================================================
    // 欄位定義
    // ============================================================

    public ButtonType defaultType = ButtonType.Next;
    public Button previousButton;
    public Button nextButton;

    /// <summary>
    /// Any SetButtonType call made before Start is overwritten when Start copies defaultType here.
    /// </summary>
    public ButtonType currentType = ButtonType.Next;

    public enum ButtonType
    {
        Previous = 0,
        Next = 1,
    }

    // ============================================================
    // 事件
    // ============================================================

    /// <summary>
    /// 上一張按鈕事件
    /// </summary>
    public Action OnPreviousButtonClickEvent;

    /// <summary>
    /// 下一張按鈕事件
    /// </summary>
    public Action OnNextButtonClickEvent;

    // ============================================================
    // 生命週期
    // ============================================================
    #region 生命週期
    private void Start()
    {
        previousButton.onClick.AddListener(OnPreviousButtonClick);
        nextButton.onClick.AddListener(OnNextButtonClick);

        currentType = defaultType;

        RefreshButtonUI();
    }
    #endregion

    // ============================================================
    // 私有方法
    // ============================================================
    #region 私有方法

    public void SetButtonType(ButtonType type)
    {
        currentType = type;
        RefreshButtonUI();
    }

    private void OnPreviousButtonClick()
    {
        currentType = ButtonType.Previous;

        RefreshButtonUI();

        // The null-conditional invoke means a click with no subscribers only updates the visuals.
        OnPreviousButtonClickEvent?.Invoke();
    }

    private void OnNextButtonClick()
    {
        currentType = ButtonType.Next;

        RefreshButtonUI();

        OnNextButtonClickEvent?.Invoke();
    }

    private void RefreshButtonUI()
    {
        // Each type activates its own button and deactivates the other, so one of the two is
        // visible after each refresh.
        switch (currentType)
        {
            case ButtonType.Previous:
                previousButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(false);
                break;
            case ButtonType.Next:
                previousButton.gameObject.SetActive(false);
                nextButton.gameObject.SetActive(true);
                break;
        }
    }

    #endregion

    // ============================================================
    // Debug 方法
    // ============================================================
    #region Debug 方法

    public void OnDebugToThePreviousPhotoMediaPage()
    {
        // Repeats the click path without going through the UI button, for testing.
        currentType = ButtonType.Previous;

        RefreshButtonUI();

        OnPreviousButtonClickEvent?.Invoke();
    }

    public void OnDebugToTheNextPhotoMediaPage()
    {
        currentType = ButtonType.Next;

        RefreshButtonUI();

        OnNextButtonClickEvent?.Invoke();
    }

    #endregion
}
