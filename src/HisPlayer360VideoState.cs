/*
 * Runs a player state for watching a 360 video. Enter saves the rig pose, cursor mode, skybox and
 * UI input module, blocks movement and UI input, and subscribes to video events. PlayVideo starts
 * a coroutine that optionally fades and teleports, then asks HisPlayerCentralManager to play the
 * URL. A playback state machine (Idle, Loading, Playing, Ended, Failed, Stopped) moves only
 * through HandleTrigger, which raises state-changed and loading start/end events. UpdateState
 * polls for playback start and runs a two-press exit confirmation; BeginStopAndReturnTransition
 * stops playback and teleports back before calling its callback; Exit undoes Enter's setup and
 * always leaves the machine Idle.
 */
using ELSALIA.GallerySystem;
using UnityEngine;
using UnityEngine.EventSystems;

public class HisPlayer360VideoState : IPlayerState
{
    /// <summary>
    /// Inputs to HandleTrigger. TryResolveNextState maps each (state, trigger) pair to a target
    /// state, and IsTransitionAllowed then checks that target against the transition table.
    /// </summary>
    private enum Video360Trigger
    {
        PlayRequested = 0,
        VideoStarted = 1,
        VideoEnded = 2,
        VideoFailed = 3,
        ConfirmStop = 4,
        ExitState = 5,
        ExitCompleted = 6
    }

    /// <summary>
    /// After the first exit press, a second press counts only once this many seconds have passed
    /// since that first press.
    /// </summary>
    private const float ConfirmMinDelaySeconds = 1f;
    /// <summary>
    /// Measured from the first exit press. When it runs out, UpdateState raises CancelStopVideo360
    /// and the exit prompt closes.
    /// </summary>
    private const float ConfirmTimeoutSeconds = 4f;
    /// <summary>
    /// For this long after Enter, UpdateState ignores the exit button, though the loading poll
    /// above the check still runs.
    /// </summary>
    private const float InputGraceAfterEnterSeconds = 0.5f;
    /// <summary>
    /// Minimum time the loading skybox stays up. OnVideo360Started delays the Playing switch until
    /// this much loading time has passed.
    /// </summary>
    private const float MinLoadingSkyboxSeconds = 0.25f;

    /// <summary>
    /// Transition timings. Fade durations are clamped to zero or more again by
    /// ResolveFadeIn/OutDuration, and each hold is waited only when it is above zero.
    /// </summary>
    [Header("Transition")]
    [SerializeField]
    private Transform videoTeleportTarget;
    [SerializeField, Min(0f)]
    private float enterFadeInSeconds = 0.25f;
    [SerializeField, Min(0f)]
    private float enterHoldBlackSeconds = 0.10f;
    [SerializeField, Min(0f)]
    private float enterFadeOutSeconds = 0.25f;
    [SerializeField, Min(0f)]
    private float exitFadeInSeconds = 0.25f;
    [SerializeField, Min(0f)]
    private float exitHoldBlackSeconds = 0.10f;
    [SerializeField, Min(0f)]
    private float exitFadeOutSeconds = 0.25f;

    private string videoUrl;
    private YouTubeVideoSO currentVideoSO;
    /// <summary>
    /// True from BeginExitConfirmFlow until ResetConfirmState runs on cancel, Enter or Exit. A
    /// confirm does not clear it.
    /// </summary>
    private bool isWaitingForExitConfirm;
    /// <summary>
    /// Set while the button that opened or confirmed the prompt is still held. A fresh press is
    /// needed before a confirm can fire again.
    /// </summary>
    private bool waitButtonReleaseBeforeConfirm;
    private float confirmShownAtTime;
    private float confirmAcceptAfterTime;
    private float stateEnteredAtTime;
    private bool isLoadingVideo;
    /// <summary>
    /// -1 means no loading start was recorded. OnVideo360Started treats any value of zero or less
    /// as the minimum loading time already spent.
    /// </summary>
    private float loadingEnteredAtTime = -1f;
    private Material previousSkyboxMaterial;
    /// <summary>
    /// Compared ordinally in PlayVideo. Replaying the same URL stops the active playback first.
    /// </summary>
    private string lastPlayedUrl;
    private Coroutine playVideoRoutine;
    private Coroutine delayedVideoStartedRoutine;
    /// <summary>
    /// Changed only by TryTransition. It survives between Enter/Exit pairs, although Exit always
    /// leaves it Idle.
    /// </summary>
    private Video360PlaybackState playbackState;
    private bool cursorFreeModeBeforeEnter;
    private bool hasCapturedCursorState;
    /// <summary>
    /// The UI input module that SetUIInteractionBlocked switched off, plus its earlier enabled
    /// flag, so unblocking puts that same module back as it was.
    /// </summary>
    private BaseInputModule blockedUiInputModule;
    private bool blockedUiInputModuleWasEnabled;
    private bool isEnterTransitionRunning;
    private bool isStopTransitionRunning;
    /// <summary>
    /// Set once the stop transition has stopped playback, so Exit does not stop it a second time.
    /// Exit clears it at the end.
    /// </summary>
    private bool playbackStoppedByTransition;
    private Coroutine stopTransitionRoutine;
    /// <summary>
    /// Rig pose saved on Enter. The stop transition teleports back to it only when hasEntryRootPose
    /// is true.
    /// </summary>
    private Vector3 entryRootPosition;
    private Quaternion entryRootRotation;
    private bool hasEntryRootPose;

