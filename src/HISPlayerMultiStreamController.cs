using HISPlayerAPI;
using UnityEngine;

/// <summary>
/// Multi-stream HISPlayer wrapper that tracks a per-stream lifecycle state machine.
/// 
/// Why this exists:
/// - Standard HISPlayerManager/HISPlayer doesn't expose per-stream state, making it
///   hard for external systems to know if a stream is Idle, Loading, Playing, Buffering,
///   Paused, Stopped, or in Error.
/// - This class sits on top of the native multi-stream API (PLAYER_INDEX_SHARED = 0) and
///   maps HISPlayerManager callback events into an explicit state enum per stream.
/// - It also provides a polling fallback so the state machine still progresses when
///   callbacks are delayed or lost (e.g., long network startup).
///
/// Flow: SetPlaybackContentType -> PlayUrl -> HISPlayerManager API
///       \-> SDK callbacks + polling -> state transitions -> external dispatchers react
/// </summary>
public class HISPlayerMultiStreamController : HISPlayerManager
{
    /// <summary>
    /// Shared/camera stream index in the native multi-stream pipeline.
    /// 0 = shared/camera stream; other values are render/UI streams.
    /// </summary>
    public const int PLAYER_INDEX_SHARED = 0;
    
    [SerializeField]
    private bool debugMode;

    /// <summary>
    /// Per-stream state array. Index maps directly to native stream index.
    /// All entries start as Idle. UpdateStreamState keeps this in sync.
    /// </summary>
    private StreamPlaybackState[] streamStates;

    /// <summary>
    /// Guards SetUpPlayer so it runs once. Awake sets it, and EnsureSetup checks it before calling
    /// into the player.
    /// </summary>
    private bool isSetupDone;

    /// <summary>
    /// The content type for the next PlayUrl or RestartFromBeginning. It is copied into the
    /// per-stream slot when playback starts, so changing it later leaves streams that are already
    /// running as they are.
    /// </summary>
    private bool pendingPlaybackIs360 = true;
    /// <summary>
    /// Holds the 360 flag per stream, captured when playback starts. Event dispatch reads this
    /// array, not the pending value.
    /// </summary>
    private bool[] streamContentIs360;

    protected override void Awake()
    {
        // SetUpPlayer runs right after the base Awake so that isSetupDone is true before any
        // PlayUrl call, and EnsureSetup then never sets up a second time.
        base.Awake();
        base.SetUpPlayer();
        isSetupDone = true;

        // If multiStreamProperties is null, one slot is created for the shared stream. Every
        // stream starts as Idle and flagged 360.
        int count = multiStreamProperties != null ? multiStreamProperties.Count : 1;
        streamStates = new StreamPlaybackState[count];
        streamContentIs360 = new bool[count];
        for (int i = 0; i < count; i++)
        {
            streamStates[i] = StreamPlaybackState.Idle;
            streamContentIs360[i] = true;
        }
    }

    /// <summary>
    /// Runs every frame. Only streams in Loading or Buffering are probed, so streams in any other
    /// state cost no native calls.
    /// </summary>
    private void Update()
    {
        // Poll native playback state to catch transitions that callbacks may miss.
        // This ensures Loading -> Playing promotion even when the native SDK's
        // callback-based state machine is lost or delayed.
        PollNativePlaybackState();
    }

    private void OnApplicationQuit()
    {
        // Releases the native player on quit.
        base.Release();
    }

    // --- State Query API ---

    public StreamPlaybackState GetStreamState(int playerIndex)
    {
        // An out-of-range index reads as Idle rather than throwing. Callers can't tell an unknown
        // stream from an idle one.
        if (!IsValidIndex(playerIndex)) return StreamPlaybackState.Idle;
        return streamStates[playerIndex];
    }

    public bool IsStreamReady(int playerIndex)
    {
        StreamPlaybackState s = GetStreamState(playerIndex);
        // Buffering and Paused count as ready because the stream has content loaded, even though
        // frames may not be advancing.
        return s == StreamPlaybackState.Playing || s == StreamPlaybackState.Buffering || s == StreamPlaybackState.Paused;
    }

    public bool IsStreamPlaying(int playerIndex)
    {
        return GetStreamState(playerIndex) == StreamPlaybackState.Playing;
    }

    public bool IsStreamLoading(int playerIndex)
    {
        return GetStreamState(playerIndex) == StreamPlaybackState.Loading;
    }

    public long GetStreamPosition(int playerIndex)
    {
        // Any native exception is turned into 0, so 0 means both "at the start" and "unavailable".
        try { return GetVideoPosition(playerIndex); }
        catch { return 0; }
    }

