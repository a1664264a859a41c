/*
 * Runs a desktop pause menu: open and close events set the menu root active or inactive, and its
 * buttons and sliders relay resume, quit, language, master volume and mouse sensitivity. Slider
 * movements send set requests, and changed events from elsewhere move the sliders without
 * notifying, so the two directions do not loop. The sensitivity slider works on 0–1 and is mapped
 * to a sensitivity between 0.2 and 6 in both directions. Listeners are attached in Awake and
 * detached in OnDestroy, so they stay attached while the menu is hidden.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class WindowPauseMenuListener : MonoBehaviour
{
    /// <summary>
    /// Awake forces the sensitivity slider onto this 0–1 range, which ToSliderValue and
    /// ToSensitivityValue assume.
    /// </summary>
    private const float SliderMin = 0f;
    private const float SliderMax = 1f;

    [SerializeField] private GameObject pauseMenuRoot;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private Slider masterVolumeSlider;
    [SerializeField] private Slider mouseSensitivitySlider;

    public Button chineseButton;
    public Button englishButton;

    private void Start()
    {
        GameManager.EnsureInstance();
    }
    private void Awake()
    {
        GameEventManager.AddListener(GameEvent.OpenWindowPauseMenu, OnOpenWindowPauseMenu);
        GameEventManager.AddListener(GameEvent.CloseWindowPauseMenu, OnCloseWindowPauseMenu);
        GameEventManager.AddListener(GameEvent.MasterVolumeChanged, OnMasterVolumeChangedEvent);
        GameEventManager.AddListener(GameEvent.MouseSensitivityChanged, OnMouseSensitivityChangedEvent);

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

        if (mouseSensitivitySlider != null)
        {
            // Range is set before the listener is attached.
            mouseSensitivitySlider.minValue = SliderMin;
            mouseSensitivitySlider.maxValue = SliderMax;
            mouseSensitivitySlider.onValueChanged.AddListener(OnMouseSensitivitySliderChanged);
        }

        // Sent after the changed-event listeners are attached, so any replies update the sliders.
        GameEventManager.Invoke(GameEvent.MasterVolumeSyncRequested);
        GameEventManager.Invoke(GameEvent.MouseSensitivitySyncRequested);
    }

    private void OnDestroy()
    {
        GameEventManager.RemoveListener(GameEvent.OpenWindowPauseMenu, OnOpenWindowPauseMenu);
        GameEventManager.RemoveListener(GameEvent.CloseWindowPauseMenu, OnCloseWindowPauseMenu);
        GameEventManager.RemoveListener(GameEvent.MasterVolumeChanged, OnMasterVolumeChangedEvent);
        GameEventManager.RemoveListener(GameEvent.MouseSensitivityChanged, OnMouseSensitivityChangedEvent);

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

        if (mouseSensitivitySlider != null)
        {
            mouseSensitivitySlider.onValueChanged.RemoveListener(OnMouseSensitivitySliderChanged);
        }
    }


    private void OnMasterVolumeChangedEvent(GameEventData data)
    {
        if (masterVolumeSlider == null)
        {
            return;
        }

        if (data != null && data.TryGet(0, out float volume))
        {
            // Clamped to 0–1 and set without notify so no set request is echoed back.
            masterVolumeSlider.SetValueWithoutNotify(Mathf.Clamp01(volume));
        }
    }

    private void OnMasterVolumeSliderChanged(float volume)
    {
        GameEventManager.Invoke(
            GameEvent.MasterVolumeSetRequested,
            new GameEventData(volume));
    }

    private void OnMouseSensitivityChangedEvent(GameEventData data)
    {
        if (mouseSensitivitySlider == null)
        {
            return;
        }

        if (data != null && data.TryGet(0, out float sensitivity))
        {
            // Sensitivity is converted to the slider's 0–1 position before display.
            mouseSensitivitySlider.SetValueWithoutNotify(ToSliderValue(sensitivity));
        }
    }

    private void OnMouseSensitivitySliderChanged(float sliderValue)
    {
        // The 0–1 slider position is converted back to a sensitivity before sending.
        GameEventManager.Invoke(
            GameEvent.MouseSensitivitySetRequested,
            new GameEventData(ToSensitivityValue(sliderValue)));
    }

    /// <summary>
    /// Maps 0.2–6 onto 0–1: 3.1 → (3.1 − 0.2) / 5.8 = 0.5; values beyond either end clamp, so 8 → 1
    /// and 0.1 → 0.
    /// </summary>
    private static float ToSliderValue(float sensitivity)
    {
        return Mathf.Clamp01(Mathf.InverseLerp(
            0.2f,
            6f,
            sensitivity));
    }

    /// <summary>
    /// Inverse of ToSliderValue: 0.5 → 0.2 + 0.5 × 5.8 = 3.1, so a round trip returns the same
    /// value.
    /// </summary>
    private static float ToSensitivityValue(float sliderValue)
    {
        float normalizedValue = Mathf.Clamp01(sliderValue);
        return Mathf.Lerp(
            0.2f,
            6f,
            normalizedValue);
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

    /// <summary>
    /// No visibility flag here: every open or close request sets the root's active state, even when
    /// it already matches.
    /// </summary>
    private void SetVisible(bool visible)
    {
        GameObject visibilityRoot = pauseMenuRoot != null ? pauseMenuRoot : gameObject;
        visibilityRoot.SetActive(visible);
    }
}