    public Video360PlaybackState PlaybackState => playbackState;
    public bool IsStopTransitionInProgress => isStopTransitionRunning;

    /// <summary>
    /// Assigns the GallerySystem video config for the currently selected URL.
    /// </summary>
    public void SetVideoConfig(YouTubeVideoSO videoSO)
    {
        currentVideoSO = videoSO;
    }

    public override void Enter(PlayerController player)
    {
        base.Enter(player);
        // Taken before PlayVideo's enter transition can teleport the rig, so the pose is the spot
        // the player left.
        CaptureEntryRootPose();
        // Exit restores this cursor mode only while hasCapturedCursorState is true, and then
        // clears that flag.
        cursorFreeModeBeforeEnter = player != null && player.IsCursorFreeMode;
        hasCapturedCursorState = true;

        // Inform listeners that we're entering the 360 video state
        GameEventManager.Invoke(GameEvent.PlayerStateChangeToPlayer360Video);

        // Start of the input grace window that UpdateState checks.
        stateEnteredAtTime = Time.time;
        ResetConfirmState();
        // Passing false clears leftover loading timers without raising a loading-end event.
        ResetLoadingState(false);

        // Each listener added here is removed at the top of Exit.
        GameEventManager.AddListener(GameEvent.ConfirmStopVideo360, OnConfirmStopVideo360);
        GameEventManager.AddListener(GameEvent.CancelStopVideo360, OnCancelStopVideo360);
        GameEventManager.AddListener(GameEvent.Video360Ready, OnVideo360Ready);
        GameEventManager.AddListener(GameEvent.Video360Started, OnVideo360Started);
        GameEventManager.AddListener(GameEvent.Video360Ended, OnVideo360Ended);
        GameEventManager.AddListener(GameEvent.Video360Failed, OnVideo360Failed);

        // Exit falls back to this skybox when player.normalSkyboxMaterial is null.
        previousSkyboxMaterial = RenderSettings.skybox;

        player.CaptureWindowsLookBefore360();
        player.ChangeCameraLayer(player.watch360Layer);
        // Shows the loading skybox if one is set up, otherwise the watch skybox, before any
        // playback is requested.
        ApplyLoadingOrWatchSkybox();

        player.isPlaying360Video = true;
        SetUIInteractionBlocked(true);

        Cursor.visible = false;

        if (Singleton<HisPlayerCentralManager>.Instance != null)
        {
            Singleton<HisPlayerCentralManager>.Instance.Initialize();
        }

        DisablePlayerMovementKeepRotation();

        player.StopEnvironmentAudio();
        // Goes straight through TryTransition, so OnStateTransition's side effects are skipped.
        // Under the table only Ended, Failed and Stopped may move to Idle.
        if (playbackState != Video360PlaybackState.Idle)
        {
            TryTransition(Video360PlaybackState.Idle, "enter_state");
        }

        Debug.Log("[PlayerState] Entered Player360Video state");
    }

    public void PlayVideo(string url)
    {
        // The URL is stored even when player is null. The loading and state events raised later
        // carry it.
        videoUrl = url;
        if (player == null)
        {
            return;
        }
        if (Singleton<HisPlayerCentralManager>.Instance == null)
        {
            Debug.LogError("[HisPlayer360VideoState] HisPlayerCentralManager.Instance is null.");
            // VideoFailed is accepted from Idle, Loading or Playing and logged as unhandled
            // otherwise. OnStateTransition reads the third value with TryGet(2, ...) to log the
            // error.
            HandleTrigger(
                Video360Trigger.VideoFailed,
                new GameEventData(0, "CentralManagerMissing", "HisPlayerCentralManager.Instance is null."),
                "central_manager_missing");
            return;
        }

        // Cancels any play request still in its enter transition, so only the latest URL reaches
        // PlayUrl. The new coroutine runs the fade and teleport from the start.
        if (playVideoRoutine != null)
        {
            StopCoroutine(playVideoRoutine);
            playVideoRoutine = null;
        }

        bool replaySameUrl = string.Equals(lastPlayedUrl, url, System.StringComparison.Ordinal);
        playVideoRoutine = StartCoroutine(PlayVideoRoutineWithEnterTransition(url, replaySameUrl));
    }

