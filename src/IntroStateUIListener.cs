/*
 * Drives the intro UI from game events: entering intro shows the credit panel, advancing shows
 * language selection, picking a language shows the intro panel, and exiting hides everything
 * including the root. The two language buttons set the localization language and then raise the
 * events that move the flow on. RefreshLanguageObjects keeps per-language object groups in step
 * with the current language. Listeners added in OnEnable are removed in OnDisable, so a disabled
 * component ignores the flow.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI listener for the intro flow.
/// Shows Credit UI first, advances to Language Selection, then shows the Intro UI.
/// </summary>
public class IntroStateUIListener : MonoBehaviour
{
    [SerializeField] private GameObject rootObject;
    [SerializeField] private GameObject creditUIRoot;
    [SerializeField] private GameObject introUIRoot;
    [SerializeField] private GameObject languageSelectionUIRoot;

    /// <summary>
    /// Each group pairs a language name with objects that are shown only while that language is
    /// current; see RefreshLanguageObjects.
    /// </summary>
    [SerializeField] private List<LanguageObjectGroup> languageObjectGroups = new List<LanguageObjectGroup>();
    
    public Button chineseButton;
    public Button englishButton;

    private void OnEnable()
    {
        GameEventManager.AddListener(GameEvent.PlayerStateEnteredIntro, OnPlayerStateEnteredIntro);
        GameEventManager.AddListener(GameEvent.IntroAdvancedToLanguageSelection, OnIntroAdvancedToLanguageSelection);
        GameEventManager.AddListener(GameEvent.IntroLanguageSelected, OnIntroLanguageSelected);
        GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelectedEvent);
        GameEventManager.AddListener(GameEvent.PlayerStateExitedIntro, OnPlayerStateExitedIntro);

        // Removing before adding means that enabling the component again does not stack a second
        // click handler on the button.
        if (chineseButton != null)
        {
            chineseButton.onClick.RemoveListener(OnChineseButtonClick);
            chineseButton.onClick.AddListener(OnChineseButtonClick);
        }
        
        if (englishButton != null)
        {
            englishButton.onClick.RemoveListener(OnEnglishButtonClick);
            englishButton.onClick.AddListener(OnEnglishButtonClick);
        }
        
        // Ending with a refresh makes the language objects match whatever language is current when
        // the component is enabled.
        RefreshLanguageObjects();
    }

    private void OnDisable()
    {
        GameEventManager.RemoveListener(GameEvent.PlayerStateEnteredIntro, OnPlayerStateEnteredIntro);
        GameEventManager.RemoveListener(GameEvent.IntroAdvancedToLanguageSelection, OnIntroAdvancedToLanguageSelection);
        GameEventManager.RemoveListener(GameEvent.IntroLanguageSelected, OnIntroLanguageSelected);
        GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelectedEvent);
        GameEventManager.RemoveListener(GameEvent.PlayerStateExitedIntro, OnPlayerStateExitedIntro);

        if (chineseButton != null)
        {
            chineseButton.onClick.RemoveListener(OnChineseButtonClick);
        }
        
        if (englishButton != null)
        {
            englishButton.onClick.RemoveListener(OnEnglishButtonClick);
        }
    }

    /// <summary>
    /// Each state handler sets all three panels explicitly, so the result does not depend on which
    /// panel was showing before.
    /// </summary>
    private void OnPlayerStateEnteredIntro(GameEventData _)
    {
        SetUIActive(creditUIRoot, true);
        SetUIActive(languageSelectionUIRoot, false);
        SetUIActive(introUIRoot, false);
        SetUIActive(rootObject, true);
    }

    private void OnIntroAdvancedToLanguageSelection(GameEventData _)
    {
        SetUIActive(creditUIRoot, false);
        SetUIActive(languageSelectionUIRoot, true);
        SetUIActive(introUIRoot, false);
        SetUIActive(rootObject, true);
    }

    private void OnIntroLanguageSelected(GameEventData _)
    {
        SetUIActive(creditUIRoot, false);
        SetUIActive(languageSelectionUIRoot, false);
        SetUIActive(introUIRoot, true);
        SetUIActive(rootObject, true);
        RefreshLanguageObjects();
    }

    /// <summary>
    /// Unlike the other handlers, this one also hides the root, so nothing from the intro stays
    /// visible.
    /// </summary>
    private void OnPlayerStateExitedIntro(GameEventData _)
    {
        SetUIActive(creditUIRoot, false);
        SetUIActive(introUIRoot, false);
        SetUIActive(languageSelectionUIRoot, false);
        SetUIActive(rootObject, false);
    }

    /// <summary>
    /// Panels left unassigned in the Inspector are skipped rather than throwing.
    /// </summary>
    private void SetUIActive(GameObject target, bool active)
    {
        if (target != null)
        {
            target.SetActive(active);
        }
    }
    
    private void OnChineseButtonClick()
    {
        LocalizationManager.CurrentLanguage = "Chinese";
        OnLanguageSelected();
    }
    
    private void OnEnglishButtonClick()
    {
        LocalizationManager.CurrentLanguage = "English";
        OnLanguageSelected();
    }
    
    /// <summary>
    /// The click handler sets the language before these events fire, so their listeners read the
    /// new value. LanguageSelected is raised first, then IntroLanguageSelected moves the flow to
    /// the intro panel.
    /// </summary>
    private void OnLanguageSelected()
    {
        // Notify other systems about language change
        GameEventManager.Invoke(GameEvent.LanguageSelected);
        
        // Advance to playback state instead of directly playing
        GameEventManager.Invoke(GameEvent.IntroLanguageSelected);
    }

    private void OnLanguageSelectedEvent(GameEventData _)
    {
        RefreshLanguageObjects();
    }

    private void RefreshLanguageObjects()
    {
        if (languageObjectGroups == null || languageObjectGroups.Count == 0)
            return;

        string currentLang = LocalizationManager.CurrentLanguage;
        for (int i = 0; i < languageObjectGroups.Count; i++)
        {
            LanguageObjectGroup group = languageObjectGroups[i];
            // A group is shown only when its name is non-empty and matches the current language
            // ignoring case. For example, a group named "english" is active while the current
            // language is "English", and a group with an empty name stays hidden in every
            // language.
            bool isActive = !string.IsNullOrEmpty(group.i2Language)
                && string.Equals(group.i2Language, currentLang, StringComparison.OrdinalIgnoreCase);

            if (group.objects != null)
            {
                for (int j = 0; j < group.objects.Count; j++)
                {
                    GameObject obj = group.objects[j];
                    if (obj != null)
                    {
                        obj.SetActive(isActive);
                    }
                }
            }
        }
    }
}
