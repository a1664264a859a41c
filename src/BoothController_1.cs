/*
 * Drives a two-page booth panel: the next and previous buttons swap which page root is visible,
 * and two lists of mappings, timeline and map, each open one preview object at a time within their
 * own list. Page changes and opening a preview notify the booth coordinator, while close buttons
 * do not. Start wires every button without null checks, whereas ResetToTopLevel tolerates missing
 * references while restoring the first page with all previews hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ELSALIA.GallerySystem;
using System.Collections.Generic;

public class BoothController_1 : MonoBehaviour, IVrMapBoothController
{
    /// <summary>
    /// Returned through BoothId for IVrMapBoothController; a value set in the inspector replaces
    /// this default.
    /// </summary>
    [SerializeField] private string boothId = "Booth_1";
    /// <summary>
    /// Optional: NotifyInteracted uses ?. so with no coordinator assigned the notification is
    /// skipped.
    /// </summary>
    [SerializeField] private VrMap_BoothCoordinator boothCoordinator;

    public string BoothId => boothId;

    public List<TimeLineButtonMapping> timeLineButtonMappings;
    public List<MapButtonMapping> mapButtonMappings;

    public Button previousPageButton;
    public Button nextPageButton;

    public GameObject page1RootObject;
    public GameObject page2RootObject;

    private void Start()
    {
        InitializeButtons();
    }

    /// <summary>
    /// Every button and mapping field must be assigned before Start, since none is null-checked
    /// here.
    /// </summary>
    private void InitializeButtons()
    {
        //ページネーションボタンの初期化
        nextPageButton.onClick.AddListener(OnNextPageButtonClick);
        previousPageButton.onClick.AddListener(OnPreviousPageButtonClick);

        //時間軸ボタンの初期化
        foreach (TimeLineButtonMapping timeLineButtonMapping in timeLineButtonMappings)
        {
            // The foreach variable is a fresh variable per iteration, so each lambda captures its
            // own mapping rather than the last one.
            timeLineButtonMapping.timeLineButton.onClick.AddListener(() => OnTimeLineButtonClick(timeLineButtonMapping));
            // Any timeline close button hides all timeline previews, not only its own mapping's
            // preview.
            timeLineButtonMapping.closeButton.onClick.AddListener(() => OnPage1PreviewCloseButtonClick());
        }

        //地図ボタンの初期化
        foreach (MapButtonMapping mapButtonMapping in mapButtonMappings)
        {
            mapButtonMapping.mapButton.onClick.AddListener(() => OnMapButtonClick(mapButtonMapping));
            mapButtonMapping.closeButton.onClick.AddListener(() => OnPage2MapPreviewCloseButtonClick());
        }
    }

    private void OnNextPageButtonClick()
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_1] OnNextPageButtonClick");

        // The two page buttons always show opposite states: on page 2 only previous is visible, on
        // page 1 only next.
        nextPageButton.gameObject.SetActive(false);
        previousPageButton.gameObject.SetActive(true);

        // ページの表示切り替え
        page1RootObject.SetActive(false);
        page2RootObject.SetActive(true);
    }

    private void OnPreviousPageButtonClick()
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_1] OnPreviousPageButtonClick");

        nextPageButton.gameObject.SetActive(true);
        previousPageButton.gameObject.SetActive(false);

        // ページの表示切り替え
        page1RootObject.SetActive(true);
        page2RootObject.SetActive(false);
    }

    private void OnTimeLineButtonClick(TimeLineButtonMapping timeLineButtonMapping)
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_1] OnTimeLineButtonClick: {timeLineButtonMapping.targetPreviewObject.name}");

        // Shows only the mapping that is the clicked one and hides the rest; with three mappings
        // and the second clicked, the previews become off, on, off.
        timeLineButtonMappings.ForEach(mapping => mapping.targetPreviewObject.SetActive(mapping == timeLineButtonMapping));
    }

    private void OnPage1PreviewCloseButtonClick()
    {
        Debug.Log($"{Time.frameCount} [BoothController_1] OnPage1PreviewCloseButtonClick");

        timeLineButtonMappings.ForEach(mapping => mapping.targetPreviewObject.SetActive(false));
    }

    private void OnMapButtonClick(MapButtonMapping mapButtonMapping)
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_1] OnMapButtonClick: {mapButtonMapping.targetPreviewObject.name}");

        // Same exclusive selection as the timeline previews, applied only within
        // mapButtonMappings; an open timeline preview is left as it is.
        mapButtonMappings.ForEach(mapping => mapping.targetPreviewObject.SetActive(mapping == mapButtonMapping));
    }

    private void OnPage2MapPreviewCloseButtonClick()
    {
        Debug.Log($"{Time.frameCount} [BoothController_1] OnPage2MapPreviewCloseButtonClick");

        mapButtonMappings.ForEach(mapping => mapping.targetPreviewObject.SetActive(false));
    }


    /// <summary>
    /// BoothStateControllerから呼び出されるメソッドで、状態を初期化するのに使用します。
    /// </summary>
    public void ResetToTopLevel()
    {
        // ページネーションボタンと2ページ目を非表示に
        if (nextPageButton != null)
            nextPageButton.gameObject.SetActive(true);
        // Each reference is null-checked here, unlike in the click handlers, so a reset works on a
        // partly wired booth; the result matches OnPreviousPageButtonClick without notifying the
        // coordinator.
        if (previousPageButton != null)
            previousPageButton.gameObject.SetActive(false);
        if (page1RootObject != null)
            page1RootObject.SetActive(true);
        if (page2RootObject != null)
            page2RootObject.SetActive(false);

        // 全てのPreviewオブジェクトを非表示
        timeLineButtonMappings?.ForEach(mapping =>
        {
            // Null lists and null entries are skipped, as are entries with no preview object.
            if (mapping != null && mapping.targetPreviewObject != null)
                mapping.targetPreviewObject.SetActive(false);
        });
        mapButtonMappings?.ForEach(mapping =>
        {
            if (mapping != null && mapping.targetPreviewObject != null)
                mapping.targetPreviewObject.SetActive(false);
        });
    }

    private void NotifyInteracted()
    {
        boothCoordinator?.NotifyInteracted(this);
    }

    #region デバッグ用

    /// <summary>
    /// Each debug entry uses a fixed index and needs the list to be long enough:
    /// OnDebugMapButtonClick10 needs at least 11 map mappings, otherwise the indexer throws.
    /// </summary>
    public void OnDebugTimeLineButtonClick()
    {
        OnTimeLineButtonClick(timeLineButtonMappings[0]);
    }
    public void OnDebugTimeLineButtonClick1()
    {
        OnTimeLineButtonClick(timeLineButtonMappings[1]);
    }
    public void OnDebugTimeLineButtonClick2()
    {
        OnTimeLineButtonClick(timeLineButtonMappings[2]);
    }
    public void OnDebugCloseButtonClick1()
    {
        OnPage1PreviewCloseButtonClick();
    }

    public void OnDebugPreviousPageButtonClick()
    {
        OnPreviousPageButtonClick();
    }
    public void OnDebugNextPageButtonClick()
    {
        OnNextPageButtonClick();
    }

    public void OnDebugMapButtonClick0()
    {
        OnMapButtonClick(mapButtonMappings[0]);
    }
    public void OnDebugMapButtonClick1()
    {
        OnMapButtonClick(mapButtonMappings[1]);
    }
    public void OnDebugMapButtonClick2()
    {
        OnMapButtonClick(mapButtonMappings[2]);
    }
    public void OnDebugMapButtonClick3()
    {
        OnMapButtonClick(mapButtonMappings[3]);
    }
    public void OnDebugMapButtonClick4()
    {
        OnMapButtonClick(mapButtonMappings[4]);
    }
    public void OnDebugMapButtonClick5()
    {
        OnMapButtonClick(mapButtonMappings[5]);
    }
    public void OnDebugMapButtonClick6()
    {
        OnMapButtonClick(mapButtonMappings[6]);
    }
    public void OnDebugMapButtonClick7()
    {
        OnMapButtonClick(mapButtonMappings[7]);
    }
    public void OnDebugMapButtonClick8()
    {
        OnMapButtonClick(mapButtonMappings[8]);
    }
    public void OnDebugMapButtonClick9()
    {
        OnMapButtonClick(mapButtonMappings[9]);
    }
    public void OnDebugMapButtonClick10()
    {
        OnMapButtonClick(mapButtonMappings[10]);
    }

    public void OnDebugMapCloseButtonClick()
    {
        OnPage2MapPreviewCloseButtonClick();
    }
    #endregion
}

/// <summary>
/// Serializable so the mapping lists can be edited in the inspector; each pairs an opening button
/// and a close button with one preview object.
/// </summary>
[System.Serializable]
public class TimeLineButtonMapping
{
    public Button timeLineButton;
    public Button closeButton;
    public GameObject targetPreviewObject;
}

/// <summary>
/// Same shape as TimeLineButtonMapping, kept as a separate type and list so map previews are
/// switched independently of timeline previews.
/// </summary>
[System.Serializable]
public class MapButtonMapping
{
    public Button mapButton;
    public Button closeButton;
    public GameObject targetPreviewObject;
}