    /// <summary>
    /// Repeated calls during a running stop transition are ignored. onCompleted runs only if the
    /// coroutine reaches its end, and Exit stopping it first means the callback never fires.
    /// </summary>
    public void BeginStopAndReturnTransition(System.Action onCompleted)
    {
        if (stopTransitionRoutine != null || isStopTransitionRunning)
        {
            return;
        }
        stopTransitionRoutine = StartCoroutine(StopAndReturnTransitionRoutine(onCompleted));
    }

    public override void UpdateState()
    {
        if (player == null || !player.isPlaying360Video)
        {
            return;
        }

        // Polling fallback for a missed Video360Started event. It moves to Playing at once,
        // skipping the MinLoadingSkyboxSeconds delay, and the Playing transition cancels any
        // pending delayed start.
        if (playbackState == Video360PlaybackState.Loading)
        {
            var central = Singleton<HisPlayerCentralManager>.Instance;
            if (central != null && central.Is360Active && central.IsPlaying)
            {
                HandleTrigger(
                    Video360Trigger.VideoStarted,
                    null,
                    "polling_fallback_playing");
            }
        }

        if ((Time.time - stateEnteredAtTime) < InputGraceAfterEnterSeconds)
        {
            return;
        }

        // Read once per frame and treated as a held level. The release waits below rely on it
        // turning false when the button is let go.
        bool isExitButtonPressed = player.CheckButtonPressed();

        if (!isWaitingForExitConfirm)
        {
            if (isExitButtonPressed)
            {
                BeginExitConfirmFlow();
            }
            return;
        }

        // Example: first press at t=10.0, so at t=14.0 the cancel event is raised. This state's
        // own OnCancelStopVideo360 listener then resets the flow.
        if ((Time.time - confirmShownAtTime) >= ConfirmTimeoutSeconds)
        {
            GameEventManager.Invoke(
                GameEvent.CancelStopVideo360,
                new GameEventData(
                    videoUrl,
                    currentVideoSO));
            return;
        }

        // The press that opened the prompt is still held. A confirm cannot happen until the button
        // goes up.
        if (waitButtonReleaseBeforeConfirm)
        {
            if (!isExitButtonPressed)
            {
                waitButtonReleaseBeforeConfirm = false;
            }
            return;
        }

        // Example: first press at 10.0 and release at 10.3. A press at 10.6 is ignored, but if
        // still held at 11.0 it confirms.
        if (Time.time < confirmAcceptAfterTime)
        {
            return;
        }

        if (isExitButtonPressed)
        {
            GameEventManager.Invoke(
                GameEvent.ConfirmStopVideo360,
                new GameEventData(
                    videoUrl,
                    currentVideoSO));
            // isWaitingForExitConfirm stays true after confirming. Another ConfirmStopVideo360
            // needs a release and a new press before the timeout.
            waitButtonReleaseBeforeConfirm = true;
        }
    }

