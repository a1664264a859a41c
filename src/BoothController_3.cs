/*
 * Controls a booth panel with two pages. After Start registers the listeners, the next and
 * previous handlers toggle the two page roots and the two page buttons as a pair. A popup click
 * closes all mapped galleries and opens the selected one. Every user click notifies the
 * coordinator first, and ResetToTopLevel restores page one with galleries closed without
 * notifying.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ELSALIA.GallerySystem;
using System.Collections.Generic;

public class BoothController_3 : MonoBehaviour, IVrMapBoothController
{
    [SerializeField] private string boothId = "Booth_3";
    [SerializeField] private VrMap_BoothCoordinator boothCoordinator;
    public string BoothId => boothId;

    public List<ButtonPopUpMapping> buttonPopUpMappings;

    public Button previousPageButton;
    public Button nextPageButton;

    public GameObject page1RootObject;
    public GameObject page2RootObject;

    private void Start()
    {
        InitializeButtons();
    }

    /// <summary>
    /// All referenced fields are dereferenced without checks, so the list, both buttons and each
    /// openButton must already be set when Start runs.
    /// </summary>
    private void InitializeButtons()
    {
        //ページネーションボタンの初期化
        nextPageButton.onClick.AddListener(OnNextPageButtonClick);
        previousPageButton.onClick.AddListener(OnPreviousPageButtonClick);
        //各ポップアップボタンの初期化
        foreach (ButtonPopUpMapping buttonPopUpMapping in buttonPopUpMappings)
        {
            // Each closure captures that iteration's mapping, since C# gives every foreach pass
            // its own variable.
            buttonPopUpMapping.openButton.onClick.AddListener(() => OnButtonPopUpClick(buttonPopUpMapping));
        }
    }

    private void OnButtonPopUpClick(ButtonPopUpMapping buttonPopUpMapping)
    {
        NotifyInteracted();
        // The clicked gallery is hidden along with the others and shown again right after, so it
        // ends as the only visible one in the list.
        buttonPopUpMappings.ForEach(mapping => mapping.popUpGallery.Hide());
        buttonPopUpMapping.popUpGallery.Show();
    }

    private void OnNextPageButtonClick()
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_1] OnNextPageButtonClick");

        // The page buttons and page roots always flip together, so page one means next visible and
        // previous hidden.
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

    /// <summary>
    /// BoothStateControllerから呼び出されるメソッドで、状態を初期化する際に使用します。
    /// </summary>
    public void ResetToTopLevel()
    {
        // ページネーションボタンと2ページ目を非表示に
        if (nextPageButton != null)
            nextPageButton.gameObject.SetActive(true);
        if (previousPageButton != null)
            previousPageButton.gameObject.SetActive(false);
        if (page1RootObject != null)
            page1RootObject.SetActive(true);
        if (page2RootObject != null)
            page2RootObject.SetActive(false);

        // 全てのPreviewオブジェクトを非表示
        buttonPopUpMappings?.ForEach(mapping =>
        {
            // Null entries and missing galleries are skipped here, unlike in the click path, so a
            // reset also works on a partly configured panel.
            if (mapping != null && mapping.popUpGallery != null)
                mapping.popUpGallery.Hide();
        });
    }

    private void NotifyInteracted()
    {
        boothCoordinator?.NotifyInteracted(this);
    }

    #region デバック用

    public void OnDebugPreviousPageButtonClick()
    {
        OnPreviousPageButtonClick();
    }
    public void OnDebugNextPageButtonClick()
    {
        OnNextPageButtonClick();
    }
    public void OnDebugButtonPopUpClick()
    {
        // The debug entries index the list without bounds checks; the highest, index 5, requires
        // six mappings.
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
    public void OnDebugButtonPopUpClick3()
    {
        OnButtonPopUpClick(buttonPopUpMappings[3]);
    }
    public void OnDebugButtonPopUpClick4()
    {
        OnButtonPopUpClick(buttonPopUpMappings[4]);
    }
    public void OnDebugButtonPopUpClick5()
    {
        OnButtonPopUpClick(buttonPopUpMappings[5]);
    }
    #endregion
}