    public long GetStreamDuration(int playerIndex)
    {
        try { return GetVideoDuration(playerIndex); }
        catch { return 0; }
    }

    /// <summary>
    /// Safe to call from any public entry point. It only sets up the player if Awake has not
    /// already done so.
    /// </summary>
    public void EnsureSetup()
    {
        if (isSetupDone)
        {
            return;
        }

        base.SetUpPlayer();
        isSetupDone = true;
    }

    public void SetPlaybackContentType(bool is360)
    {
        pendingPlaybackIs360 = is360;
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] SetPlaybackContentType: is360={is360}");
        }
    }

    /// <summary>
    /// Plays the stream at the given playerIndex.
    /// Resets state to Loading, then awaits callbacks for Ready/Started transitions.
    /// </summary>
    public void PlayUrl(string url, int playerIndex = PLAYER_INDEX_SHARED)
    {
        // Null, empty or whitespace-only URLs are rejected here, before any state changes or
        // setup.
        if (string.IsNullOrWhiteSpace(url))
        {
            Debug.LogWarning("[HISPlayerMultiStream] PlayUrl: url is empty.");
            return;
        }

        EnsureSetup();
        Debug.Log($"[HISPlayerMultiStream] PlayUrl: [{playerIndex}] {url}");
        // The content type and the Loading state are recorded before ChangeVideoContent and Play.
        // A callback or a poll triggered by those calls therefore sees the right flag and a state
        // it can promote from.
        SetStreamContentType(playerIndex, pendingPlaybackIs360);
        SetStreamState(playerIndex, StreamPlaybackState.Loading);

        ChangeVideoContent(playerIndex, url);
        Play(playerIndex);
    }

    public void StopPlayback(int playerIndex = PLAYER_INDEX_SHARED)
    {
        // The state is set locally right after the native call. A later EventPlaybackStop callback
        // repeats the same state, and SetStreamState ignores the duplicate.
        Stop(playerIndex);
        SetStreamState(playerIndex, StreamPlaybackState.Stopped);
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] StopPlayback: [{playerIndex}]");
        }
    }

    public void PausePlayback(int playerIndex = PLAYER_INDEX_SHARED)
    {
        Pause(playerIndex);
        SetStreamState(playerIndex, StreamPlaybackState.Paused);
    }

    public void ResumePlayback(int playerIndex = PLAYER_INDEX_SHARED)
    {
        // This marks the stream Playing at once, without waiting for EventPlaybackPlay. Polling
        // skips Playing streams, so only callbacks can change it afterwards.
        Play(playerIndex);
        SetStreamState(playerIndex, StreamPlaybackState.Playing);
    }

    public void RestartFromBeginning(int playerIndex = PLAYER_INDEX_SHARED)
    {
        EnsureSetup();
        SetStreamContentType(playerIndex, pendingPlaybackIs360);
        // The stream goes back to Loading so that the poll or callbacks fire Ready and Started
        // again after the seek to 0.
        SetStreamState(playerIndex, StreamPlaybackState.Loading);
        Seek(playerIndex, 0);
        Play(playerIndex);
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] RestartFromBeginning: [{playerIndex}]");
        }
    }

    public void SetPlaybackVolume(float volume, int playerIndex = PLAYER_INDEX_SHARED)
    {
        EnsureSetup();
        // The volume is clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
        SetVolume(playerIndex, Mathf.Clamp01(volume));
    }

    /// <summary>
    /// Live-updates the HISPlayerManager multi-stream render material slot.
    /// Re-assigns the material on the StreamProperties and optionally resets all streams.
    /// </summary>
    public bool SwitchStreamMaterial(int playerIndex, Material targetMaterial, out bool didSwitch, bool rebuildPlayer = true)
    {
        didSwitch = false;

        if (!IsValidIndex(playerIndex))
        {
            Debug.LogWarning($"[HISPlayerMultiStream] SwitchStreamMaterial: invalid playerIndex={playerIndex}");
            return false;
        }
        if (targetMaterial == null)
        {
            Debug.LogWarning($"[HISPlayerMultiStream] SwitchStreamMaterial: target material is null for playerIndex={playerIndex}");
            return false;
        }
        // This repeats the range check against multiStreamProperties itself, because that list can
        // be shorter than streamStates when the list is null or changes after Awake.
        if (multiStreamProperties == null || playerIndex < 0 || playerIndex >= multiStreamProperties.Count)
        {
            Debug.LogWarning($"[HISPlayerMultiStream] SwitchStreamMaterial: multiStreamProperties missing index {playerIndex}");
            return false;
        }

        StreamProperties prop = multiStreamProperties[playerIndex];
        // Returns true with didSwitch false, so callers can tell "already set" apart from a real
        // change.
        if (prop.material == targetMaterial)
        {
            // Already using the target material
            return true;
        }

        prop.material = targetMaterial;
        // Writing the element back keeps the change even when StreamProperties is a struct,
        // because indexing a list returns a copy of a struct.
        multiStreamProperties[playerIndex] = prop;
        didSwitch = true;

        if (rebuildPlayer)
        {
            // A rebuild stops every stream and resets them all to Idle, not just playerIndex. Pass
            // false to swap several materials first, then rebuild once.
            RebuildPlayerAfterStreamConfigChange();
        }
        
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] SwitchStreamMaterial: [{playerIndex}] -> {targetMaterial.name}, rebuild={rebuildPlayer}");
        }
        return true;
    }

    /// <summary>
    /// Key SDK callback: Called when the stream is ready for playback.
    /// </summary>
    protected override void EventPlaybackReady(HISPlayerEventInfo eventInfo)
    {
        base.EventPlaybackReady(eventInfo);
        int idx = eventInfo.playerIndex;
        Debug.Log($"[HISPlayerMultiStream] EventPlaybackReady: [{idx}] (SDK callback fired)");
        
        // Track as "Buffering" after ready so we know data flow hasn't started.
        SetStreamState(idx, StreamPlaybackState.Buffering);
        // Ready moves the stream to Buffering rather than Playing. The poll then promotes it once
        // the position moves or the SDK reports that it is playing.
        if (ShouldDispatchAs360(idx))
        {
            GameEventManager.Invoke(GameEvent.Video360Ready, new GameEventData(idx));
        }
        else
        {
            GameEventManager.Invoke(GameEvent.Video2DReady, new GameEventData(idx));
        }
    }

    /// <summary>
    /// Key SDK callback: Called when native playback actually starts sending frames.
    /// This is the most reliable indicator that data flow has begun.
    /// </summary>
    protected override void EventPlaybackPlay(HISPlayerEventInfo eventInfo)
    {
        base.EventPlaybackPlay(eventInfo);
        int idx = eventInfo.playerIndex;
        Debug.Log($"[HISPlayerMultiStream] EventPlaybackPlay: [{idx}] (SDK callback fired)");
        SetStreamState(idx, StreamPlaybackState.Playing);
        if (ShouldDispatchAs360(idx))
        {
            GameEventManager.Invoke(GameEvent.Video360Started, new GameEventData(idx));
        }
        else
        {
            GameEventManager.Invoke(GameEvent.Video2DStarted, new GameEventData(idx));
        }
    }

    /// <summary>
    /// Key SDK callback: Called when playback is paused by native player (e.g. buffering, or external).
    /// </summary>
    protected override void EventPlaybackPause(HISPlayerEventInfo eventInfo)
    {
        base.EventPlaybackPause(eventInfo);
        SetStreamState(eventInfo.playerIndex, StreamPlaybackState.Paused);
    }

    /// <summary>
    /// Key SDK callback: Called when playback is stopped (either by user or network failure).
    /// </summary>
    protected override void EventPlaybackStop(HISPlayerEventInfo eventInfo)
    {
        base.EventPlaybackStop(eventInfo);
        SetStreamState(eventInfo.playerIndex, StreamPlaybackState.Stopped);
    }

    /// <summary>
    /// Key SDK callback: Called during buffering (UI shows loading indicators).
    /// </summary>
    protected override void EventPlaybackBuffering(HISPlayerEventInfo eventInfo)
    {
        base.EventPlaybackBuffering(eventInfo);
        int idx = eventInfo.playerIndex;
        SetStreamState(idx, StreamPlaybackState.Buffering);
        if (ShouldDispatchAs360(idx))
        {
            GameEventManager.Invoke(GameEvent.Video360Buffering, new GameEventData(idx));
        }
        else
        {
            GameEventManager.Invoke(GameEvent.Video2DBuffering, new GameEventData(idx));
        }
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] Buffering: [{idx}]");
        }
    }

    /// <summary>
    /// Key SDK callback: Called when the entire playlist finishes playing.
    /// Resets the stream to Idle and dispatches the ended event.
    /// </summary>
    protected override void EventEndOfPlaylist(HISPlayerEventInfo eventInfo)
    {
        base.EventEndOfPlaylist(eventInfo);
        int idx = eventInfo.playerIndex;
        SetStreamState(idx, StreamPlaybackState.Idle);
        if (ShouldDispatchAs360(idx))
        {
            GameEventManager.Invoke(GameEvent.Video360Ended, new GameEventData(idx));
        }
        else
        {
            GameEventManager.Invoke(GameEvent.Video2DEnded, new GameEventData(idx));
        }
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] EndOfPlaylist: [{idx}]");
        }
    }

    /// <summary>
    /// Key SDK callback: Called when a single video content ends.
    /// </summary>
    protected override void EventEndOfContent(HISPlayerEventInfo eventInfo)
    {
        base.EventEndOfContent(eventInfo);
        int idx = eventInfo.playerIndex;
        SetStreamState(idx, StreamPlaybackState.Idle);
        if (ShouldDispatchAs360(idx))
        {
            GameEventManager.Invoke(GameEvent.Video360Ended, new GameEventData(idx));
        }
        else
        {
            GameEventManager.Invoke(GameEvent.Video2DEnded, new GameEventData(idx));
        }
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] EndOfContent: [{idx}]");
        }
    }

    /// <summary>
    /// SDK error callback. Distinguishes "stream not found" (error 13) from
    /// real playback failures. Error 13 keeps state as Idle (graceful no-stream).
    /// </summary>
    protected override void ErrorInfo(HISPlayerErrorInfo errorInfo)
    {
        base.ErrorInfo(errorInfo);
        int idx = errorInfo.playerIndex;
        // A missing realtime stream is reported as Ended with state Idle, not as Failed. Listeners
        // treat it as "nothing to play".
        bool isStreamMissing = errorInfo.errorType == HISPlayerError.ProjectRealtimeStreamNotFound;
        Debug.Log($"[HISPlayerMultiStream] ErrorInfo: [{idx}] {errorInfo.errorType} — {errorInfo.stringInfo}");
        
        if (isStreamMissing)
        {
            SetStreamState(idx, StreamPlaybackState.Idle);
            if (ShouldDispatchAs360(idx))
            {
                GameEventManager.Invoke(GameEvent.Video360Ended, new GameEventData(idx));
            }
            else
            {
                GameEventManager.Invoke(GameEvent.Video2DEnded, new GameEventData(idx));
            }
        }
        else
        {
            // Error is never polled, so the stream stays in Error until PlayUrl,
            // RestartFromBeginning, ResumePlayback or a rebuild resets it.
            SetStreamState(idx, StreamPlaybackState.Error);
            if (ShouldDispatchAs360(idx))
            {
                GameEventManager.Invoke(GameEvent.Video360Failed, new GameEventData(idx, errorInfo.errorType, errorInfo.stringInfo));
            }
            else
            {
                GameEventManager.Invoke(GameEvent.Video2DFailed, new GameEventData(idx, errorInfo.errorType, errorInfo.stringInfo));
            }
        }
    }

    /// <summary>
    /// SDK network failure callback (when network goes down or SDK can't connect).
    /// </summary>
    protected override void ErrorNetworkFailed(HISPlayerErrorInfo errorInfo)
    {
        base.ErrorNetworkFailed(errorInfo);
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] NetworkFailed: [{errorInfo.playerIndex}]");
        }
    }

    /// <summary>
    /// Polls the native player state for any stream stuck in Loading or Buffering
    /// and promotes it based on actual native state (IsPlaying, position > 0).
    /// This catches the case where SDK callbacks are lost or delayed.
    /// </summary>
    private void PollNativePlaybackState()
    {
        // Update can run before Awake has allocated the arrays only if Awake throws. This check
        // keeps the loop from failing in that case.
        if (streamStates == null) return;

        for (int i = 0; i < streamStates.Length; i++)
        {
            StreamPlaybackState current = streamStates[i];
            // Only Loading and Buffering are promoted. Paused, Stopped, Error and Idle are left to
            // explicit calls and callbacks.
            if (current == StreamPlaybackState.Loading || current == StreamPlaybackState.Buffering)
            {
                // Check actual native state
                bool nativePlaying = false;
                long nativePos = 0;
                long nativeDur = 0;

                // Each native probe is wrapped on its own, so one failing call leaves the other
                // two readings usable.
                try { nativePlaying = IsPlaying(i); } catch { }
                try { nativePos = GetVideoPosition(i); } catch { }
                try { nativeDur = GetVideoDuration(i); } catch { }

                // Detect ready state: either native says playing, or position/duration show data flowing
                bool readyDetected = nativePlaying || nativePos > 0 || nativeDur > 0;
                // Duration alone only proves the stream is ready. Started needs playback or a
                // position above 0. For example, pos=0 and dur=12000 gives Ready only, while
                // pos=40 gives Started.
                bool startedDetected = nativePlaying || nativePos > 0;

                // Logs once every 60 frames, which is about once a second at 60 fps.
                if (debugMode && Time.frameCount % 60 == 0) // Log every ~1 second in debug mode
                {
                    Debug.Log($"[HISPlayerMultiStream] Poll [{i}]: nativePlaying={nativePlaying}, pos={nativePos}, dur={nativeDur}, readyDetected={readyDetected}, startedDetected={startedDetected}");
                }

                // A stream in Loading that is already playing gets Ready and then Started in the
                // same frame. A stream in Buffering only ever gets Started here.
                if (readyDetected)
                {
                    // Promote Loading -> Buffering (SDK says ready)
                    if (current == StreamPlaybackState.Loading)
                    {
                        SetStreamState(i, StreamPlaybackState.Buffering);
                        if (ShouldDispatchAs360(i))
                        {
                            GameEventManager.Invoke(GameEvent.Video360Ready, new GameEventData(i));
                        }
                        else
                        {
                            GameEventManager.Invoke(GameEvent.Video2DReady, new GameEventData(i));
                        }
                        if (debugMode)
                        {
                            Debug.Log($"[HISPlayerMultiStream] NativePoll: [{i}] promoted to Buffering (ready detected)");
                        }
                    }

                    // Once it is Playing, the stream leaves the polled states, so Started is
                    // dispatched once per Loading or Buffering episode.
                    if (startedDetected)
                    {
                        // Promote Buffering -> Playing (data flow confirmed)
                        SetStreamState(i, StreamPlaybackState.Playing);
                        if (ShouldDispatchAs360(i))
                        {
                            GameEventManager.Invoke(GameEvent.Video360Started, new GameEventData(i));
                        }
                        else
                        {
                            GameEventManager.Invoke(GameEvent.Video2DStarted, new GameEventData(i));
                        }
                        if (debugMode)
                        {
                            Debug.Log($"[HISPlayerMultiStream] NativePoll: [{i}] promoted to Playing (nativePlaying={nativePlaying}, pos={nativePos}, dur={nativeDur})");
                        }
                    }
                }
            }
        }
    }

    private void SetStreamState(int playerIndex, StreamPlaybackState newState)
    {
        if (!IsValidIndex(playerIndex)) return;
        StreamPlaybackState prev = streamStates[playerIndex];
        // Repeated states are ignored here, but the callers still raise their events, so a
        // repeated callback can raise an event again.
        if (prev == newState) return;
        streamStates[playerIndex] = newState;
        if (debugMode)
        {
            Debug.Log($"[HISPlayerMultiStream] State [{playerIndex}]: {prev} → {newState}");
        }
    }

    private bool IsValidIndex(int playerIndex)
    {
        return streamStates != null && playerIndex >= 0 && playerIndex < streamStates.Length;
    }

    private void RebuildPlayerAfterStreamConfigChange()
    {
        // Stop all streams and reset to Idle so next PlayUrl is clean.
        EnsureSetup();
        // Stop is wrapped per stream so that one failing stream does not leave the others
        // un-stopped. States are then reset directly, without logging a transition.
        if (streamStates != null)
        {
            for (int i = 0; i < streamStates.Length; i++)
            {
                try { Stop(i); } catch { }
            }
        }
        if (streamStates != null)
        {
            for (int i = 0; i < streamStates.Length; i++)
            {
                streamStates[i] = StreamPlaybackState.Idle;
            }
        }
    }

    /// <summary>
    /// The shared stream uses its recorded 360 flag. Any other index always dispatches the 2D
    /// events.
    /// </summary>
    private bool ShouldDispatchAs360(int playerIndex)
    {
        return playerIndex == PLAYER_INDEX_SHARED && GetStreamContentType(playerIndex);
    }

    private void SetStreamContentType(int playerIndex, bool is360)
    {
        if (streamContentIs360 == null || playerIndex < 0 || playerIndex >= streamContentIs360.Length)
        {
            return;
        }

        streamContentIs360[playerIndex] = is360;
    }

    private bool GetStreamContentType(int playerIndex)
    {
        if (streamContentIs360 != null && playerIndex >= 0 && playerIndex < streamContentIs360.Length)
        {
            return streamContentIs360[playerIndex];
        }

        // If the index is out of range, the pending type decides.
        return pendingPlaybackIs360;
    }
}