    public override void Exit(PlayerController player)
    {
        // Listeners go first, so video events raised by the stop calls during teardown are no
        // longer handled by this state.
        GameEventManager.RemoveListener(GameEvent.ConfirmStopVideo360, OnConfirmStopVideo360);
        GameEventManager.RemoveListener(GameEvent.CancelStopVideo360, OnCancelStopVideo360);
        GameEventManager.RemoveListener(GameEvent.Video360Ready, OnVideo360Ready);
        GameEventManager.RemoveListener(GameEvent.Video360Started, OnVideo360Started);
        GameEventManager.RemoveListener(GameEvent.Video360Ended, OnVideo360Ended);
        GameEventManager.RemoveListener(GameEvent.Video360Failed, OnVideo360Failed);

        if (playVideoRoutine != null)
        {
            StopCoroutine(playVideoRoutine);
            playVideoRoutine = null;
        }

        if (stopTransitionRoutine != null)
        {
            StopCoroutine(stopTransitionRoutine);
            stopTransitionRoutine = null;
        }

        CancelDelayedVideoStartedRoutine();
        ResetConfirmState();

        // Loading or Playing becomes Stopped, which also raises a loading-end event if loading was
        // still flagged.
        if (playbackState == Video360PlaybackState.Loading ||
            playbackState == Video360PlaybackState.Playing)
        {
            HandleTrigger(Video360Trigger.ExitState, null, "exit_state");
        }

        // Skipped when BeginStopAndReturnTransition already stopped playback.
        if (!playbackStoppedByTransition &&
            Singleton<HisPlayerCentralManager>.Instance != null)
        {
            Singleton<HisPlayerCentralManager>.Instance.StopActiveAndRestoreEnvironmentLoopIfNeeded();
        }

        player.ChangeCameraLayer(player.normalLayer);
        Debug.Log("[HisPlayer360VideoState] Exit: camera layer restored to normalLayer.");
        player.RestoreWindowsLookAfter360();
        player.isPlaying360Video = false;
        EnablePlayerMovement();

        if (hasCapturedCursorState)
        {
            if (cursorFreeModeBeforeEnter)
            {
                player.EnterCursorFreeMode();
            }
            else
            {
                player.ExitCursorFreeMode();
            }
        }

        // Skybox order: the player's normal skybox, then the one saved on Enter, else null.
        if (player.normalSkyboxMaterial != null)
        {
            player.ChangeSkyboxMaterial(player.normalSkyboxMaterial);
        }
        else if (previousSkyboxMaterial != null)
        {
            player.ChangeSkyboxMaterial(previousSkyboxMaterial);
        }
        else
        {
            player.ChangeSkyboxMaterial(null);
        }

        currentVideoSO = null;
        player.PlayEnvironmentAudio();

        // Second step of the teardown. Ended, Failed and Stopped all move to Idle, so every path
        // through Exit ends Idle.
        if (playbackState == Video360PlaybackState.Stopped ||
            playbackState == Video360PlaybackState.Ended ||
            playbackState == Video360PlaybackState.Failed)
        {
            HandleTrigger(Video360Trigger.ExitCompleted, null, "exit_complete");
        }

        // Puts the UI input module back to its recorded enabled flag.
        SetUIInteractionBlocked(false);
        hasCapturedCursorState = false;
        playbackStoppedByTransition = false;
        isEnterTransitionRunning = false;
        isStopTransitionRunning = false;

        Debug.Log("[PlayerState] Exited Player360Video state");
    }

    /// <summary>
    /// Blocking records the current EventSystem's input module and disables it only if it was
    /// enabled. Unblocking restores that same module's recorded flag, so a module that was already
    /// disabled stays disabled.
    /// </summary>
    private void SetUIInteractionBlocked(bool blocked)
    {
        if (blocked)
        {
            EventSystem currentEventSystem = EventSystem.current;
            if (currentEventSystem == null)
            {
                blockedUiInputModule = null;
                blockedUiInputModuleWasEnabled = false;
                return;
            }

            blockedUiInputModule = currentEventSystem.currentInputModule;
            if (blockedUiInputModule == null)
            {
                blockedUiInputModuleWasEnabled = false;
                return;
            }

            blockedUiInputModuleWasEnabled = blockedUiInputModule.enabled;
            if (blockedUiInputModuleWasEnabled)
            {
                blockedUiInputModule.enabled = false;
            }
            return;
        }

        if (blockedUiInputModule != null)
        {
            blockedUiInputModule.enabled = blockedUiInputModuleWasEnabled;
        }

        blockedUiInputModule = null;
        blockedUiInputModuleWasEnabled = false;
    }

    private void OnConfirmStopVideo360(GameEventData _)
    {
        // Moves to Stopped, then raises StopVideo360 with the URL and video config.
        HandleTrigger(Video360Trigger.ConfirmStop, null, "confirm_stop");
        GameEventManager.Invoke(
            GameEvent.StopVideo360,
            new GameEventData(
                videoUrl,
                currentVideoSO));
    }

    /// <summary>
    /// Closes the prompt. The next exit press opens a new prompt with fresh timestamps.
    /// </summary>
    private void OnCancelStopVideo360(GameEventData _)
    {
        ResetConfirmState();
    }

    private void BeginExitConfirmFlow()
    {
        // The first press opens the prompt. Example: at t=10.0, confirms are accepted from 11.0
        // and the prompt times out at 14.0.
        isWaitingForExitConfirm = true;
        waitButtonReleaseBeforeConfirm = true;
        confirmShownAtTime = Time.time;
        confirmAcceptAfterTime = Time.time + ConfirmMinDelaySeconds;

        GameEventManager.Invoke(
            GameEvent.TryStopVideo360,
            new GameEventData(
                videoUrl,
                currentVideoSO));
    }

    private void ResetConfirmState()
    {
        isWaitingForExitConfirm = false;
        waitButtonReleaseBeforeConfirm = false;
        confirmShownAtTime = 0f;
        confirmAcceptAfterTime = 0f;
    }

