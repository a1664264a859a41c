/*
 * Plays every video through one shared stream index of a HISPlayer multi-stream controller,
 * switching between user content (2D or 360 URLs from PlayUrl or the PlayVideo2D event) and an
 * optional 360 environment loop. Starting user content stops the loop and records whether the loop
 * is owed back; the type-specific restore methods use up those flags when the content is stopped,
 * ends or fails. Two coroutine watchdogs poll stream state and position, one for the environment
 * loop and one for user content whose loop config is enabled. They ask for recovery by seeking to
 * the start or by restarting the URL, guarded by cooldowns and single-routine handles. Before any
 * play the stream material is switched to the content type's material. After an actual switch,
 * playing can be put off by a frame or a set number of milliseconds, through one cancellable token
 * source.
 */
using UnityEngine;

using System.Collections;
using System.Threading;
using Cysharp.Threading.Tasks;
using ELSALIA.GallerySystem;
/// <summary>
/// Event-driven owner of the shared stream. Awake caches references and the master volume, OnEnable
/// and OnDisable register and unregister game event handlers, and Start may schedule the
/// environment loop.
/// </summary>
public class HisPlayerCentralManager : Singleton<HisPlayerCentralManager>
{
    /// <summary>
    /// Stream calls use PLAYER_INDEX_SHARED or activePlayerIndex, which PlayUrl sets to that same
    /// index, so 360 content, 2D content and the environment loop replace one another on one
    /// stream.
    /// </summary>
    [Tooltip("HISPlayerMultiStreamController using shared stream index 0 for both 360 and 2D")]
    [SerializeField] private HISPlayerMultiStreamController player;

    [Tooltip("PlayerController reference for environment audio control (optional, auto-finds if not set)")]
    [SerializeField] private PlayerController playerController;

    /// <summary>
    /// Start schedules the loop only when this is true and environmentLoopUrl is non-blank. The
    /// restore paths check only the URL, because their flags can only be set once the loop has run
    /// or been scheduled.
    /// </summary>
    [Tooltip("是否在 Start 時自動播放環境 Loop 360 影片")]
    [SerializeField] private bool enableEnvironmentLoop = false;

    [Tooltip("環境 Loop 360 影片的 URL")]
    [SerializeField] private string environmentLoopUrl = "";
    [Tooltip("環境影片通常靜音，只看畫面")]
    [SerializeField] private bool muteEnvironmentLoop = true;

    /// <summary>
    /// Also used as the wait before recovering looped user content in RestartActiveLoopDelayed, not
    /// only for the environment loop.
    /// </summary>
    [Tooltip("環境 Loop 重啟延遲秒數")]
    [SerializeField] private float environmentLoopRestartDelay = 0.5f;
    [Min(0f)]
    [Tooltip("環境 Loop 真正開始播放後，延遲切換 Skybox 秒數")]
    [SerializeField] private float environmentLoopSkyboxSwitchDelay = 0f;

    /// <summary>
    /// Shared by both watchdogs and clamped to at least 0.1 seconds when a watchdog starts, so
    /// later inspector changes do not affect a running watchdog.
    /// </summary>
    [Tooltip("環境 Loop 健康檢查間隔秒數")]
    [SerializeField] private float environmentLoopWatchdogInterval = 1.5f;
    [Tooltip("環境 Loop 回復策略")]
    [SerializeField] private EnvironmentLoopRecoveryMode environmentLoopRecoveryMode = EnvironmentLoopRecoveryMode.SeekThenRestartFallback;
    [Min(50)]
    [Tooltip("判定接近尾端的閾值（毫秒）")]
    [SerializeField] private int environmentLoopSeekThresholdMilliseconds = 600;
    [Min(0)]
    [Tooltip("Seek 後健康確認等待時間（毫秒）")]
    [SerializeField] private int environmentLoopSeekFallbackDelayMilliseconds = 1200;
    [Min(0)]
    [Tooltip("環境 Loop 回復請求冷卻（毫秒）")]
    [SerializeField] private int environmentLoopRecoveryCooldownMilliseconds = 1000;
    [Tooltip("360 影片使用的 stream material")]
    [SerializeField] private Material streamMaterial360;
    [Tooltip("2D 影片使用的 stream material")]
    [SerializeField] private Material streamMaterial2D;
    [Tooltip("切換 stream material 後是否重建 HISPlayer")]
    [SerializeField] private bool rebuildPlayerAfterMaterialSwitch = true;
    [Tooltip("切換 stream material 後是否延遲播放")]
    [SerializeField] private bool deferPlayOneFrameAfterMaterialSwitch = true;
    [Tooltip("切換 stream material 後延遲毫秒（0 代表延遲到下一幀）")]
    [SerializeField][Min(0)] private int deferPlayAfterMaterialSwitchMilliseconds = 0;

    [SerializeField] private bool debugMode = false;

    /// <summary>
    /// The single index passed to the controller for stream-based playback.
    /// </summary>
    public const int PLAYER_INDEX_SHARED = 0;    // Shared by all stream-based playback

    /// <summary>
    /// Tracks user content only; the environment loop leaves this at None and activePlayerIndex at
    /// -1.
    /// </summary>
    private ActiveVideoPlayer activeType = ActiveVideoPlayer.None;
    private int activePlayerIndex = -1;
    private float cachedMasterVolume = 1.0f;
    private bool isEnvironmentLoopActive = false;
    /// <summary>
    /// Reset on loop start and on a seek restart. The environment watchdog gives the loop five
    /// seconds from this time before judging it.
    /// </summary>
    private float environmentLoopStartedAt = -999f;
    /// <summary>
    /// The -999 start value keeps the first recovery from being blocked by the cooldown.
    /// </summary>
    private float lastEnvironmentLoopRecoveryAt = -999f;
    /// <summary>
    /// Set from wasEnvironmentLoopActiveBefore2D and the caller's restore flag;
    /// RestoreEnvironmentLoopIfNeededAfter2D needs both flags true.
    /// </summary>
    private bool shouldRestoreEnvironmentLoopAfter2D = false;
    private bool wasEnvironmentLoopActiveBefore2D = false;
    private bool shouldRestoreEnvironmentLoopAfter360 = false;
    /// <summary>
    /// Set when the loop starts and cleared by the first Video360Started, so the skybox changes
    /// only once real 360 frames exist.
    /// </summary>
    private bool pendingEnvironmentLoopSkyboxSwitch = false;
    private Coroutine environmentLoopSkyboxSwitchRoutine = null;
    private Coroutine environmentLoopRestartRoutine = null;
    private Coroutine environmentLoopWatchdogRoutine = null;
    /// <summary>
    /// Starts as None so the first EnsurePlaybackMaterialForType call always switches the material;
    /// after that, a switch happens only when the content type changes.
    /// </summary>
    private ActiveVideoPlayer lastConfiguredMaterialType = ActiveVideoPlayer.None;
    /// <summary>
    /// Holds at most one pending deferred play. Each new play request, stop or disable cancels it,
    /// so an old URL cannot start after a newer request.
    /// </summary>
    private CancellationTokenSource deferredPlayCts;
    private bool activeContentIs360 = true;
    private string activeContentUrl;
    /// <summary>
    /// Copied per PlayUrl call; the default value has enabled false, so content started without a
    /// config is never looped.
    /// </summary>
    private PlaybackLoopConfig activeLoopConfig;
    private float lastActiveLoopRecoveryAt = -999f;
    private Coroutine activeLoopRecoveryRoutine;
    private Coroutine activeLoopWatchdogRoutine;
    private float activeContentStartedAt = -999f;
    /// <summary>
    /// These report false or Idle while only the environment loop plays, because that playback
    /// never sets activePlayerIndex.
    /// </summary>
    public bool IsReady => player != null && activePlayerIndex >= 0 && player.IsStreamReady(activePlayerIndex);
    public bool IsPlaying => player != null && activePlayerIndex >= 0 && player.IsStreamPlaying(activePlayerIndex);
    public bool IsLoading => player != null && activePlayerIndex >= 0 && player.IsStreamLoading(activePlayerIndex);
    public StreamPlaybackState ActiveStreamState => player != null && activePlayerIndex >= 0
        ? player.GetStreamState(activePlayerIndex)
        : StreamPlaybackState.Idle;

