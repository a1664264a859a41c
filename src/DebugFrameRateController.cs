/*
 * Cycles the global frame-rate cap through 30, 45 and 60 each time a toggle request arrives, and
 * briefly shows a text overlay with the new cap and a smoothed FPS reading. Update smooths the
 * unscaled frame time every frame, whether or not the overlay is visible, and refreshes the
 * overlay text until its hide time passes. ToggleDebugTargetFrameRate writes the cap and hands off
 * to ShowDebugFpsOverlay, which activates the text and sets that hide time.
 */
using TMPro;
using UnityEngine;

public class DebugFrameRateController : PersistentSingleton<DebugFrameRateController>
{
    private static readonly int[] DebugTargetFrameRates = { 30, 45, 60 };

    [Header("Debug")]
    [SerializeField] private bool enableDebugFrameRateToggle = true;
    [SerializeField] private TMP_Text debugFpsText;
    [SerializeField] private float debugFpsOverlayDuration = 3f;

    private float debugFpsOverlayHideTime;
    private float smoothedUnscaledDeltaTime;

    protected override void Awake()
    {
        base.Awake();
        // Only the instance that became Instance goes on to initialise; any other returns here.
        if (Instance != this)
        {
            return;
        }

        // Seeds the average with the current frame time, or 1/60 s when that is zero, so the first
        // reading does not climb slowly up from zero.
        smoothedUnscaledDeltaTime = Time.unscaledDeltaTime > 0f
            ? Time.unscaledDeltaTime
            : 1f / 60f;

        if (debugFpsText != null)
        {
            debugFpsText.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        GameEventManager.AddListener(
            GameEvent.DebugTargetFrameRateToggleRequested,
            OnDebugTargetFrameRateToggleRequested);
    }

    private void OnDisable()
    {
        GameEventManager.RemoveListener(
            GameEvent.DebugTargetFrameRateToggleRequested,
            OnDebugTargetFrameRateToggleRequested);
    }

    private void Update()
    {
        // Exponential moving average with weight 0.1: from 0.0167 s, a 0.0333 s frame gives 0.0167
        // + 0.1 × 0.0166 ≈ 0.0184 s, about 54 FPS.
        smoothedUnscaledDeltaTime = Mathf.Lerp(
            smoothedUnscaledDeltaTime,
            Time.unscaledDeltaTime,
            0.1f);

        if (debugFpsText == null || !debugFpsText.gameObject.activeSelf)
        {
            return;
        }

        if (Time.unscaledTime >= debugFpsOverlayHideTime)
        {
            debugFpsText.gameObject.SetActive(false);
            return;
        }

        debugFpsText.text = BuildDebugFpsOverlayText(Application.targetFrameRate);
    }

    private void OnDebugTargetFrameRateToggleRequested(GameEventData _)
    {
        ToggleDebugTargetFrameRate();
    }

    public void ToggleDebugTargetFrameRate()
    {
        if (!enableDebugFrameRateToggle)
        {
            return;
        }

        int currentTargetFrameRate = Application.targetFrameRate;
        int currentIndex = System.Array.IndexOf(DebugTargetFrameRates, currentTargetFrameRate);
        // IndexOf gives -1 when the current cap is not in the table, which restarts the cycle at
        // 30; otherwise it wraps, e.g. 60 at index 2 → (2 + 1) % 3 = 0 → 30.
        int nextIndex = currentIndex >= 0
            ? (currentIndex + 1) % DebugTargetFrameRates.Length
            : 0;
        int nextTargetFrameRate = DebugTargetFrameRates[nextIndex];

        Application.targetFrameRate = nextTargetFrameRate;
        ShowDebugFpsOverlay(nextTargetFrameRate);
    }

    private void ShowDebugFpsOverlay(int targetFrameRate)
    {
        if (debugFpsText == null)
        {
            Debug.Log($"[DebugFrameRateController] targetFrameRate switched to {targetFrameRate}, but Debug FPS Text is not assigned.");
            return;
        }

        debugFpsText.gameObject.SetActive(true);
        // Durations below 0.1 s, including zero or negative ones, are raised to 0.1 s.
        debugFpsOverlayHideTime = Time.unscaledTime + Mathf.Max(0.1f, debugFpsOverlayDuration);
        debugFpsText.text = BuildDebugFpsOverlayText(targetFrameRate);
    }

    private string BuildDebugFpsOverlayText(int targetFrameRate)
    {
        // The zero check keeps the reciprocal finite.
        float smoothedFps = smoothedUnscaledDeltaTime > 0f
            ? 1f / smoothedUnscaledDeltaTime
            : 0f;
        return $"FPS Cap {targetFrameRate} | FPS {Mathf.RoundToInt(smoothedFps)}";
    }
}