    /// <summary>
    /// Has no effect beyond its guard.
    /// </summary>
    private void OnVideo360Ready(GameEventData _)
    {
        // Intentionally no-op for now.
        if (player == null || !player.isPlaying360Video)
        {
            return;
        }
    }

    private void OnVideo360Ended(GameEventData _)
    {
        if (player == null || !player.isPlaying360Video)
        {
            return;
        }

        // Accepted only from Loading or Playing. Otherwise a warning is logged, but the stop check
        // below still runs.
        HandleTrigger(Video360Trigger.VideoEnded, null, "video_ended");

        // With no config or LoopPlayback off, StopVideo360 is raised. With looping, the state
        // stays Ended, and OnVideo360Started ignores it because it acts only in Loading.
        if (currentVideoSO == null || !currentVideoSO.LoopPlayback)
        {
            // Non-loop playback has ended; auto-transition back to normal state.
            Debug.Log("[HisPlayer360VideoState] Video ended (non-loop). Auto-invoking StopVideo360 to restore normal state/layer.");
            GameEventManager.Invoke(GameEvent.StopVideo360, new GameEventData(videoUrl, currentVideoSO));
        }
    }

    private void OnVideo360Started(GameEventData _)
    {
        if (player == null || !player.isPlaying360Video)
        {
            return;
        }

        if (playbackState != Video360PlaybackState.Loading)
        {
            return;
        }

        // Example: loading began at 5.00. A start at 5.10 leaves 0.15 s to wait, while a start at
        // 5.30 gives -0.05 and switches at once. No recorded start counts as the full minimum.
        float loadingElapsed = loadingEnteredAtTime > 0f
            ? (Time.time - loadingEnteredAtTime)
            : MinLoadingSkyboxSeconds;
        float remainingDelay = MinLoadingSkyboxSeconds - loadingElapsed;
        if (remainingDelay <= 0f)
        {
            HandleTrigger(Video360Trigger.VideoStarted, null, "video_started");
            return;
        }

        // Only one delayed start is pending at a time. Further started events during the wait are
        // dropped.
        if (delayedVideoStartedRoutine == null)
        {
            delayedVideoStartedRoutine = StartCoroutine(HandleVideoStartedAfterDelay(remainingDelay));
        }
    }

    private void OnVideo360Failed(GameEventData data)
    {
        if (player == null || !player.isPlaying360Video)
        {
            return;
        }

        // The event data is passed on so OnStateTransition can log its error message.
        HandleTrigger(Video360Trigger.VideoFailed, data, "video_failed");
    }

    private void ResetLoadingState(bool sendEndEventIfNeeded)
    {
        CancelDelayedVideoStartedRoutine();
        // A loading-end event is raised only while the loading flag is set, so each end matches an
        // earlier start.
        if (sendEndEventIfNeeded && isLoadingVideo)
        {
            GameEventManager.Invoke(
                GameEvent.Video360LoadingEnd,
                new GameEventData(
                        videoUrl, currentVideoSO
                        ));
        }

        isLoadingVideo = false;
        loadingEnteredAtTime = -1f;
    }

    private System.Collections.IEnumerator PlayVideoRoutineWithEnterTransition(string url, bool replaySameUrl)
    {
        isEnterTransitionRunning = true;
        // Waits for the fade and teleport before playback is requested.
        yield return ExecuteEnterTransitionIfNeeded();
        isEnterTransitionRunning = false;

        // Replaying the same URL stops the active playback and waits one frame before playing
        // again.
        if (replaySameUrl && Singleton<HisPlayerCentralManager>.Instance != null)
        {
            Singleton<HisPlayerCentralManager>.Instance.StopActive();
            yield return null;
        }

        // Checked again because the player or manager may be gone after the yields above.
        if (player == null || Singleton<HisPlayerCentralManager>.Instance == null)
        {
            playVideoRoutine = null;
            yield break;
        }

        // Accepted from Idle, Ended, Failed or Stopped. From Loading or Playing it is logged as
        // unhandled, but PlayUrl below is still called.
        HandleTrigger(Video360Trigger.PlayRequested, null, "play_requested");

        // With no config, the video is treated as 360, skybox feedback is disabled and no loop
        // config is passed.
        bool is360Video = currentVideoSO == null || currentVideoSO.Is360Video;
        bool disableSkyboxFeedback = currentVideoSO == null || !currentVideoSO.ChangeSkyboxMaterialAfterPlay;
        if (currentVideoSO == null)
        {
            Debug.LogWarning("[HisPlayer360VideoState] Playing without YouTubeVideoSO. Loop config will be disabled for this playback.");
        }

        Singleton<HisPlayerCentralManager>.Instance.PlayUrl(url, is360Video, disableSkyboxFeedback, currentVideoSO?.LoopConfig);
        lastPlayedUrl = url;
        playVideoRoutine = null;
    }

