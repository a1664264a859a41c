/*
 * Runs a VR pause menu: open and close events show or hide the menu root and switch the UI pointer
 * on or off for the selected hands, while its buttons relay resume, quit, language and
 * master-volume changes. Volume travels by events: user changes on the slider or step buttons send
 * MasterVolumeSetRequested, and MasterVolumeChanged events move the slider without notifying, so
 * the two directions do not feed each other. Listeners are attached in Awake and detached in
 * OnDestroy.
 */
using HurricaneVR.Framework.Shared;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class VRPauseMenuListener : MonoBehaviour
{
    /// <summary>
    /// Used by the step buttons only when there is neither a slider nor a GameManager instance to
    /// read the current volume from.
    /// </summary>
    private const float DefaultMasterVolume = 0.8f;

    [Header("Pause Menu")]
    [SerializeField] private GameObject pauseMenuRoot;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private Slider masterVolumeSlider;
    [SerializeField] private Button volumeDownButton;
    [SerializeField] private Button volumeUpButton;
    [SerializeField, Range(0.01f, 0.5f)] private float volumeStep = 0.1f;
    [SerializeField] private Button chineseButton;
    [SerializeField] private Button englishButton;

    [Header("VR UI Pointer")]
    [SerializeField] private ELSALIA.GallerySystem.UIPointerDirectActivator pointerActivator;
    [SerializeField] private bool useLeftHand = true;
    [SerializeField] private bool useRightHand = true;

    /// <summary>
    /// Mirrors whether the menu root is active, so SetVisible can skip requests that change
    /// nothing; seeded from the root in Awake.
    /// </summary>
    private bool isMenuVisible;

    private void Start()
    {
        GameManager.EnsureInstance();
    }

    private void Awake()
    {
        // Subscribing in Awake rather than OnEnable keeps these handlers attached while the menu
        // root, which may be this GameObject, is deactivated.
        GameEventManager.AddListener(GameEvent.OpenWindowPauseMenu, OnOpenWindowPauseMenu);
        GameEventManager.AddListener(GameEvent.CloseWindowPauseMenu, OnCloseWindowPauseMenu);
        GameEventManager.AddListener(GameEvent.MasterVolumeChanged, OnMasterVolumeChangedEvent);

        if (resumeButton != null)
        {
            resumeButton.onClick.AddListener(ResumeFromUIButton);
        }

        if (quitButton != null)
        {
            quitButton.onClick.AddListener(RequestQuitFromUIButton);
        }

        if (chineseButton != null)
        {
            chineseButton.onClick.AddListener(OnChineseButtonClick);
        }

        if (englishButton != null)
        {
            englishButton.onClick.AddListener(OnEnglishButtonClick);
        }

        if (masterVolumeSlider != null)
        {
            masterVolumeSlider.onValueChanged.AddListener(OnMasterVolumeSliderChanged);
        }

        if (volumeDownButton != null)
        {
            volumeDownButton.onClick.AddListener(OnVolumeDownButtonClick);
        }

        if (volumeUpButton != null)
        {
            volumeUpButton.onClick.AddListener(OnVolumeUpButtonClick);
        }

        // Falls back to this GameObject when no separate root is assigned; SetVisible uses the
        // same rule.
        GameObject visibilityRoot = pauseMenuRoot != null ? pauseMenuRoot : gameObject;
        isMenuVisible = visibilityRoot.activeSelf;
        // Puts the pointers in step with the menu's starting visibility.
        SetPointerActive(isMenuVisible);
        // Sent after the MasterVolumeChanged listener is attached, so any reply to this request
        // reaches the slider.
        GameEventManager.Invoke(GameEvent.MasterVolumeSyncRequested);
    }

    private void OnDestroy()
    {
        GameEventManager.RemoveListener(GameEvent.OpenWindowPauseMenu, OnOpenWindowPauseMenu);
        GameEventManager.RemoveListener(GameEvent.CloseWindowPauseMenu, OnCloseWindowPauseMenu);
        GameEventManager.RemoveListener(GameEvent.MasterVolumeChanged, OnMasterVolumeChangedEvent);

        if (resumeButton != null)
        {
            resumeButton.onClick.RemoveListener(ResumeFromUIButton);
        }

        if (quitButton != null)
        {
            quitButton.onClick.RemoveListener(RequestQuitFromUIButton);
        }

        if (chineseButton != null)
        {
            chineseButton.onClick.RemoveListener(OnChineseButtonClick);
        }

        if (englishButton != null)
        {
            englishButton.onClick.RemoveListener(OnEnglishButtonClick);
        }

        if (masterVolumeSlider != null)
        {
            masterVolumeSlider.onValueChanged.RemoveListener(OnMasterVolumeSliderChanged);
        }

        if (volumeDownButton != null)
        {
            volumeDownButton.onClick.RemoveListener(OnVolumeDownButtonClick);
        }

        if (volumeUpButton != null)
        {
            volumeUpButton.onClick.RemoveListener(OnVolumeUpButtonClick);
        }

        // Pointers are turned off so none stay active after the menu is gone.
        SetPointerActive(false);
        isMenuVisible = false;
    }

    private void OnMasterVolumeChangedEvent(GameEventData data)
    {
        if (masterVolumeSlider == null)
        {
            return;
        }

        if (data != null && data.TryGet(0, out float volume))
        {
            // Values outside 0–1 are clamped; SetValueWithoutNotify keeps this update from
            // re-sending a set request.
            masterVolumeSlider.SetValueWithoutNotify(Mathf.Clamp01(volume));
        }
    }

    private void OnMasterVolumeSliderChanged(float volume)
    {
        GameEventManager.Invoke(
            GameEvent.MasterVolumeSetRequested,
            new GameEventData(volume));
    }

    private void OnVolumeDownButtonClick()
    {
        AdjustMasterVolume(-volumeStep);
    }

    private void OnVolumeUpButtonClick()
    {
        AdjustMasterVolume(volumeStep);
    }

    private void AdjustMasterVolume(float delta)
    {
        float currentVolume =
            masterVolumeSlider != null
                ? masterVolumeSlider.value
                : GameManager.Instance != null
                    ? GameManager.Instance.MasterVolume
                    : DefaultMasterVolume;
        float nextVolume = Mathf.Clamp01(currentVolume + delta);
        // Clamped and then snapped to one decimal: 0.63 + 0.1 = 0.73 → 7.3 rounds to 7 → 0.7.
        nextVolume = Mathf.Round(nextVolume * 10f) / 10f;

        if (masterVolumeSlider != null)
        {
            // Setting value raises onValueChanged when it changes, which sends the set request
            // through OnMasterVolumeSliderChanged; returning avoids sending it twice.
            masterVolumeSlider.value = nextVolume;
            return;
        }

        // With no slider, the request is sent directly.
        GameEventManager.Invoke(
            GameEvent.MasterVolumeSetRequested,
            new GameEventData(nextVolume));
    }


    private void OnChineseButtonClick()
    {
        // The language name is handed to I2 Localization as is, then LanguageSelected is
        // broadcast.
        LocalizationManager.CurrentLanguage = "Chinese";
        OnLanguageSelected();
    }

    private void OnEnglishButtonClick()
    {
        LocalizationManager.CurrentLanguage = "English";
        OnLanguageSelected();
    }

    private void OnLanguageSelected()
    {
        GameEventManager.Invoke(GameEvent.LanguageSelected);
    }

    public void ResumeFromUIButton()
    {
        GameEventManager.Invoke(GameEvent.WindowResumeRequested);
    }

    public void RequestQuitFromUIButton()
    {
        // Ends the player; the Unity editor ignores this call.
        Application.Quit();
    }

    private void OnOpenWindowPauseMenu(GameEventData _)
    {
        SetVisible(true);
    }

    private void OnCloseWindowPauseMenu(GameEventData _)
    {
        SetVisible(false);
    }

    private void SetVisible(bool visible)
    {
        // Repeated open or close requests return here without touching the root or pointers.
        if (isMenuVisible == visible)
        {
            return;
        }

        isMenuVisible = visible;
        GameObject visibilityRoot = pauseMenuRoot != null ? pauseMenuRoot : gameObject;
        visibilityRoot.SetActive(visible);
        SetPointerActive(visible);
    }

    /// <summary>
    /// Activates or deactivates the pointer on each hand enabled by useLeftHand and useRightHand;
    /// does nothing without an activator.
    /// </summary>
    private void SetPointerActive(bool active)
    {
        if (pointerActivator == null)
        {
            return;
        }

        if (active)
        {
            if (useLeftHand)
            {
                pointerActivator.Activate(HVRHandSide.Left);
            }

            if (useRightHand)
            {
                pointerActivator.Activate(HVRHandSide.Right);
            }
        }
        else
        {
            if (useLeftHand)
            {
                pointerActivator.Deactivate(HVRHandSide.Left);
            }

            if (useRightHand)
            {
                pointerActivator.Deactivate(HVRHandSide.Right);
            }
        }
    }
}