    public ActiveVideoPlayer ActiveType => activeType;
    public bool Is360Active => activeType == ActiveVideoPlayer.VR360;
    public bool IsEnvironmentLoopActive => isEnvironmentLoopActive;
    /// <summary>
    /// The master volume is clamped to 0..1 and cached, so user content gets the right level even
    /// before any MasterVolumeChanged event arrives.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (playerController == null)
        {
            // Only runs when the inspector field is empty; if no PlayerController exists, the
            // skybox and environment audio calls become no-ops.
            playerController = FindObjectOfType<PlayerController>();
        }

        if (GameManager.Instance != null)
        {
            cachedMasterVolume = Mathf.Clamp01(GameManager.Instance.MasterVolume);
        }
    }

    void Start()
    {
        if (player == null)
        {
            // Only logs; Start still schedules the loop, and the later methods return early on a
            // null player.
            Debug.LogError("[HisPlayerCentralManager] player (HISPlayerMultiStreamController) is NULL! Did you replace HISPlayerVRController with HISPlayerMultiStreamController on the prefab and re-assign the player reference?");
        }
        
        if (enableEnvironmentLoop && !string.IsNullOrWhiteSpace(environmentLoopUrl))
        {
            // Goes through a one-second delayed coroutine rather than starting the loop at once,
            // and that coroutine yields to any user content started during the wait.
            StartCoroutine(StartEnvironmentLoopDelayed());
        }
    }

    private void OnEnable()
    {
        GameEventManager.AddListener(GameEvent.PlayVideo2D, OnPlayVideo2D);
        GameEventManager.AddListener(GameEvent.StopVideo2D, OnStopVideo2D);
        GameEventManager.AddListener(GameEvent.Video360Ended, OnVideo360Ended);
        GameEventManager.AddListener(GameEvent.Video360Failed, OnVideo360Failed);
        GameEventManager.AddListener(GameEvent.Video360Started, OnVideo360Started);
        GameEventManager.AddListener(GameEvent.Video2DEnded, OnVideo2DEnded);
        GameEventManager.AddListener(GameEvent.MasterVolumeChanged, OnMasterVolumeChanged);
        GameEventManager.AddListener(GameEvent.StartDivinationSystem, OnForceStop);
        // The handlers are registered before this request, so a MasterVolumeChanged raised in
        // response can update cachedMasterVolume.
        GameEventManager.Invoke(GameEvent.MasterVolumeSyncRequested);
    }

    /// <summary>
    /// Unregisters every handler and cancels all coroutines and any deferred play, but does not
    /// stop the stream or reset the playback state fields.
    /// </summary>
    private void OnDisable()
    {
        GameEventManager.RemoveListener(GameEvent.PlayVideo2D, OnPlayVideo2D);
        GameEventManager.RemoveListener(GameEvent.StopVideo2D, OnStopVideo2D);
        GameEventManager.RemoveListener(GameEvent.Video360Ended, OnVideo360Ended);
        GameEventManager.RemoveListener(GameEvent.Video360Failed, OnVideo360Failed);
        GameEventManager.RemoveListener(GameEvent.Video360Started, OnVideo360Started);
        GameEventManager.RemoveListener(GameEvent.Video2DEnded, OnVideo2DEnded);
        GameEventManager.RemoveListener(GameEvent.MasterVolumeChanged, OnMasterVolumeChanged);
        GameEventManager.RemoveListener(GameEvent.StartDivinationSystem, OnForceStop);
        StopEnvironmentLoopCoroutines();
        CancelEnvironmentLoopSkyboxSwitchRoutine();
        StopActiveLoopWatchdog();
        CancelActiveLoopRecovery();
        CancelDeferredPlay();
    }

    /// <summary>
    /// Exposes the controller's setup step; StartEnvironmentLoop calls EnsureSetup itself before
    /// playing.
    /// </summary>
    public void Initialize()
    {
        if (player != null)
        {
            player.EnsureSetup();
        }
    }

    public void PlayUrl(string url, bool is360)
    {
        // Defaults to restoring the environment loop afterwards, with no loop config, so the
        // content is not looped.
        PlayUrl(url, is360, true);
    }

    public void PlayUrl(string url, bool is360, bool restoreEnvironmentLoopIfWasActive)
    {
        PlayUrl(url, is360, restoreEnvironmentLoopIfWasActive, null);
    }

    /// <summary>
    /// Main entry for user content. It stops whatever is on the shared stream, prepares the
    /// material, records the active content and restore decisions, plays, and then starts the
    /// content watchdog when its loop config allows.
    /// </summary>
    public void PlayUrl(
        string url,
        bool is360,
        bool restoreEnvironmentLoopIfWasActive,
        PlaybackLoopConfig? loopConfig)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            Debug.LogWarning("[HisPlayerCentralManager] PlayUrl: url is empty.");
            return;
        }

        if (player == null)
        {
            Debug.LogError("[HisPlayerCentralManager] player is not assigned.");
            return;
        }

        // Captured before StopEnvironmentLoop clears the flag, because the restore-after decision
        // below depends on the state from before this call. A restore still owed to the content
        // being replaced counts as a running loop, so a second video keeps it.
        bool wasEnvironmentLoopActive = isEnvironmentLoopActive
            || shouldRestoreEnvironmentLoopAfter2D || shouldRestoreEnvironmentLoopAfter360;

        // StopActive runs first, so a replaced 2D video resumes environment audio, which the 2D
        // branch below may stop again. StopEnvironmentLoop then halts the loop and its coroutines
        // so they cannot restart over the new content.
        StopActive();
        StopEnvironmentLoop();

        int playerIndex = PLAYER_INDEX_SHARED;
        // The content type is set before the material check so the controller and the material
        // agree on 360 or 2D.
        player.SetPlaybackContentType(is360);
        bool materialSwitched;

        // On failure nothing plays: the previous content and the loop are already stopped, and
        // activeType stays None.
        if (!EnsurePlaybackMaterialForType(is360, out materialSwitched))
        {
            return;
        }

        activeType = is360 ? ActiveVideoPlayer.VR360 : ActiveVideoPlayer.Flat2D;
        activePlayerIndex = playerIndex;
        activeContentUrl = url;
        activeContentIs360 = is360;
        activeLoopConfig = loopConfig ?? default(PlaybackLoopConfig);
        // Starts the active watchdog's two-second grace period.
        activeContentStartedAt = Time.time;
        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Active loop config: enabled={activeLoopConfig.enabled}, mode={activeLoopConfig.mode}, fallbackDelayMs={activeLoopConfig.seekFallbackDelayMilliseconds}, thresholdMs={activeLoopConfig.seekThresholdMilliseconds}, cooldownMs={activeLoopConfig.recoveryCooldownMilliseconds}");
        }

        // Example: the loop is running and restore is true, so both 2D flags become true and the
        // loop returns after the video. With restore false, only wasEnvironmentLoopActiveBefore2D
        // is true and the restore is skipped.
        if (!is360)
        {
            wasEnvironmentLoopActiveBefore2D = wasEnvironmentLoopActive;
            shouldRestoreEnvironmentLoopAfter2D =
                wasEnvironmentLoopActive && restoreEnvironmentLoopIfWasActive;
            shouldRestoreEnvironmentLoopAfter360 = false;
            if (wasEnvironmentLoopActiveBefore2D)
            {
                // The 360 loop skybox would otherwise stay on screen behind the flat video, so it
                // is swapped for the normal skybox only when the loop had been running.
                ApplyNormalSkyboxFor2DPlayback();
            }

            // Environment audio is silenced for 2D only; StopActive plays it again when 2D content
            // stops.
            StopEnvironmentAudio();
        }
        else
        {
            // A 360 video replaces the loop in the sky, so only the 360 restore flag is kept and
            // the 2D flags are cleared.
            wasEnvironmentLoopActiveBefore2D = false;
            shouldRestoreEnvironmentLoopAfter2D = false;
            shouldRestoreEnvironmentLoopAfter360 =
                wasEnvironmentLoopActive && restoreEnvironmentLoopIfWasActive;
        }

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] PlayUrl: {url}, is360: {is360}, playerIndex: {playerIndex}");
        }

        PlayUrlWithOptionalDeferral(url, playerIndex, materialSwitched, isEnvironmentLoopPlayback: false);
        // Starts after the play call, because the watchdog's loop condition needs activeType to be
        // set already.
        StartActiveLoopWatchdogIfNeeded();
    }

    /// <summary>
    /// A no-op when no user content is active. The restore flags are left alone; the caller decides
    /// whether the loop comes back.
    /// </summary>
    public void StopActive()
    {
        if (activePlayerIndex < 0 || player == null)
        {
            return;
        }

        bool was2DActive = activeType == ActiveVideoPlayer.Flat2D;

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] StopActive: {activeType}, playerIndex: {activePlayerIndex}");
        }

        // Pending deferred play and content recovery are cancelled before stopping, so neither can
        // restart the stream after this call.
        CancelDeferredPlay();
        CancelActiveLoopRecovery();
        StopActiveLoopWatchdog();
        player.StopPlayback(activePlayerIndex);
        activeType = ActiveVideoPlayer.None;
        activePlayerIndex = -1;
        activeContentUrl = null;
        activeContentIs360 = true;
        activeLoopConfig = default(PlaybackLoopConfig);
        activeContentStartedAt = -999f;

        // Pairs with StopEnvironmentAudio in PlayUrl's 2D branch.
        if (was2DActive)
        {
            PlayEnvironmentAudio();
        }
    }

    public void StopActiveAndRestoreEnvironmentLoopIfNeeded()
    {
        // Captured first, because StopActive resets activeType to None.
        ActiveVideoPlayer stoppedType = activeType;

        StopActive();

        if (stoppedType == ActiveVideoPlayer.Flat2D)
        {
            RestoreEnvironmentLoopIfNeededAfter2D();
            return;
        }

        if (stoppedType == ActiveVideoPlayer.VR360)
        {
            RestoreEnvironmentLoopIfNeededAfter360();
        }
    }

    /// <summary>
    /// Pauses user content only; the environment loop cannot be paused through this.
    /// </summary>
    public void PauseActive()
    {
        if (activePlayerIndex >= 0 && player != null)
        {
            player.PausePlayback(activePlayerIndex);
        }
    }

    /// <summary>
    /// Has no effect while only the environment loop plays, because activePlayerIndex is then -1.
    /// </summary>
    public void SetVolume(float volume)
    {
        if (activePlayerIndex >= 0 && player != null)
        {
            player.SetPlaybackVolume(volume, activePlayerIndex);
        }
    }

    /// <summary>
    /// Reads the URL from slot 0 and an optional YouTubeVideoSO from slot 1 for its loop config. A
    /// null URL reaches PlayUrl, which logs a warning and returns.
    /// </summary>
    private void OnPlayVideo2D(GameEventData data)
    {
        if (data == null) return;

        string url = data.Get<string>(0);
        PlaybackLoopConfig? loopConfig = null;
        if (data.TryGet<YouTubeVideoSO>(1, out YouTubeVideoSO so) && so != null)
        {
            loopConfig = so.LoopConfig;
        }
        else if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] OnPlayVideo2D: no YouTubeVideoSO provided, loop config defaults to disabled.");
        }
        if (debugMode) Debug.Log($"[HisPlayerCentralManager] OnPlayVideo2D: {url}");
        PlayUrl(url, false, true, loopConfig);
    }

    /// <summary>
    /// Ignored unless 2D content is active, so a stop request cannot end 360 content or the loop.
    /// </summary>
    private void OnStopVideo2D(GameEventData _)
    {
        if (activeType != ActiveVideoPlayer.Flat2D) return;
        if (debugMode) Debug.Log("[HisPlayerCentralManager] OnStopVideo2D");
        StopActiveAndRestoreEnvironmentLoopIfNeeded();
    }

    /// <summary>
    /// Acts only while the environment loop is active; for user 360 content this handler does
    /// nothing.
    /// </summary>
    private void OnVideo360Started(GameEventData data)
    {
        if (!isEnvironmentLoopActive) return;

        if (pendingEnvironmentLoopSkyboxSwitch)
        {
            pendingEnvironmentLoopSkyboxSwitch = false;
            if (environmentLoopSkyboxSwitchDelay <= 0f)
            {
                ApplyEnvironmentLoopSkyboxIfNeeded();
            }
            else
            {
                CancelEnvironmentLoopSkyboxSwitchRoutine();
                environmentLoopSkyboxSwitchRoutine = StartCoroutine(
                    ApplyEnvironmentLoopSkyboxAfterDelay(environmentLoopSkyboxSwitchDelay));
            }
        }

        // Mute is applied again here because the start event can arrive after the volume set at
        // play time.
        if (!muteEnvironmentLoop) return;
        if (player == null) return;
        player.SetPlaybackVolume(0f, PLAYER_INDEX_SHARED);
        if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] Environment loop playback started, re-applied mute");
        }
    }

    /// <summary>
    /// Order of checks: loop the user content if its config allows; otherwise bring back an owed
    /// environment loop after user 360; otherwise restart the environment loop itself by seek.
    /// </summary>
    private void OnVideo360Ended(GameEventData _)
    {
        if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] 360 video ended");
        }

        if (TryRequestActiveLoopRecovery("video_ended", preferSeek: true))
        {
            return;
        }

        // If user 360 playback did not loop successfully, recover to environment loop.
        if (!isEnvironmentLoopActive && activeType == ActiveVideoPlayer.VR360 && shouldRestoreEnvironmentLoopAfter360)
        {
            if (debugMode)
            {
                Debug.Log("[HisPlayerCentralManager] Restoring environment loop after user 360 ended.");
            }

            StopActive();
            RestoreEnvironmentLoopIfNeededAfter360();
            return;
        }

        // Without an active loop there is nothing left to recover here.
        if (!isEnvironmentLoopActive || player == null || string.IsNullOrWhiteSpace(environmentLoopUrl))
        {
            return;
        }

        RequestEnvironmentLoopRecovery("video_ended", preferSeek: true);
    }

    /// <summary>
    /// Same order as the ended handler, but preferSeek is false, so both recovery kinds restart by
    /// URL instead of seeking a failed stream.
    /// </summary>
    private void OnVideo360Failed(GameEventData _)
    {
        if (TryRequestActiveLoopRecovery("video_failed", preferSeek: false))
        {
            return;
        }

        // If user 360 playback failed, recover to environment loop immediately.
        if (!isEnvironmentLoopActive && activeType == ActiveVideoPlayer.VR360 && shouldRestoreEnvironmentLoopAfter360)
        {
            if (debugMode)
            {
                Debug.Log("[HisPlayerCentralManager] Restoring environment loop after user 360 failed.");
            }

            StopActive();
            RestoreEnvironmentLoopIfNeededAfter360();
            return;
        }

        // A 360 failure event while 2D content owns the stream does not restart the environment
        // loop.
        if (activeType == ActiveVideoPlayer.Flat2D)
        {
            return;
        }

        if (!isEnvironmentLoopActive || player == null || string.IsNullOrWhiteSpace(environmentLoopUrl))
        {
            return;
        }

        RequestEnvironmentLoopRecovery("video_failed", preferSeek: false);
    }


    /// <summary>
    /// Without looping, a finished 2D video stops and hands back to the loop only if it had been
    /// running and restoring was allowed.
    /// </summary>
    private void OnVideo2DEnded(GameEventData _)
    {
        if (activeType == ActiveVideoPlayer.Flat2D)
        {
            if (TryRequestActiveLoopRecovery("video_ended", preferSeek: true))
            {
                return;
            }

            if (debugMode) Debug.Log("[HisPlayerCentralManager] 2D video ended, resuming environment audio");
            StopActive();
            RestoreEnvironmentLoopIfNeededAfter2D();
        }
    }

    /// <summary>
    /// Only a float in slot 0 is used; it is clamped to 0..1, cached for later plays, and applied
    /// now to active user content.
    /// </summary>
    private void OnMasterVolumeChanged(GameEventData data)
    {
        if (data != null && data.TryGet(0, out float value))
        {
            cachedMasterVolume = Mathf.Clamp01(value);
            SetVolume(cachedMasterVolume);
        }
    }

    /// <summary>
    /// Cancels the skybox switch even with no user content, but then leaves a running environment
    /// loop alone. After stopping user content it clears every restore flag so the loop is not
    /// brought back.
    /// </summary>
    private void OnForceStop(GameEventData _)
    {
        CancelEnvironmentLoopSkyboxSwitchRoutine();
        pendingEnvironmentLoopSkyboxSwitch = false;

        if (activeType == ActiveVideoPlayer.None) return;
        if (debugMode) Debug.Log($"[HisPlayerCentralManager] ForceStop triggered, stopping {activeType}");
        StopActive();
        shouldRestoreEnvironmentLoopAfter2D = false;
        wasEnvironmentLoopActiveBefore2D = false;
        shouldRestoreEnvironmentLoopAfter360 = false;
    }

    /// <summary>
    /// The one-second wait gives other components time to start before the loop claims the stream.
    /// </summary>
    private IEnumerator StartEnvironmentLoopDelayed()
    {
        yield return new WaitForSeconds(1f);
        // User content started during the wait keeps the stream; the loop follows when it stops,
        // through the one restore path of that content's type.
        if (activeType != ActiveVideoPlayer.None)
        {
            // Example: 2D content started during the wait sets both 2D flags and leaves the 360
            // flag false, so that content's own restore path later starts the loop.
            wasEnvironmentLoopActiveBefore2D = !activeContentIs360;
            shouldRestoreEnvironmentLoopAfter2D = !activeContentIs360;
            shouldRestoreEnvironmentLoopAfter360 = activeContentIs360;
            yield break;
        }

        StartEnvironmentLoop();
    }

    /// <summary>
    /// Runs one environment recovery after the restart delay and clears its handle on each exit, so
    /// RequestEnvironmentLoopRecovery can accept the next request.
    /// </summary>
    private IEnumerator RestartEnvironmentLoopDelayed(string reason, bool preferSeek)
    {
        yield return new WaitForSeconds(Mathf.Max(0f, environmentLoopRestartDelay));

        if (!isEnvironmentLoopActive || player == null)
        {
            environmentLoopRestartRoutine = null;
            yield break;
        }

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Executing environment loop recovery: reason={reason}, mode={environmentLoopRecoveryMode}, preferSeek={preferSeek}");
        }

        bool recovered = false;
        switch (environmentLoopRecoveryMode)
        {
            case EnvironmentLoopRecoveryMode.RestartUrl:
                StartEnvironmentLoop();
                recovered = true;
                break;

            // Seeks only when the trigger prefers it and the seek succeeds; otherwise it restarts
            // the URL. The seek result is not checked afterwards.
            case EnvironmentLoopRecoveryMode.SeekToZero:
                recovered = preferSeek && TrySeekEnvironmentLoopToStart();
                if (!recovered)
                {
                    StartEnvironmentLoop();
                    recovered = true;
                }
                break;

            // After a successful seek it waits the fallback delay, then restarts by URL if the
            // stream is not playing or is still near the end.
            case EnvironmentLoopRecoveryMode.SeekThenRestartFallback:
                recovered = preferSeek && TrySeekEnvironmentLoopToStart();
                if (recovered)
                {
                    float fallbackDelaySeconds = Mathf.Max(0f, environmentLoopSeekFallbackDelayMilliseconds / 1000f);
                    if (fallbackDelaySeconds > 0f)
                    {
                        yield return new WaitForSeconds(fallbackDelaySeconds);
                    }

                    // The loop state and player are checked again after the wait, before any
                    // restart.
                    if (isEnvironmentLoopActive && player != null && !IsEnvironmentLoopHealthyAfterSeek())
                    {
                        if (debugMode)
                        {
                            Debug.Log("[HisPlayerCentralManager] Environment loop seek health check failed, fallback to URL restart.");
                        }

                        StartEnvironmentLoop();
                    }
                }
                else
                {
                    StartEnvironmentLoop();
                    recovered = true;
                }
                break;

            default:
                StartEnvironmentLoop();
                recovered = true;
                break;
        }

        if (recovered)
        {
            // Starts the cooldown that RequestEnvironmentLoopRecovery checks.
            lastEnvironmentLoopRecoveryAt = Time.time;
        }
        environmentLoopRestartRoutine = null;
    }

    /// <summary>
    /// Claims the shared stream for the loop. It stops whatever is playing there, forces 360 type
    /// and material, marks the loop active, and starts the watchdog if one is not already running.
    /// </summary>
    private void StartEnvironmentLoop()
    {
        if (player == null)
        {
            return;
        }

        player.EnsureSetup();
        StopActiveLoopWatchdog();
        player.StopPlayback(PLAYER_INDEX_SHARED);

        player.SetPlaybackContentType(true);
        bool materialSwitched;

        // If the material cannot be set, the loop is not started and any pending skybox change is
        // dropped; isEnvironmentLoopActive is not touched.
        if (!EnsurePlaybackMaterialForType(is360: true, out materialSwitched))
        {
            CancelEnvironmentLoopSkyboxSwitchRoutine();
            pendingEnvironmentLoopSkyboxSwitch = false;
            return;
        }

        isEnvironmentLoopActive = true;
        CancelEnvironmentLoopSkyboxSwitchRoutine();
        pendingEnvironmentLoopSkyboxSwitch = true;
        environmentLoopStartedAt = Time.time;
        // A running loop owes no restore, so stale flags from earlier content are cleared.
        wasEnvironmentLoopActiveBefore2D = false;
        shouldRestoreEnvironmentLoopAfter2D = false;
        shouldRestoreEnvironmentLoopAfter360 = false;

        PlayUrlWithOptionalDeferral(environmentLoopUrl, PLAYER_INDEX_SHARED, materialSwitched, isEnvironmentLoopPlayback: true);
        // A no-op when the watchdog is already running, for example when recovery calls this
        // method.
        StartEnvironmentLoopWatchdog();

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Environment loop started: {environmentLoopUrl}");
        }
    }

    /// <summary>
    /// A no-op when the loop is not active. The deferred play cancelled here may be the loop's own
    /// pending start.
    /// </summary>
    private void StopEnvironmentLoop()
    {
        if (!isEnvironmentLoopActive || player == null)
        {
            return;
        }

        CancelDeferredPlay();
        CancelEnvironmentLoopSkyboxSwitchRoutine();
        player.StopPlayback(PLAYER_INDEX_SHARED);
        isEnvironmentLoopActive = false;
        pendingEnvironmentLoopSkyboxSwitch = false;
        StopEnvironmentLoopCoroutines();

        if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] Environment loop stopped permanently");
        }
    }

    /// <summary>
    /// Drops the request when the loop is inactive, a recovery is already pending, or the cooldown
    /// has not passed, so watchdog ticks and stream events cannot queue several restarts.
    /// </summary>
    private void RequestEnvironmentLoopRecovery(string reason, bool preferSeek)
    {
        if (!isEnvironmentLoopActive || player == null || string.IsNullOrWhiteSpace(environmentLoopUrl))
        {
            return;
        }

        if (environmentLoopRestartRoutine != null)
        {
            return;
        }

        float cooldownSeconds = Mathf.Max(0f, environmentLoopRecoveryCooldownMilliseconds / 1000f);
        if (Time.time - lastEnvironmentLoopRecoveryAt < cooldownSeconds)
        {
            return;
        }

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Environment loop recovery requested: {reason}, mode={environmentLoopRecoveryMode}, preferSeek={preferSeek}");
        }

        environmentLoopRestartRoutine = StartCoroutine(RestartEnvironmentLoopDelayed(reason, preferSeek));
    }

    private void StartEnvironmentLoopWatchdog()
    {
        if (environmentLoopWatchdogRoutine != null)
        {
            return;
        }

        environmentLoopWatchdogRoutine = StartCoroutine(EnvironmentLoopWatchdog());
    }

    /// <summary>
    /// Runs while the loop is active. Each tick skips during a pending recovery or the first five
    /// seconds after a start, then requests a seek near the end or a URL restart when the state is
    /// unhealthy.
    /// </summary>
    private IEnumerator EnvironmentLoopWatchdog()
    {
        float pollInterval = Mathf.Max(0.1f, environmentLoopWatchdogInterval);
        // Read once per watchdog run, so later inspector changes need a new watchdog.
        int endThresholdMs = Mathf.Max(50, environmentLoopSeekThresholdMilliseconds);
        while (isEnvironmentLoopActive)
        {
            yield return new WaitForSeconds(pollInterval);

            if (!isEnvironmentLoopActive || player == null)
            {
                continue;
            }

            if (environmentLoopRestartRoutine != null)
            {
                continue;
            }

            float elapsedSinceStart = Time.time - environmentLoopStartedAt;
            if (elapsedSinceStart < 5f)
            {
                continue;
            }

            StreamPlaybackState state = player.GetStreamState(PLAYER_INDEX_SHARED);
            if (state == StreamPlaybackState.Playing || state == StreamPlaybackState.Buffering)
            {
                long positionMs = player.GetStreamPosition(PLAYER_INDEX_SHARED);
                long durationMs = player.GetStreamDuration(PLAYER_INDEX_SHARED);
                // positionMs > 0 keeps an unreported position from counting as near the end.
                // Example: duration 60000 ms and threshold 600 ms give a seek once the position
                // reaches 59400 ms.
                if (durationMs > 0 && positionMs > 0 && positionMs >= durationMs - endThresholdMs)
                {
                    if (debugMode)
                    {
                        Debug.Log($"[HisPlayerCentralManager] Environment loop position-based restart: pos={positionMs}ms, dur={durationMs}ms");
                    }
                    RequestEnvironmentLoopRecovery("position_end", preferSeek: true);
                    continue;
                }
            }

            // Loading counts as unhealthy only after 20 seconds from the last start or seek;
            // Buffering and Playing always count as healthy.
            bool unhealthy =
                state == StreamPlaybackState.Idle ||
                state == StreamPlaybackState.Stopped ||
                state == StreamPlaybackState.Error ||
                (state == StreamPlaybackState.Loading && elapsedSinceStart > 20f);

            if (!unhealthy)
            {
                continue;
            }

            RequestEnvironmentLoopRecovery($"watchdog_{state}", preferSeek: false);
        }

        // Cleared on natural exit so StartEnvironmentLoopWatchdog can start a new watchdog later.
        environmentLoopWatchdogRoutine = null;
    }

    private void StopEnvironmentLoopCoroutines()
    {
        if (environmentLoopRestartRoutine != null)
        {
            StopCoroutine(environmentLoopRestartRoutine);
            environmentLoopRestartRoutine = null;
        }

        if (environmentLoopWatchdogRoutine != null)
        {
            StopCoroutine(environmentLoopWatchdogRoutine);
            environmentLoopWatchdogRoutine = null;
        }
    }

    /// <summary>
    /// Cancelling makes the pending PlayUrlDeferredAsync throw or return before it plays; clearing
    /// the field lets that task's finally block see that the source is no longer current.
    /// </summary>
    private void CancelDeferredPlay()
    {
        if (deferredPlayCts == null)
        {
            return;
        }

        deferredPlayCts.Cancel();
        deferredPlayCts.Dispose();
        deferredPlayCts = null;
    }

    private void PlayUrlWithOptionalDeferral(
        string url,
        int playerIndex,
        bool materialSwitched,
        bool isEnvironmentLoopPlayback)
    {
        CancelDeferredPlay();

        if (!deferPlayOneFrameAfterMaterialSwitch || !materialSwitched)
        {
            ExecutePlayUrlNow(url, playerIndex, isEnvironmentLoopPlayback);
            return;
        }

        // Linked to the component's destroy token, so destroying the object also cancels the
        // pending play.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
        deferredPlayCts = cts;
        PlayUrlDeferredAsync(url, playerIndex, isEnvironmentLoopPlayback, cts).Forget();
    }

    /// <summary>
    /// Waits the set milliseconds, or one frame when that is 0, then plays unless the wait was
    /// cancelled, the player is gone, or a loop play is no longer wanted.
    /// </summary>
    private async UniTaskVoid PlayUrlDeferredAsync(
        string url,
        int playerIndex,
        bool isEnvironmentLoopPlayback,
        CancellationTokenSource cts)
    {
        CancellationToken token = cts.Token;
        try
        {
            if (deferPlayAfterMaterialSwitchMilliseconds > 0)
            {
                await UniTask.Delay(deferPlayAfterMaterialSwitchMilliseconds, cancellationToken: token);
            }
            else
            {
                await UniTask.Yield(token);
            }

            if (token.IsCancellationRequested || player == null)
            {
                return;
            }

            if (isEnvironmentLoopPlayback && !isEnvironmentLoopActive)
            {
                return;
            }

            ExecutePlayUrlNow(url, playerIndex, isEnvironmentLoopPlayback);
        }
        catch (System.OperationCanceledException)
        {
            // Expected when switching target before deferred playback executes.
        }
        finally
        {
            // Clears the shared field only if it still holds this task's source; a newer source
            // stored by a later request is left in place.
            if (deferredPlayCts == cts)
            {
                deferredPlayCts.Dispose();
                deferredPlayCts = null;
            }
            else
            {
                cts.Dispose();
            }
        }
    }

    /// <summary>
    /// Loop plays are muted only when configured; user content gets the cached master volume
    /// through SetVolume, which needs activePlayerIndex to be set already.
    /// </summary>
    private void ExecutePlayUrlNow(string url, int playerIndex, bool isEnvironmentLoopPlayback)
    {
        player.PlayUrl(url, playerIndex);

        if (isEnvironmentLoopPlayback)
        {
            if (muteEnvironmentLoop)
            {
                player.SetPlaybackVolume(0f, playerIndex);
            }
        }
        else
        {
            SetVolume(cachedMasterVolume);
        }
    }

    /// <summary>
    /// Restarts the loop in place instead of reloading the URL. Type and material are set again in
    /// case they changed. A thrown exception returns false, and the recovery coroutine then
    /// restarts by URL.
    /// </summary>
    private bool TrySeekEnvironmentLoopToStart()
    {
        if (!isEnvironmentLoopActive || player == null)
        {
            return false;
        }

        player.SetPlaybackContentType(true);
        bool materialSwitched;
        if (!EnsurePlaybackMaterialForType(is360: true, out materialSwitched))
        {
            return false;
        }

        try
        {
            player.RestartFromBeginning(PLAYER_INDEX_SHARED);
            // Resets the watchdog's five-second grace so the restarted loop is not judged at once.
            environmentLoopStartedAt = Time.time;
            if (muteEnvironmentLoop)
            {
                player.SetPlaybackVolume(0f, PLAYER_INDEX_SHARED);
            }

            if (debugMode)
            {
                Debug.Log("[HisPlayerCentralManager] Environment loop recovered via Seek(0)+Play.");
            }

            return true;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[HisPlayerCentralManager] Seek(0) recovery failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Example: duration 30000 ms and threshold 600 ms count as healthy when Playing or Buffering
    /// below 29400 ms. A duration of 0 or less counts as not near the end.
    /// </summary>
    private bool IsEnvironmentLoopHealthyAfterSeek()
    {
        if (player == null)
        {
            return false;
        }

        StreamPlaybackState state = player.GetStreamState(PLAYER_INDEX_SHARED);
        long positionMs = player.GetStreamPosition(PLAYER_INDEX_SHARED);
        long durationMs = player.GetStreamDuration(PLAYER_INDEX_SHARED);
        int thresholdMs = Mathf.Max(50, environmentLoopSeekThresholdMilliseconds);

        bool inPlaybackState = state == StreamPlaybackState.Playing || state == StreamPlaybackState.Buffering;
        bool notNearEnd = durationMs <= 0 || positionMs < durationMs - thresholdMs;
        return inPlaybackState && notNearEnd;
    }

    /// <summary>
    /// True means the event is handled by content looping and the caller does nothing else. That
    /// includes a recovery already pending or one suppressed by the cooldown. False lets the caller
    /// go on to environment-loop handling.
    /// </summary>
    private bool TryRequestActiveLoopRecovery(string reason, bool preferSeek)
    {
        if (isEnvironmentLoopActive)
        {
            if (debugMode)
            {
                Debug.Log($"[HisPlayerCentralManager] Skip active loop recovery ({reason}): environment loop is active.");
            }
            return false;
        }

        if (activeType == ActiveVideoPlayer.None || player == null || activePlayerIndex < 0)
        {
            if (debugMode)
            {
                Debug.Log($"[HisPlayerCentralManager] Skip active loop recovery ({reason}): no active playback.");
            }
            return false;
        }

        if (!activeLoopConfig.enabled || string.IsNullOrWhiteSpace(activeContentUrl))
        {
            if (debugMode)
            {
                Debug.Log($"[HisPlayerCentralManager] Skip active loop recovery ({reason}): loop disabled or url missing. enabled={activeLoopConfig.enabled}, url={activeContentUrl}");
            }
            return false;
        }

        if (activeLoopRecoveryRoutine != null)
        {
            if (debugMode)
            {
                Debug.Log($"[HisPlayerCentralManager] Active loop recovery already running ({reason}).");
            }
            return true;
        }

        float cooldownSeconds = Mathf.Max(0f, activeLoopConfig.recoveryCooldownMilliseconds / 1000f);
        // Inside the cooldown, a request is swallowed only when the stream is already Loading,
        // Playing or Buffering. Example: with 1000 ms and a recovery at t=20, a Stopped state at
        // t=20.3 still starts a new recovery.
        if (Time.time - lastActiveLoopRecoveryAt < cooldownSeconds)
        {
            // Suppress transient stop events caused by seek/start transitions.
            StreamPlaybackState state = player.GetStreamState(activePlayerIndex);
            if (state == StreamPlaybackState.Loading ||
                state == StreamPlaybackState.Playing ||
                state == StreamPlaybackState.Buffering)
            {
                if (debugMode)
                {
                    Debug.Log($"[HisPlayerCentralManager] Skip recovery due to cooldown ({reason}): stream already active ({state}).");
                }
                return true;
            }
        }

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Active loop recovery requested: {reason}, mode={activeLoopConfig.mode}, preferSeek={preferSeek}");
        }

        activeLoopRecoveryRoutine = StartCoroutine(RestartActiveLoopDelayed(preferSeek));
        return true;
    }

    /// <summary>
    /// Uses environmentLoopRestartDelay as its wait, then applies the content's own loop mode,
    /// thresholds and fallback delay.
    /// </summary>
    private IEnumerator RestartActiveLoopDelayed(bool preferSeek)
    {
        yield return new WaitForSeconds(Mathf.Max(0f, environmentLoopRestartDelay));

        if (player == null || activeType == ActiveVideoPlayer.None || activePlayerIndex < 0 || string.IsNullOrWhiteSpace(activeContentUrl))
        {
            activeLoopRecoveryRoutine = null;
            yield break;
        }

        bool recovered = false;
        switch (activeLoopConfig.mode)
        {
            // After a successful seek it waits a fixed 0.15 s, checks health, and falls back to a
            // URL restart if the check fails or the seek was skipped.
            case PlaybackLoopRecoveryMode.SeekToZero:
                recovered = preferSeek && TrySeekActivePlaybackToStart();
                if (recovered)
                {
                    // Give player a few packet-processing frames before evaluating heartbeat.
                    yield return new WaitForSeconds(0.15f);
                    if (!IsActivePlaybackHealthy(activeLoopConfig.seekThresholdMilliseconds))
                    {
                        if (debugMode)
                        {
                            Debug.Log("[HisPlayerCentralManager] Active loop seek health check failed (SeekToZero), fallback to URL restart.");
                        }
                        recovered = RestartActivePlaybackByUrl();
                    }
                }
                if (!recovered)
                {
                    recovered = RestartActivePlaybackByUrl();
                }
                break;

            // Same as above, but the wait before the health check is the config's
            // seekFallbackDelayMilliseconds, and 0 checks immediately.
            case PlaybackLoopRecoveryMode.SeekThenRestartFallback:
                recovered = preferSeek && TrySeekActivePlaybackToStart();
                if (recovered)
                {
                    float fallbackDelaySeconds = Mathf.Max(0f, activeLoopConfig.seekFallbackDelayMilliseconds / 1000f);
                    if (fallbackDelaySeconds > 0f)
                    {
                        yield return new WaitForSeconds(fallbackDelaySeconds);
                    }

                    if (!IsActivePlaybackHealthy(activeLoopConfig.seekThresholdMilliseconds))
                    {
                        if (debugMode)
                        {
                            Debug.Log("[HisPlayerCentralManager] Active loop seek health check failed, fallback to URL restart.");
                        }
                        recovered = RestartActivePlaybackByUrl();
                    }
                }
                else
                {
                    recovered = RestartActivePlaybackByUrl();
                }
                break;

            // Any other mode restarts by URL without trying a seek.
            default:
                recovered = RestartActivePlaybackByUrl();
                break;
        }

        if (recovered)
        {
            // Starts the content cooldown and the watchdog grace only when some restart went
            // through.
            lastActiveLoopRecoveryAt = Time.time;
            activeContentStartedAt = Time.time;
        }
        else if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] Active loop recovery failed.");
        }

        activeLoopRecoveryRoutine = null;
    }

    /// <summary>
    /// Restarts the content in place with its own type and material, then applies the cached master
    /// volume again. A thrown exception returns false.
    /// </summary>
    private bool TrySeekActivePlaybackToStart()
    {
        if (player == null || activeType == ActiveVideoPlayer.None || activePlayerIndex < 0)
        {
            return false;
        }

        player.SetPlaybackContentType(activeContentIs360);
        bool materialSwitched;
        if (!EnsurePlaybackMaterialForType(activeContentIs360, out materialSwitched))
        {
            return false;
        }

        try
        {
            player.RestartFromBeginning(activePlayerIndex);
            SetVolume(cachedMasterVolume);
            activeContentStartedAt = Time.time;

            if (debugMode)
            {
                Debug.Log($"[HisPlayerCentralManager] Active loop recovered via Seek(0)+Play. index={activePlayerIndex}");
            }
            return true;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[HisPlayerCentralManager] Active loop seek recovery failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Replays the stored URL without going through PlayUrl, so activeType, restore flags, loop
    /// config and the content watchdog stay as they are. Play may still be deferred after a
    /// material switch.
    /// </summary>
    private bool RestartActivePlaybackByUrl()
    {
        if (player == null || activeType == ActiveVideoPlayer.None || activePlayerIndex < 0 || string.IsNullOrWhiteSpace(activeContentUrl))
        {
            return false;
        }

        player.SetPlaybackContentType(activeContentIs360);
        bool materialSwitched;
        if (!EnsurePlaybackMaterialForType(activeContentIs360, out materialSwitched))
        {
            return false;
        }

        PlayUrlWithOptionalDeferral(activeContentUrl, activePlayerIndex, materialSwitched, isEnvironmentLoopPlayback: false);
        activeContentStartedAt = Time.time;

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Active loop recovered via URL restart. url={activeContentUrl}");
        }
        return true;
    }

    /// <summary>
    /// Same rule as the loop health check, using the active index and the config threshold raised
    /// to at least 50 ms.
    /// </summary>
    private bool IsActivePlaybackHealthy(int thresholdMs)
    {
        if (player == null || activeType == ActiveVideoPlayer.None || activePlayerIndex < 0)
        {
            return false;
        }

        StreamPlaybackState state = player.GetStreamState(activePlayerIndex);
        long positionMs = player.GetStreamPosition(activePlayerIndex);
        long durationMs = player.GetStreamDuration(activePlayerIndex);
        int threshold = Mathf.Max(50, thresholdMs);
        bool inPlaybackState = state == StreamPlaybackState.Playing || state == StreamPlaybackState.Buffering;
        bool notNearEnd = durationMs <= 0 || positionMs < durationMs - threshold;
        bool healthy = inPlaybackState && notNearEnd;

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Active loop health: state={state}, pos={positionMs}, dur={durationMs}, threshold={threshold}, healthy={healthy}");
        }

        return healthy;
    }

    private void CancelActiveLoopRecovery()
    {
        if (activeLoopRecoveryRoutine == null)
        {
            return;
        }

        StopCoroutine(activeLoopRecoveryRoutine);
        activeLoopRecoveryRoutine = null;
    }

    /// <summary>
    /// Runs the content watchdog only for looped user content while the environment loop is off; in
    /// every other case it stops any running watchdog.
    /// </summary>
    private void StartActiveLoopWatchdogIfNeeded()
    {
        if (!activeLoopConfig.enabled || isEnvironmentLoopActive || activeType == ActiveVideoPlayer.None)
        {
            StopActiveLoopWatchdog();
            return;
        }

        if (activeLoopWatchdogRoutine != null)
        {
            return;
        }

        activeLoopWatchdogRoutine = StartCoroutine(ActiveLoopWatchdog());
        if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] Active loop watchdog started.");
        }
    }

    private void StopActiveLoopWatchdog()
    {
        if (activeLoopWatchdogRoutine == null)
        {
            return;
        }

        StopCoroutine(activeLoopWatchdogRoutine);
        activeLoopWatchdogRoutine = null;

        if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] Active loop watchdog stopped.");
        }
    }

    /// <summary>
    /// Like the environment watchdog, but with a two-second grace from activeContentStartedAt. It
    /// exits once content stops, the loop takes over, or looping is disabled.
    /// </summary>
    private IEnumerator ActiveLoopWatchdog()
    {
        float pollInterval = Mathf.Max(0.1f, environmentLoopWatchdogInterval);

        while (activeType != ActiveVideoPlayer.None && !isEnvironmentLoopActive && activeLoopConfig.enabled)
        {
            yield return new WaitForSeconds(pollInterval);

            if (player == null || activePlayerIndex < 0)
            {
                continue;
            }

            if (activeLoopRecoveryRoutine != null)
            {
                continue;
            }

            float elapsed = Time.time - activeContentStartedAt;
            if (elapsed < 2f)
            {
                continue;
            }

            StreamPlaybackState state = player.GetStreamState(activePlayerIndex);
            long positionMs = player.GetStreamPosition(activePlayerIndex);
            long durationMs = player.GetStreamDuration(activePlayerIndex);
            int threshold = Mathf.Max(50, activeLoopConfig.seekThresholdMilliseconds);
            // Example: duration 45000 ms and threshold 600 ms request a seek restart from 44400
            // ms; a position of 0 is never treated as near the end.
            bool nearEnd = durationMs > 0 && positionMs > 0 && positionMs >= durationMs - threshold;
            if (nearEnd)
            {
                if (debugMode)
                {
                    Debug.Log($"[HisPlayerCentralManager] Active loop watchdog near-end recovery: pos={positionMs}ms, dur={durationMs}ms");
                }
                // The cooldown and pending-routine checks inside the call keep repeated near-end
                // ticks from stacking restarts.
                TryRequestActiveLoopRecovery("watchdog_position_end", preferSeek: true);
                continue;
            }

            bool unhealthy =
                state == StreamPlaybackState.Idle ||
                state == StreamPlaybackState.Stopped ||
                state == StreamPlaybackState.Error ||
                (state == StreamPlaybackState.Loading && elapsed > 20f);

            if (!unhealthy)
            {
                continue;
            }

            if (debugMode)
            {
                Debug.Log($"[HisPlayerCentralManager] Active loop watchdog unhealthy recovery: state={state}");
            }
            TryRequestActiveLoopRecovery($"watchdog_{state}", preferSeek: false);
        }

        // Cleared on natural exit so StartActiveLoopWatchdogIfNeeded can start it again.
        activeLoopWatchdogRoutine = null;
    }

    /// <summary>
    /// Returns true without switching when the player is null or this type was the last one
    /// configured. Returns false when the type's material is unassigned or the switch fails.
    /// materialSwitched reports only what the controller says it switched now.
    /// </summary>
    private bool EnsurePlaybackMaterialForType(bool is360, out bool materialSwitched)
    {
        materialSwitched = false;

        ActiveVideoPlayer targetType = is360 ? ActiveVideoPlayer.VR360 : ActiveVideoPlayer.Flat2D;
        if (player == null)
        {
            return true;
        }

        if (targetType == lastConfiguredMaterialType)
        {
            return true;
        }

        Material targetMaterial = is360 ? streamMaterial360 : streamMaterial2D;
        if (targetMaterial == null)
        {
            Debug.LogWarning($"[HisPlayerCentralManager] Target stream material is null for type={targetType}.");
            return false;
        }

        if (!player.SwitchStreamMaterial(PLAYER_INDEX_SHARED, targetMaterial, out bool switchedNow, rebuildPlayerAfterMaterialSwitch))
        {
            Debug.LogWarning($"[HisPlayerCentralManager] Failed to switch stream material for type={targetType}.");
            return false;
        }

        materialSwitched = switchedNow;
        // Recorded only after a successful switch, so a failed attempt is retried on the next
        // call.
        lastConfiguredMaterialType = targetType;

        if (debugMode)
        {
            Debug.Log($"[HisPlayerCentralManager] Switched stream material: type={targetType}, material={targetMaterial.name}");
        }

        return true;
    }

    /// <summary>
    /// Needs both the PlayerController and its normal skybox material; a missing one leaves the
    /// skybox unchanged and warns only in debug mode.
    /// </summary>
    private void ApplyNormalSkyboxFor2DPlayback()
    {
        if (playerController == null)
        {
            if (debugMode)
            {
                Debug.LogWarning("[HisPlayerCentralManager] PlayerController is null. Cannot switch skybox to normal for 2D playback.");
            }
            return;
        }

        if (playerController.normalSkyboxMaterial == null)
        {
            if (debugMode)
            {
                Debug.LogWarning("[HisPlayerCentralManager] normalSkyboxMaterial is null. Cannot switch skybox to normal for 2D playback.");
            }
            return;
        }

        playerController.ChangeSkyboxMaterial(playerController.normalSkyboxMaterial);
        if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] 2D playback started while environment loop was active. Skybox switched to normal.");
        }
    }

    /// <summary>
    /// Called once the loop's stream has actually started, directly or after the configured delay.
    /// </summary>
    private void ApplyEnvironmentLoopSkyboxIfNeeded()
    {
        if (playerController == null)
        {
            if (debugMode)
            {
                Debug.LogWarning("[HisPlayerCentralManager] playerController is null. Cannot switch skybox for environment loop.");
            }
            return;
        }

        if (playerController.watch360SkyboxMaterial == null)
        {
            if (debugMode)
            {
                Debug.LogWarning("[HisPlayerCentralManager] playerController.watch360SkyboxMaterial is null. Skybox not changed for environment loop.");
            }
            return;
        }

        playerController.ChangeSkyboxMaterial(playerController.watch360SkyboxMaterial);
        if (debugMode)
        {
            Debug.Log("[HisPlayerCentralManager] Environment loop playback started. Skybox switched to watch360.");
        }
    }

    /// <summary>
    /// The handle is cleared before the checks, so a later cancel does not try to stop a finished
    /// routine; a loop stopped during the wait leaves the skybox alone.
    /// </summary>
    private IEnumerator ApplyEnvironmentLoopSkyboxAfterDelay(float delaySeconds)
    {
        yield return new WaitForSeconds(Mathf.Max(0f, delaySeconds));
        environmentLoopSkyboxSwitchRoutine = null;

        if (!isEnvironmentLoopActive)
        {
            yield break;
        }

        ApplyEnvironmentLoopSkyboxIfNeeded();
    }

    private void CancelEnvironmentLoopSkyboxSwitchRoutine()
    {
        if (environmentLoopSkyboxSwitchRoutine == null)
        {
            return;
        }

        StopCoroutine(environmentLoopSkyboxSwitchRoutine);
        environmentLoopSkyboxSwitchRoutine = null;
    }

    /// <summary>
    /// One-shot: both 2D flags are cleared before any check, so a second stop or end event cannot
    /// restore the loop again.
    /// </summary>
    private void RestoreEnvironmentLoopIfNeededAfter2D()
    {
        bool shouldRestore = shouldRestoreEnvironmentLoopAfter2D && wasEnvironmentLoopActiveBefore2D;

        shouldRestoreEnvironmentLoopAfter2D = false;
        wasEnvironmentLoopActiveBefore2D = false;

        if (!shouldRestore)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(environmentLoopUrl))
        {
            return;
        }

        StartEnvironmentLoop();
    }

    /// <summary>
    /// The flag is cleared on both exits. StartEnvironmentLoop also clears it when the loop starts,
    /// and the line after that call covers a failed material switch.
    /// </summary>
    private void RestoreEnvironmentLoopIfNeededAfter360()
    {
        if (!shouldRestoreEnvironmentLoopAfter360)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(environmentLoopUrl))
        {
            shouldRestoreEnvironmentLoopAfter360 = false;
            return;
        }

        StartEnvironmentLoop();
        shouldRestoreEnvironmentLoopAfter360 = false;
    }

    /// <summary>
    /// Wrapper that does nothing when no PlayerController was assigned or found;
    /// PlayEnvironmentAudio below follows the same rule.
    /// </summary>
    private void StopEnvironmentAudio()
    {
        if (playerController == null)
        {
            return;
        }

        playerController.StopEnvironmentAudio();
    }

    private void PlayEnvironmentAudio()
    {
        if (playerController == null)
        {
            return;
        }

        playerController.PlayEnvironmentAudio();
    }

}