    private System.Collections.IEnumerator ExecuteEnterTransitionIfNeeded()
    {
        if (player == null)
        {
            yield break;
        }

        // Fades run only when IsHis360FadeEnabled is set. With the defaults, the sequence is 0.25
        // + 0.10 + 0.25 = 0.60 s, or 0.10 s of hold alone without fades.
        bool useHis360Fade = FadeCanvasController.IsHis360FadeEnabled;
        float resolvedFadeIn = ResolveFadeInDuration(enterFadeInSeconds);
        float resolvedFadeOut = ResolveFadeOutDuration(enterFadeOutSeconds);

        if (useHis360Fade)
        {
            GameEventManager.Invoke(GameEvent.His360FadeInRequested, new GameEventData(resolvedFadeIn));
            yield return WaitForSecondsSafe(resolvedFadeIn);
        }

        // The teleport happens between fade-in and fade-out, while the screen is covered.
        if (videoTeleportTarget != null)
        {
            player.TeleportToPositionSystem(videoTeleportTarget, faceDirection: true);
        }
        if (enterHoldBlackSeconds > 0f)
        {
            yield return new WaitForSeconds(enterHoldBlackSeconds);
        }

        if (useHis360Fade)
        {
            GameEventManager.Invoke(GameEvent.His360FadeOutRequested, new GameEventData(resolvedFadeOut));
            yield return WaitForSecondsSafe(resolvedFadeOut);
        }
    }

    private System.Collections.IEnumerator StopAndReturnTransitionRoutine(System.Action onCompleted)
    {
        isStopTransitionRunning = true;

        // Cancels a play request still in flight so it cannot start a video during the stop. The
        // enter flag is cleared by hand because the coroutine that would clear it is gone.
        if (playVideoRoutine != null)
        {
            StopCoroutine(playVideoRoutine);
            playVideoRoutine = null;
            isEnterTransitionRunning = false;
        }

        bool useHis360Fade = FadeCanvasController.IsHis360FadeEnabled;
        float resolvedFadeIn = ResolveFadeInDuration(exitFadeInSeconds);
        float resolvedFadeOut = ResolveFadeOutDuration(exitFadeOutSeconds);

        if (useHis360Fade)
        {
            GameEventManager.Invoke(GameEvent.His360FadeInRequested, new GameEventData(resolvedFadeIn));
            yield return WaitForSecondsSafe(resolvedFadeIn);
        }

        // Stops playback once and records that, so Exit skips its own stop. playbackState itself
        // is not changed here.
        if (!playbackStoppedByTransition &&
            Singleton<HisPlayerCentralManager>.Instance != null)
        {
            Singleton<HisPlayerCentralManager>.Instance.StopActiveAndRestoreEnvironmentLoopIfNeeded();
            playbackStoppedByTransition = true;
        }

        if (player != null && hasEntryRootPose)
        {
            player.TeleportToPoseSystem(entryRootPosition, entryRootRotation, faceDirection: true);
        }

        if (exitHoldBlackSeconds > 0f)
        {
            yield return new WaitForSeconds(exitHoldBlackSeconds);
        }

        if (useHis360Fade)
        {
            GameEventManager.Invoke(GameEvent.His360FadeOutRequested, new GameEventData(resolvedFadeOut));
            yield return WaitForSecondsSafe(resolvedFadeOut);
        }

        // Flags are cleared before the callback, so the callback sees no stop transition running.
        isStopTransitionRunning = false;
        stopTransitionRoutine = null;
        onCompleted?.Invoke();
    }

    /// <summary>
    /// Clamps negative configured durations to zero. ResolveFadeOutDuration applies the same rule.
    /// </summary>
    private float ResolveFadeInDuration(float configured)
    {
        return Mathf.Max(0f, configured);
    }

    private float ResolveFadeOutDuration(float configured)
    {
        return Mathf.Max(0f, configured);
    }

    /// <summary>
    /// For zero or negative time it returns null, which in a coroutine waits a single frame instead
    /// of a timed wait.
    /// </summary>
    private YieldInstruction WaitForSecondsSafe(float seconds)
    {
        if (seconds <= 0f)
        {
            return null;
        }
        return new WaitForSeconds(seconds);
    }

