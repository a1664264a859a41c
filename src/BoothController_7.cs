/*
 * Switches a booth between two page roots with a next/previous pair and opens one
 * Booth7_PopUpGallery at a time from a list of button-to-gallery mappings. Page changes and
 * gallery openings notify the booth coordinator; ResetToTopLevel returns to the first page and
 * hides every gallery, skipping missing references.
 */
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.UI;

public class BoothController_7 : MonoBehaviour, IVrMapBoothController
{
    [SerializeField]
    private VrMap_BoothCoordinator boothCoordinator;

    [SerializeField]
    private string boothId = "Booth_7";

    public string BoothId => boothId;

    /// <summary>
    /// Each entry's openButton opens its gallery; closing is done by the gallery's own close
    /// button.
    /// </summary>
    public List<ButtonPopUpMapping> buttonPopUpMappings;
    public Button previousPageButton;
    public Button nextPageButton;
    public GameObject page1RootObject;
    public GameObject page2RootObject;

    // Start is called before the first frame update
    void Start()
    {
        InitializeButtons();
    }

    void InitializeButtons()
    {
        nextPageButton.onClick.AddListener(OnNextPageButtonClick);
        previousPageButton.onClick.AddListener(OnPreviousPageButtonClick);

        // Every openButton must be assigned; each lambda captures its own mapping because the
        // foreach variable is fresh per iteration.
        foreach (ButtonPopUpMapping buttonPopUpMapping in buttonPopUpMappings)
        {
            buttonPopUpMapping.openButton.onClick.AddListener(() => { OnButtonPopUpClick(buttonPopUpMapping); });
        }
    }


    /// <summary>
    /// Hides every gallery, the clicked one included, before showing the clicked one, so exactly
    /// one stays open; showing first would be undone by the loop.
    /// </summary>
    void OnButtonPopUpClick(ButtonPopUpMapping buttonPopUpMapping)
    {
        NotifyInteracted();
        buttonPopUpMappings.ForEach((ButtonPopUpMapping mapping) => { mapping.popUpGallery.Hide(); });
        buttonPopUpMapping.popUpGallery.Show();
    }

    /// <summary>
    /// Button and page states mirror each other: page 2 shows only previous, page 1 only next.
    /// </summary>
    void OnNextPageButtonClick()
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_1] OnNextPageButtonClick");
        nextPageButton.gameObject.SetActive(false);
        previousPageButton.gameObject.SetActive(true);
        page1RootObject.SetActive(false);
        page2RootObject.SetActive(true);
    }

    void OnPreviousPageButtonClick()
    {
        NotifyInteracted();
        Debug.Log($"{Time.frameCount} [BoothController_1] OnPreviousPageButtonClick");
        nextPageButton.gameObject.SetActive(true);
        previousPageButton.gameObject.SetActive(false);
        page1RootObject.SetActive(true);
        page2RootObject.SetActive(false);
    }

    public void ResetToTopLevel()
    {
        if (nextPageButton != null)
        {
            nextPageButton.gameObject.SetActive(true);
        }

        if (previousPageButton != null)
        {
            previousPageButton.gameObject.SetActive(false);
        }

        if (page1RootObject != null)
        {
            page1RootObject.SetActive(true);
        }

        if (page2RootObject != null)
        {
            page2RootObject.SetActive(false);
        }

        // Hide only deactivates a gallery's content root, so each gallery keeps its pages and
        // current position for the next opening.
        buttonPopUpMappings?.ForEach((ButtonPopUpMapping mapping) =>
        {
            if (mapping != null && mapping.popUpGallery != null)
            {
                mapping.popUpGallery.Hide();
            }
        });
    }

    private void NotifyInteracted()
    {
        boothCoordinator?.NotifyInteracted(this);
    }

    public void OnDebugPreviousPageButtonClick()
    {
        OnPreviousPageButtonClick();
    }

    public void OnDebugNextPageButtonClick()
    {
        OnNextPageButtonClick();
    }

    /// <summary>
    /// Fixed indices: OnDebugButtonPopUpClick4 needs at least five mappings, or the indexer throws.
    /// </summary>
    public void OnDebugButtonPopUpClick()
    {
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
}

/// <summary>
/// Serializable pairing of an opening button with the gallery it shows; it holds no close button.
/// </summary>
[System.Serializable]
public class ButtonPopUpMapping
{
    public Button openButton;
    public Booth7_PopUpGallery popUpGallery;
}
