/*
 * Drives a stage with curtains, two video buttons and a black cover over the screen. A click
 * disables its button, stops any tracked video, closes then reopens the curtains, and only
 * afterwards raises the 2D play event and shows the cover at full black. Replies arrive through
 * global events subscribed while the component is enabled: a start fades the cover out after a
 * delay, a failure or stop turns it black again, and an end chains Video 1 into Video 2 and Video
 * 2 back into Video 1 when the two flags allow. currentlyPlaying is the shared state, and every
 * handler ignores events while it is None.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ELSALIA.GallerySystem;

public class OperaPavilionController : MonoBehaviour
{
    public CurtainsController curtainsController;
    public Button Video_1_Button;
    public Button Video_2_Button;

    [SerializeField]
    [Tooltip("Black image shown while the opera video is loading. Assign an Image or RawImage placed above the video screen.")]
    private Graphic blackLoadingOverlay;
    [SerializeField]
    [Tooltip("Fade-out duration for the black loading image after video playback starts.")]
    private float blackOverlayFadeOutDuration = 0.5f;
    [SerializeField]
    [Tooltip("Delay before the black loading image starts fading out after video playback starts.")]
    private float blackOverlayFadeStartDelay = 1f;

    [Tooltip("Video 1 URL (2D video)")]
    public string Video_1_Url;

    [Tooltip("Video 2 URL (2D video)")]
    public string Video_2_Url;

    [Tooltip("Optional: YouTubeVideoSO for Video 1")]
    public YouTubeVideoSO video1SO;

    [Tooltip("Optional: YouTubeVideoSO for Video 2")]
    public YouTubeVideoSO video2SO;

    [Tooltip("Auto-play Video 2 after Video 1 ends")]
    public bool autoPlayNext = true;

    [Tooltip("Loop playback (restart Video 1 after Video 2 ends)")]
    public bool loopPlayback = false;

    [SerializeField]
    private bool debugMode = false;

    /// <summary>Track which video is currently playing</summary>
    private enum PlayingVideo { None, Video1, Video2 }

    /// <summary>
    /// Set only by PlayVideo_1 and PlayVideo_2 after their URL check passes; cleared when a tracked
    /// video is stopped, when Video 1 is requested, or when a chain ends.
    /// </summary>
    private PlayingVideo currentlyPlaying = PlayingVideo.None;
    /// <summary>
    /// Handle of the running cover fade, kept so a new fade or OnDisable can cancel it.
    /// </summary>
    private Coroutine blackOverlayFadeRoutine;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        if (Video_1_Button != null)
        {
            Video_1_Button.onClick.AddListener(PreperarePlayVideo_1);
        }

        if (Video_2_Button != null)
        {
            Video_2_Button.onClick.AddListener(PreperarePlayVideo_2);
        }

        // The cover starts hidden and inactive until a video is requested.
        HideBlackLoadingOverlayImmediate();
    }

    private void OnEnable()
    {
        GameEventManager.AddListener(GameEvent.Video2DEnded, OnVideoEnded);
        GameEventManager.AddListener(GameEvent.Video2DStarted, OnVideo2DStarted);
        GameEventManager.AddListener(GameEvent.Video2DFailed, OnVideo2DFailed);
        GameEventManager.AddListener(GameEvent.StopVideo2D, OnStopVideo2D);
    }

    private void OnDisable()
    {
        GameEventManager.RemoveListener(GameEvent.Video2DEnded, OnVideoEnded);
        GameEventManager.RemoveListener(GameEvent.Video2DStarted, OnVideo2DStarted);
        GameEventManager.RemoveListener(GameEvent.Video2DFailed, OnVideo2DFailed);
        GameEventManager.RemoveListener(GameEvent.StopVideo2D, OnStopVideo2D);
        StopBlackOverlayFade();
    }

    /// <summary>
    /// Opens the curtains with animation
    /// </summary>
    public void OpenCurtains()
    {
        curtainsController.CurtainsAnimation(true);
    }

    /// <summary>
    /// Closes the curtains with animation.
    /// 關閉帷幕動畫。
    /// </summary>
    public void CloseCurtains()
    {
        curtainsController.CurtainsAnimation(false);
    }

    /// <summary>
    /// Play Curtains Animation.
    /// Close and Open.
    /// </summary>
    public void PlayCurtainsAnimation(System.Action onComplete = null)
    {
        // Closes first and reopens from the close callback. onComplete is handed to the opening
        // call, so the caller's next step runs only after both animations, as CurtainsController
        // reports them done.
        curtainsController.CurtainsAnimation(false, () =>
        {
            curtainsController.CurtainsAnimation(true, onComplete);
        });
    }

    /// <summary>
    /// UnityEvent for Video_1_Button
    /// </summary>
    public void PreperarePlayVideo_1()
    {
        // The button stays non-interactable through the curtain sequence and is re-enabled in the
        // callback, so a second click cannot start another sequence while one is running.
        if (Video_1_Button != null)
        {
            Video_1_Button.interactable = false;
        }

        // The old video is stopped right away, before the curtains begin to close, not once they
        // are shut.
        StopCurrentVideo();
        currentlyPlaying = PlayingVideo.None;

        PlayCurtainsAnimation(() =>
        {
            PlayVideo_1();
            if (Video_1_Button != null)
            {
                Video_1_Button.interactable = true;
            }
        });
    }

    /// <summary>
    /// UnityEvent for Video_2_Button
    /// </summary>
    public void PreperarePlayVideo_2()
    {
        if (Video_2_Button != null)
        {
            Video_2_Button.interactable = false;
        }

        StopCurrentVideo();

        PlayCurtainsAnimation(() =>
        {
            PlayVideo_2();
            if (Video_2_Button != null)
            {
                Video_2_Button.interactable = true;
            }
        });
    }

    public void PlayVideo_1()
    {
        // The ScriptableObject's URL wins when one is assigned; the ScriptableObject itself,
        // possibly null, goes along with the URL in the event data.
        var url = video1SO != null ? video1SO.YoutubeURL : Video_1_Url;
        if (string.IsNullOrWhiteSpace(url))
        {
            Debug.LogWarning("[OperaPavilionController] Video 1 URL is empty.");
            return;
        }

        // State is set and the cover made opaque before the play event is raised, so the start,
        // failure and end handlers, which ignore events while nothing is tracked, accept the
        // replies.
        currentlyPlaying = PlayingVideo.Video1;
        ShowBlackLoadingOverlayImmediate();

        if (debugMode)
            Debug.Log($"[OperaPavilionController] Playing Video 1: {url}");

        GameEventManager.Invoke(GameEvent.PlayVideo2D, new GameEventData(url, video1SO));
    }

    public void PlayVideo_2()
    {
        var url = video2SO != null ? video2SO.YoutubeURL : Video_2_Url;
        if (string.IsNullOrWhiteSpace(url))
        {
            Debug.LogWarning("[OperaPavilionController] Video 2 URL is empty.");
            return;
        }

        currentlyPlaying = PlayingVideo.Video2;
        ShowBlackLoadingOverlayImmediate();

        if (debugMode)
            Debug.Log($"[OperaPavilionController] Playing Video 2: {url}");

        GameEventManager.Invoke(GameEvent.PlayVideo2D, new GameEventData(url, video2SO));
    }

    /// <summary>
    /// Closes Opera by closing curtains and stopping video.
    /// </summary>
    public void CloseOpera()
    {
        if (curtainsController != null)
        {
            curtainsController.CurtainsAnimation(false);
        }
        StopCurrentVideo();
    }

    /// <summary>
    /// Stops the currently playing video.
    /// 停止當前正在播放的影片。
    /// </summary>
    private void StopCurrentVideo()
    {
        // When no video is tracked nothing is raised, so calling this twice, or from CloseOpera
        // after a chain ended, sends no stop event.
        if (currentlyPlaying != PlayingVideo.None)
        {
            if (debugMode)
                Debug.Log($"[OperaPavilionController] Stopping current video: {currentlyPlaying}");

            GameEventManager.Invoke(GameEvent.StopVideo2D);
            currentlyPlaying = PlayingVideo.None;
        }
    }

    private void OnVideo2DStarted(GameEventData data)
    {
        if (currentlyPlaying == PlayingVideo.None)
            return;

        FadeOutBlackLoadingOverlay();
    }

    private void OnVideo2DFailed(GameEventData data)
    {
        if (currentlyPlaying == PlayingVideo.None)
            return;

        // A failure leaves currentlyPlaying as it was and keeps the cover black; this handler
        // starts no other video.
        ShowBlackLoadingOverlayImmediate();
    }

    private void OnStopVideo2D(GameEventData data)
    {
        if (currentlyPlaying == PlayingVideo.None)
            return;

        ShowBlackLoadingOverlayImmediate();
    }

    private void ShowBlackLoadingOverlayImmediate()
    {
        SetBlackLoadingOverlayAlpha(1f, true);
    }

    private void HideBlackLoadingOverlayImmediate()
    {
        SetBlackLoadingOverlayAlpha(0f, false);
    }

    private void FadeOutBlackLoadingOverlay()
    {
        // Cancels an earlier fade first so two routines never write alpha at once; the cover is
        // reactivated because the fade starts from its current alpha.
        StopBlackOverlayFade();

        if (blackLoadingOverlay == null)
            return;

        blackLoadingOverlay.gameObject.SetActive(true);
        blackOverlayFadeRoutine = StartCoroutine(FadeBlackLoadingOverlayRoutine());
    }

    private IEnumerator FadeBlackLoadingOverlayRoutine()
    {
        if (blackOverlayFadeStartDelay > 0f)
        {
            yield return new WaitForSeconds(blackOverlayFadeStartDelay);
        }

        // The duration is floored at 0.01 s so the division below never divides by zero. Example:
        // start alpha 1 and duration 0.5 s give an alpha of 0.5 after 0.25 s; Lerp clamps its
        // factor, so an overshoot on the last frame still gives 0.
        float duration = Mathf.Max(0.01f, blackOverlayFadeOutDuration);
        float elapsed = 0f;
        float startAlpha = blackLoadingOverlay.color.a;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float alpha = Mathf.Lerp(startAlpha, 0f, elapsed / duration);
            SetBlackLoadingOverlayAlpha(alpha, true);
            yield return null;
        }

        // Ends at alpha 0 and inactive, the same hidden state that Start sets.
        SetBlackLoadingOverlayAlpha(0f, false);
        blackOverlayFadeRoutine = null;
    }

    private void SetBlackLoadingOverlayAlpha(float alpha, bool active)
    {
        if (blackLoadingOverlay == null)
            return;

        blackLoadingOverlay.gameObject.SetActive(active);
        // RGB is forced to black and alpha is clamped to 0..1, so any tint set on the Graphic is
        // replaced.
        blackLoadingOverlay.color = new Color(0f, 0f, 0f, Mathf.Clamp01(alpha));
    }

    private void StopBlackOverlayFade()
    {
        if (blackOverlayFadeRoutine == null)
            return;

        StopCoroutine(blackOverlayFadeRoutine);
        blackOverlayFadeRoutine = null;
    }

    /// <summary>
    /// Shows the black loading overlay, then continues with the next video if configured.
    /// If Video 1 ends and autoPlayNext is true, Video 2 starts.
    /// If Video 2 ends and loopPlayback is true, Video 1 starts again.
    /// </summary>
    private void OnVideoEnded(GameEventData data)
    {
        if (currentlyPlaying == PlayingVideo.None)
            return;

        // The cover goes black between videos and hides the gap until the next Video2DStarted
        // fades it out.
        ShowBlackLoadingOverlayImmediate();

        switch (currentlyPlaying)
        {
            case PlayingVideo.Video1:
                if (autoPlayNext)
                {
                    if (debugMode)
                        Debug.Log("[OperaPavilionController] Video 1 播放結束，自動播放 Video 2");
                    PlayVideo_2();
                }
                else
                {
                    if (debugMode)
                        Debug.Log("[OperaPavilionController] Video 1 播放結束，autoPlayNext 已停用");
                    // Clearing the state makes every handler ignore later events for this finished
                    // video.
                    currentlyPlaying = PlayingVideo.None;
                }
                break;

            case PlayingVideo.Video2:
                if (loopPlayback)
                {
                    if (debugMode)
                        Debug.Log("[OperaPavilionController] Video 2 播放結束，循環播放重新開始 Video 1");
                    PlayVideo_1();
                }
                else
                {
                    if (debugMode)
                        Debug.Log("[OperaPavilionController] Video 2 播放結束");
                    currentlyPlaying = PlayingVideo.None;
                }
                break;
        }
    }
}