    private void CaptureEntryRootPose()
    {
        var platform = Singleton<ELSALIA.Platform.PlatformManager>.Instance;
        // With no PlatformManager or rig, hasEntryRootPose is false and the stop transition skips
        // the return teleport.
        Transform rig = platform != null ? platform.GetCurrentRig() : null;
        if (rig == null)
        {
            hasEntryRootPose = false;
            return;
        }

        entryRootPosition = rig.position;
        entryRootRotation = rig.rotation;
        hasEntryRootPose = true;
    }

    /// <summary>
    /// Resolves the target state, commits it through TryTransition and only then runs
    /// OnStateTransition, which sees the new playbackState. Callers in this class ignore the
    /// result.
    /// </summary>
    private bool HandleTrigger(Video360Trigger trigger, GameEventData data, string reason)
    {
        if (!TryResolveNextState(playbackState, trigger, out Video360PlaybackState nextState))
        {
            Debug.LogWarning($"[HisPlayer360VideoState] Unhandled trigger: {trigger} at state {playbackState} (reason: {reason})");
            return false;
        }

        Video360PlaybackState previousState = playbackState;
        if (!TryTransition(nextState, $"{trigger}:{reason}"))
        {
            return false;
        }

        OnStateTransition(previousState, nextState, data);
        return true;
    }

    private bool TryResolveNextState(Video360PlaybackState current, Video360Trigger trigger, out Video360PlaybackState next)
    {
        // On rejection, next stays equal to current. Every target resolved below is also allowed
        // by IsTransitionAllowed and differs from current, so for triggers the table check never
        // rejects.
        next = current;

        switch (trigger)
        {
            // A play request while Loading or Playing is rejected.
            case Video360Trigger.PlayRequested:
                if (current == Video360PlaybackState.Idle ||
                    current == Video360PlaybackState.Ended ||
                    current == Video360PlaybackState.Failed ||
                    current == Video360PlaybackState.Stopped)
                {
                    next = Video360PlaybackState.Loading;
                    return true;
                }
                return false;

            case Video360Trigger.VideoStarted:
                if (current == Video360PlaybackState.Loading)
                {
                    next = Video360PlaybackState.Playing;
                    return true;
                }
                return false;

            case Video360Trigger.VideoEnded:
                if (current == Video360PlaybackState.Loading || current == Video360PlaybackState.Playing)
                {
                    next = Video360PlaybackState.Ended;
                    return true;
                }
                return false;

            case Video360Trigger.VideoFailed:
                if (current == Video360PlaybackState.Idle ||
                    current == Video360PlaybackState.Loading ||
                    current == Video360PlaybackState.Playing)
                {
                    next = Video360PlaybackState.Failed;
                    return true;
                }
                return false;

            case Video360Trigger.ConfirmStop:
            case Video360Trigger.ExitState:
                // Stopping is allowed from any state except Stopped itself.
                if (current == Video360PlaybackState.Idle ||
                    current == Video360PlaybackState.Loading ||
                    current == Video360PlaybackState.Playing ||
                    current == Video360PlaybackState.Ended ||
                    current == Video360PlaybackState.Failed)
                {
                    next = Video360PlaybackState.Stopped;
                    return true;
                }
                return false;

            case Video360Trigger.ExitCompleted:
                if (current == Video360PlaybackState.Stopped ||
                    current == Video360PlaybackState.Ended ||
                    current == Video360PlaybackState.Failed)
                {
                    next = Video360PlaybackState.Idle;
                    return true;
                }
                return false;
        }

        return false;
    }

    private void OnStateTransition(Video360PlaybackState previousState, Video360PlaybackState nextState, GameEventData data)
    {
        switch (nextState)
        {
            case Video360PlaybackState.Loading:
                // Records when loading began for OnVideo360Started's minimum-time check, and
                // raises LoadingStart with the URL and config.
                isLoadingVideo = true;
                loadingEnteredAtTime = Time.time;
                ApplyLoadingOrWatchSkybox();
                GameEventManager.Invoke(
                    GameEvent.Video360LoadingStart,
                    new GameEventData(
                            videoUrl,
                            currentVideoSO
                            ));
                break;

            case Video360PlaybackState.Playing:
                CancelDelayedVideoStartedRoutine();
                // A loading-end event is raised only if loading was flagged, keeping start and end
                // paired.
                bool endSent = isLoadingVideo;
                isLoadingVideo = false;
                loadingEnteredAtTime = -1f;
                if (player != null)
                {
                    player.ChangeSkyboxMaterial(player.watch360SkyboxMaterial);
                }
                if (endSent)
                {
                    GameEventManager.Invoke(
                        GameEvent.Video360LoadingEnd,
                        new GameEventData(
                            videoUrl,
                            currentVideoSO));
                }
                break;

            case Video360PlaybackState.Ended:
                // Ended, Failed and Stopped all close out loading and raise loading-end if it was
                // still active.
                ResetLoadingState(sendEndEventIfNeeded: true);
                break;

            case Video360PlaybackState.Failed:
                ResetLoadingState(sendEndEventIfNeeded: true);
                if (data != null && data.TryGet(2, out string errorMessage) && !string.IsNullOrWhiteSpace(errorMessage))
                {
                    Debug.LogError($"[HisPlayer360VideoState] Video playback failed: {errorMessage}");
                }
                break;

            case Video360PlaybackState.Stopped:
                ResetLoadingState(sendEndEventIfNeeded: true);
                break;

            case Video360PlaybackState.Idle:
                // Loading was already closed when the terminal state was entered, so no second end
                // event is raised here.
                if (previousState == Video360PlaybackState.Ended ||
                    previousState == Video360PlaybackState.Failed ||
                    previousState == Video360PlaybackState.Stopped)
                {
                    ResetLoadingState(sendEndEventIfNeeded: false);
                }
                break;
        }
    }

