/*
 * Opens one pop-up gallery per button. Start wires each mapping's openButton to a handler that
 * reports interaction to the booth coordinator, hides every mapped gallery and then shows the one
 * paired with that button. ResetToTopLevel hides all galleries and skips null mappings or null
 * galleries.
 */
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.UI;

public class BoothController_5 : MonoBehaviour, IVrMapBoothController
{
    // ============================================================
    // 欄位定義
    // ============================================================
    #region Fields

    [SerializeField]
    private string boothId = "Booth_5";

    public string BoothId => boothId;

    /// <summary>
    /// Optional; when it is unassigned, NotifyInteracted does nothing.
    /// </summary>
    [SerializeField]
    private VrMap_BoothCoordinator boothCoordinator;

    #region 跳出、跳回相關

    [Header("跳出、跳回相關")]

    public List<ButtonPopUpMapping> buttonPopUpMappings;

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
        foreach (var buttonPopUpMapping in buttonPopUpMappings)
        {
            // The foreach variable is a fresh variable on each iteration in C#, so each lambda
            // captures its own mapping.
            buttonPopUpMapping.openButton.onClick.AddListener(() => OnButtonPopUpClick(buttonPopUpMapping));
        }
    }

    #endregion

    #region 跳出、跳回相關

    private void OnButtonPopUpClick(ButtonPopUpMapping buttonPopUpMapping)
    {
        // Because all galleries are hidden before the chosen one is shown, clicking the button of
        // a gallery that is already open shows it again rather than closing it.
        NotifyInteracted();
        // 關閉所有 popUp 的 gallery
        buttonPopUpMappings.ForEach(mapping => mapping.popUpGallery.Hide());
        // 打開該 button 對應的 popUp 的 gallery
        buttonPopUpMapping.popUpGallery.Show();
    }

    /// <summary>
    /// 重置到初始導覽環節
    /// </summary>
    public void ResetToTopLevel()
    {
        // The null-conditional call leaves a list that was never assigned untouched.
        buttonPopUpMappings?.ForEach(mapping =>
        {
            if (mapping != null && mapping.popUpGallery != null)
            {
                mapping.popUpGallery.Hide();
            }
        });
    }

    #endregion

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
    // 統一子主題控制
    // ------------------------------------------------------------

    public void OnDebugButtonPopUpClick()
    {
        // These debug shortcuts target the first three mappings, so each needs the list to hold at
        // least that many entries, or the indexer throws.
        OnButtonPopUpClick(buttonPopUpMappings[0]);
    }

    public void OnDebugButtonPopUpClick1()
    {
        OnButtonPopUpClick(buttonPopUpMappings[1]);
    }

    public void OnDebugButtonPopUpClick2()
    {
        OnButtonPopUpClick(buttonPopUpMappings[2]);
    }

    #endregion
}