    private bool TryTransition(Video360PlaybackState nextState, string reason)
    {
        // A move to the current state is rejected without a warning or an event.
        if (playbackState == nextState)
        {
            return false;
        }

        if (!IsTransitionAllowed(playbackState, nextState))
        {
            Debug.LogWarning($"[HisPlayer360VideoState] Invalid state transition: {playbackState} -> {nextState} (reason: {reason})");
            return false;
        }

        // Video360StateChanged carries the new state, the URL and the config, in that order.
        playbackState = nextState;
        GameEventManager.Invoke(
            GameEvent.Video360StateChanged,
            new GameEventData(
                playbackState,
                    videoUrl,
                    currentVideoSO
                    ));
        return true;
    }

    /// <summary>
    /// The allowed transition table. Playing cannot go back to Loading directly, and Stopped can
    /// move only to Loading or Idle.
    /// </summary>
    private bool IsTransitionAllowed(Video360PlaybackState current, Video360PlaybackState next)
    {
        switch (current)
        {
            case Video360PlaybackState.Idle:
                return next == Video360PlaybackState.Loading ||
                       next == Video360PlaybackState.Failed ||
                       next == Video360PlaybackState.Stopped;
            case Video360PlaybackState.Loading:
                return next == Video360PlaybackState.Playing ||
                       next == Video360PlaybackState.Ended ||
                       next == Video360PlaybackState.Failed ||
                       next == Video360PlaybackState.Stopped;
            case Video360PlaybackState.Playing:
                return next == Video360PlaybackState.Ended ||
                       next == Video360PlaybackState.Failed ||
                       next == Video360PlaybackState.Stopped;
            case Video360PlaybackState.Ended:
                return next == Video360PlaybackState.Loading ||
                       next == Video360PlaybackState.Idle ||
                       next == Video360PlaybackState.Stopped;
            case Video360PlaybackState.Failed:
                return next == Video360PlaybackState.Loading ||
                       next == Video360PlaybackState.Idle ||
                       next == Video360PlaybackState.Stopped;
            case Video360PlaybackState.Stopped:
                return next == Video360PlaybackState.Loading ||
                       next == Video360PlaybackState.Idle;
        }

        return false;
    }

    private void ApplyLoadingOrWatchSkybox()
    {
        if (player == null)
        {
            return;
        }

        // The loading skybox is used only when it is enabled and assigned; otherwise the watch
        // skybox is shown.
        if (player.useVideoLoadingSkybox && player.videoLoadingSkyboxMaterial != null)
        {
            player.ChangeSkyboxMaterial(player.videoLoadingSkyboxMaterial);
            return;
        }

        player.ChangeSkyboxMaterial(player.watch360SkyboxMaterial);
    }

    private System.Collections.IEnumerator HandleVideoStartedAfterDelay(float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        // The handle is cleared before the checks so a later OnVideo360Started can schedule a new
        // delayed start.
        delayedVideoStartedRoutine = null;

        // Checked again because Exit, a stop or a failure may have changed the state during the
        // wait.
        if (player == null || !player.isPlaying360Video || playbackState != Video360PlaybackState.Loading)
        {
            yield break;
        }

        HandleTrigger(Video360Trigger.VideoStarted, null, "video_started_after_min_loading_time");
    }

    /// <summary>
    /// Called on Exit, on loading reset and on entering Playing, so a stale delayed start cannot
    /// fire later.
    /// </summary>
    private void CancelDelayedVideoStartedRoutine()
    {
        if (delayedVideoStartedRoutine == null)
        {
            return;
        }

        StopCoroutine(delayedVideoStartedRoutine);
        delayedVideoStartedRoutine = null;
    }
}
