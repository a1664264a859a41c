/*
 * Runs the player through a set of state objects and holds the platform-specific controls those
 * states call into. Start finds the input provider and camera, enters the intro state (or the
 * normal state when no intro is assigned) and subscribes to game events. Those event handlers are
 * the main path between states, and each one checks the current state before it calls ChangeState.
 * Every frame, Update polls pause, VR reset and VR reload input and then ticks the current state.
 * States call back into the public API for the skybox, camera layer, environment audio, cursor,
 * teleport and movement lock. Each lock saves the prior controller settings in fields and writes
 * them back on exit, so enter and exit calls must come in pairs.
 */
using System.Collections;
using System.Collections.Generic;
using ELSALIA.GallerySystem;
using ELSALIA.Platform;
using Cysharp.Threading.Tasks;
using HurricaneVR.Framework.ControllerInput;
using HurricaneVR.Framework.Core.Player;
using LightShaft.Scripts;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// PlayerController with state machine pattern.
/// Manages player states: Intro -> Normal <-> 360 Video / Divination / Window Pause
/// </summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Per-mode culling masks. They are public so other code can pass one to ChangeCameraLayer,
    /// which applies whatever mask it receives.
    /// </summary>
    public LayerMask normalLayer;
    public LayerMask watch360Layer;
    public LayerMask divinationLayer;
    public LayerMask introLayer;

    /// <summary>
    /// normalSkyboxMaterial is also the last fallback in ChangeSkyboxMaterial, used when it
    /// receives null and no skybox was cached at Start.
    /// </summary>
    public Material normalSkyboxMaterial; // Normal mode skybox
    public Material watch360SkyboxMaterial; // 360 video mode skybox
    public Material divinationSkyboxMaterial; // Divination mode skybox
    [Tooltip("是否在 360 影片載入期間切換到 Video Loading Skybox。")]
    public bool useVideoLoadingSkybox = true;
    public Material videoLoadingSkyboxMaterial; // Video loading skybox

    /// <summary>
    /// youtubePlayer must be assigned whenever the Youtube backend is selected, because
    /// Preload360Video calls it directly.
    /// </summary>
    public YoutubePlayer youtubePlayer;
    public GameObject youtubePlayerCanvas;
    /// <summary>
    /// Selects the path that OnPlayVideo360 and Preload360Video take. With HisPlayer the YouTube
    /// player is never asked to preload, and the HisPlayer video state is entered instead of the
    /// YouTube one.
    /// </summary>
    public Video360Backend video360Backend = Video360Backend.Youtube;

    [Tooltip("獨立環境音控制器，讓各個 State 透過 PlayerController API 直接控制.")]
    public EnvironmentAudioController environmentAudioController;

    public WindowsPlayerController windowsPlayerController;
    public HVRPlayerController hvrPlayerController;
    public HVRTeleporter hvrTeleporter;
    /// <summary>
    /// Settings for the VR hold-to-reset gesture. The control must be held vrResetHoldSeconds
    /// before a reset fires. The transition then fades in, teleports, stays black for the longer of
    /// vrResetBlackHoldSeconds and vrResetRestoreDelaySeconds, and fades out. With the defaults
    /// that is a 0.4 s hold, a 0.25 s fade in, 0.5 s of black and a 0.25 s fade out.
    /// </summary>
    [SerializeField] private bool enableVRResetPosition = true;
    /// <summary>
    /// When false, reset input is ignored, and its timer cleared, in every state except
    /// NormalState.
    /// </summary>
    [SerializeField] private bool allowVRResetInIntroState;
    [SerializeField, Min(0f)] private float vrResetHoldSeconds = 0.4f;
    [SerializeField] private Transform vrResetPositionTarget;
    [SerializeField, Min(0f)] private float vrResetFadeInSeconds = 0.25f;
    [SerializeField, Min(0f)] private float vrResetBlackHoldSeconds = 0.05f;
    [Min(0f)] [SerializeField] private float vrResetFadeOutSeconds = 0.25f;
    [Min(0f)] [SerializeField] private float vrResetRestoreDelaySeconds = 0.5f;
    /// <summary>
    /// Holding the reload control for vrReloadSceneHoldSeconds in NormalState raises
    /// ReloadSceneRequested once per hold.
    /// </summary>
    [SerializeField] private bool enableVRReloadScene = true;
    [Min(0f)] [SerializeField] private float vrReloadSceneHoldSeconds = 1f;
    /// <summary>
    /// Set in Start from the platform's active camera, or Camera.main otherwise. ChangeCameraLayer
    /// and ApplyForcedCameraView repeat that lookup if it is still null.
    /// </summary>
    private Camera playerCamera;

    public WaitForSelectLanguageState waitForSelectLanguageState;
    public IntroState introState;
    public NormalState normalState;
    public Player360VideoState player360VideoState;
    public HisPlayer360VideoState hisPlayer360VideoState;
    public DivinationState divinationState;
    public WindowPauseState windowPauseState;

    [SerializeField] private bool debugMode = false;

    /// <summary>
    /// Only ChangeState writes this field. The event handlers and input paths test its runtime type
    /// to decide which transitions are allowed.
    /// </summary>
    private IPlayerState currentState;
    /// <summary>
    /// Public and never written in this class. OnVrRoomSpeakAudioEnded reads it to keep environment
    /// audio stopped while a video is playing.
    /// </summary>
    public bool isPlaying360Video = false;
    /// <summary>
    /// The skybox as it was at Start. ChangeSkyboxMaterial(null) goes back to it.
    /// </summary>
    private Material originalSkyboxMaterial;
    private IInputProvider inputProvider;
    private WindowsInputProvider windowsInputProvider;
    /// <summary>
    /// Videos whose skybox has already been applied. TryMarkSkyboxApplied adds each one once, and
    /// the set is never cleared here.
    /// </summary>
    private readonly HashSet<YouTubeVideoSO> appliedSkyboxVideos = new HashSet<YouTubeVideoSO>();

    /// <summary>
    /// isCursorFreeMode mirrors the last SetCursorFreeMode call. The rotation flag holds the
    /// Windows rotation setting from just before free mode was entered, so leaving free mode can
    /// put it back.
    /// </summary>
    private bool isCursorFreeMode;
    private bool wasRotationEnabledBeforeCursorFreeMode = true;
    /// <summary>
    /// Seconds the VR reset and reload controls have been held without interruption. Each is zeroed
    /// whenever its gesture is not allowed, not held, released or fired.
    /// </summary>
    private float vrResetHoldTimer;
    private float vrReloadSceneHoldTimer;
    /// <summary>
    /// Blocks a second reload in the same press. It is cleared only when the control stops being
    /// held or the gesture becomes disallowed.
    /// </summary>
    private bool vrReloadSceneTriggeredThisHold;
    /// <summary>
    /// The flag is set while the reset coroutine runs, and it makes the reset input ignore holds.
    /// The handle lets OnDestroy stop the coroutine.
    /// </summary>
    private bool isVRResetTransitionRunning;
    private Coroutine vrResetTransitionRoutine;
    /// <summary>
    /// True only when VR-room speech stopped environment audio that was playing. This way, speech
    /// ending never starts audio that was silent before the speech.
    /// </summary>
    private bool environmentAudioSuspendedByVrRoomSpeak;
    /// <summary>
    /// Movement lock state. The ...BeforeLock values are captured only on the first entry into a
    /// lock and written back by ExitMovementLockMode, so repeated enters keep the original
    /// settings.
    /// </summary>
    private bool movementLockModeActive;
    private bool wasMovementEnabledBeforeLock = true;
    private bool wasRotationEnabledBeforeLock = true;
    private bool wasTeleporterEnabledBeforeLock = true;
    private bool wasTeleporterCanTeleportBeforeLock = true;
    /// <summary>
    /// Parallel lists: entry i of vrPoseDriverEnabledStates holds the enabled flag that
    /// vrPoseDrivers[i] had before it was disabled.
    /// </summary>
    private readonly List<Behaviour> vrPoseDrivers = new List<Behaviour>();
    private readonly List<bool> vrPoseDriverEnabledStates = new List<bool>();
    /// <summary>
    /// Snapshot guards. While one is set, a second disable call does not overwrite the saved values
    /// with the already-disabled state.
    /// </summary>
    private bool hasVrHeadTrackingSnapshot;
    private bool wasHvrHmdActionMapEnabledBeforeLock = true;
    private bool hasHvrHmdActionMapSnapshot;
    /// <summary>
    /// While vrCameraFrozen is set, LateUpdate and OnBeforeRender both write these local values
    /// back onto the camera.
    /// </summary>
    private bool vrCameraFrozen;
    private Vector3 vrFrozenCameraLocalPos;
    private Quaternion vrFrozenCameraLocalRot;
    /// <summary>
    /// Windows look rotation saved before a 360 video. The has... flag makes
    /// RestoreWindowsLookAfter360 act only once per capture.
    /// </summary>
    private Quaternion windowsLookRotationBefore360 = Quaternion.identity;
    /// <summary>
    /// World pose of the camera before a forced view was applied. It is written back only while
    /// wasForcedCameraViewAppliedInLockMode is set.
    /// </summary>
    private bool wasForcedCameraViewAppliedInLockMode;
    private bool wasPlayerCameraCachedBeforeForcedView;
    private Vector3 playerCameraPositionBeforeForcedView;
    private Quaternion playerCameraRotationBeforeForcedView;
    private bool hasSavedWindowsLookBefore360;
    /// <summary>
    /// Shared by the Windows and VR pause lock paths: one active flag and one set of saved movement
    /// and rotation values. Only one pause lock can be active at a time.
    /// </summary>
    private bool windowPauseLockModeActive;
    private bool wasMovementEnabledBeforeWindowPause = true;
    private bool wasRotationEnabledBeforeWindowPause = true;
    private bool wasCursorFreeModeBeforeWindowPause;

    /// <summary>
    /// Controller, teleporter and camera-freeze settings captured just before a VR reset unlocks
    /// everything, so that the prior setup can be put back afterwards.
    /// </summary>
    private struct VRResetRuntimeSnapshot
    {
        /// <summary>
        /// The Has... flags record whether each component existed at capture time, and restore
        /// skips any component that was absent then.
        /// </summary>
        public bool HasHvrPlayerController;
        public bool MovementEnabled;
        public bool RotationEnabled;
        public bool HasHvrTeleporter;
        public bool TeleporterEnabled;
        public bool TeleporterCanTeleport;
        public bool CameraFrozen;
        public Vector3 FrozenCameraLocalPosition;
        public Quaternion FrozenCameraLocalRotation;
    }

    /// <summary>
    /// Numeric values are fixed, so a serialized Inspector choice keeps its meaning if members are
    /// reordered.
    /// </summary>
    public enum Video360Backend
    {
        Youtube = 0,
        HisPlayer = 1
    }

    /// <summary>
    /// Read-only view of the active state. Transitions must go through ChangeState so that Exit and
    /// Enter run.
    /// </summary>
    public IPlayerState CurrentState => currentState;

    /// <summary>
    /// If no environment audio controller is assigned, one is taken from this object. A missing
    /// input provider is logged but does not throw; every input-driven path checks for null and
    /// then does nothing.
    /// </summary>
    void Start()
    {
        if (environmentAudioController == null)
        {
            environmentAudioController = GetComponent<EnvironmentAudioController>();
        }

        inputProvider = PlatformManager.Instance?.InputProvider;
        if (inputProvider == null)
        {
            Debug.LogError("[PlayerController] InputProvider not found! Make sure PlatformManager exists in the scene.");
        }
        else if (debugMode)
        {
            Debug.Log($"[PlayerController] Platform: {inputProvider.GetPlatformType()}");
        }

        // The cast gives null for non-Windows providers, so the cursor-free toggle event is wired
        // only on Windows.
        windowsInputProvider = inputProvider as WindowsInputProvider;
        if (windowsInputProvider != null)
        {
            windowsInputProvider.OnCursorFreeTogglePressed += ToggleCursorFreeMode;
        }

        // The platform's active camera takes precedence over Camera.main. Camera.main is used only
        // when the platform has no camera.
        if (PlatformManager.Instance != null && PlatformManager.Instance.ActiveCamera != null)
        {
            playerCamera = PlatformManager.Instance.ActiveCamera;
        }
        else if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        // Cache original skybox
        originalSkyboxMaterial = RenderSettings.skybox;

        // Initialize with Intro state or Normal state
        if (introState != null)
        {
            // Intro takes precedence. If neither state is assigned, currentState stays null and
            // Update skips the state tick.
            ChangeState(introState);
        }
        else if (normalState != null)
        {
            ChangeState(normalState);
        }

        // Subscribe to video events
        GameEventManager.AddListener(GameEvent.WaitForSelectLanguage, OnWaitForSelectLanguage);
        // Each listener added here is removed in OnDestroy with the same handler, so the event
        // manager keeps no handler of this controller after it is destroyed.
        GameEventManager.AddListener(GameEvent.LanguageSelected, OnLanguageSelected);
        GameEventManager.AddListener(GameEvent.IntroCompleted, OnIntroCompleted);
        GameEventManager.AddListener(GameEvent.PlayVideo360, OnPlayVideo360);
        GameEventManager.AddListener(GameEvent.StopVideo360, OnStopVideo360);
        GameEventManager.AddListener(GameEvent.PreloadVideo360, OnPreloadVideo360);
        GameEventManager.AddListener(GameEvent.StartDivinationSystem, OnStartDivination);
        GameEventManager.AddListener(GameEvent.EndDivinationSystem, OnEndDivination);
        GameEventManager.AddListener(GameEvent.WindowPauseRequested, OnWindowPauseRequested);
        GameEventManager.AddListener(GameEvent.WindowResumeRequested, OnWindowResumeRequested);
        GameEventManager.AddListener(GameEvent.VrRoomSpeakAudioStarted, OnVrRoomSpeakAudioStarted);
        GameEventManager.AddListener(GameEvent.VrRoomSpeakAudioEnded, OnVrRoomSpeakAudioEnded);
        // Lets a frozen camera pose be written again right before rendering, after tracking may
        // have moved the camera since LateUpdate.
        Application.onBeforeRender += OnBeforeRender;
    }

    /// <summary>
    /// Pause input is polled per platform: the quit request on Windows and the menu button in VR.
    /// The reset and reload pollers run every frame even when their gestures are not allowed,
    /// because they must clear their timers then. The current state is ticked last.
    /// </summary>
    void Update()
    {
        if (inputProvider != null)
        {
            if (IsWindowsPlatform() && inputProvider.IsQuitRequested())
            {
                HandleWindowPauseToggleByEsc();
            }
            else if (!IsWindowsPlatform() && inputProvider.IsMenuRequested())
            {
                HandleVRPauseToggle();
            }
        }

        UpdateVRResetPositionInput();
        UpdateVRReloadSceneInput();

        // Update current state
        if (currentState != null)
        {
            // Per-frame work for the active state.
            currentState.UpdateState();
        }
    }

    /// <summary>
    /// Runs after Update and animation, so the frozen pose replaces whatever the frame's tracking
    /// or scripts wrote before it.
    /// </summary>
    void LateUpdate()
    {
        EnforceVRCameraFreeze();
    }

    /// <summary>
    /// Order 100 places this after before-render callbacks with lower order values, so a tracking
    /// update in those callbacks is overwritten while the camera is frozen.
    /// </summary>
    [BeforeRenderOrder(100)]
    void OnBeforeRender()
    {
        if (vrCameraFrozen && playerCamera != null)
        {
            playerCamera.transform.localPosition = vrFrozenCameraLocalPos;
            playerCamera.transform.localRotation = vrFrozenCameraLocalRot;
        }
    }

    /// <summary>
    /// Unsubscribes everything Start subscribed and ends any freeze and reset transition, so
    /// nothing keeps forcing a pose after teardown.
    /// </summary>
    void OnDestroy()
    {
        if (windowsInputProvider != null)
        {
            windowsInputProvider.OnCursorFreeTogglePressed -= ToggleCursorFreeMode;
        }

        GameEventManager.RemoveListener(GameEvent.WaitForSelectLanguage, OnWaitForSelectLanguage);
        GameEventManager.RemoveListener(GameEvent.LanguageSelected, OnLanguageSelected);
        GameEventManager.RemoveListener(GameEvent.IntroCompleted, OnIntroCompleted);
        GameEventManager.RemoveListener(GameEvent.PlayVideo360, OnPlayVideo360);
        GameEventManager.RemoveListener(GameEvent.StopVideo360, OnStopVideo360);
        GameEventManager.RemoveListener(GameEvent.PreloadVideo360, OnPreloadVideo360);
        GameEventManager.RemoveListener(GameEvent.StartDivinationSystem, OnStartDivination);
        GameEventManager.RemoveListener(GameEvent.EndDivinationSystem, OnEndDivination);
        GameEventManager.RemoveListener(GameEvent.WindowPauseRequested, OnWindowPauseRequested);
        GameEventManager.RemoveListener(GameEvent.WindowResumeRequested, OnWindowResumeRequested);
        GameEventManager.RemoveListener(GameEvent.VrRoomSpeakAudioStarted, OnVrRoomSpeakAudioStarted);
        GameEventManager.RemoveListener(GameEvent.VrRoomSpeakAudioEnded, OnVrRoomSpeakAudioEnded);

        Application.onBeforeRender -= OnBeforeRender;
        UnfreezeVRCamera();
        if (vrResetTransitionRoutine != null)
        {
            StopCoroutine(vrResetTransitionRoutine);
            vrResetTransitionRoutine = null;
            isVRResetTransitionRunning = false;
        }
    }

    /// <summary>
    /// Change current state
    /// </summary>
    public void ChangeState(IPlayerState newState)
    {
        // Exit runs on the old state while currentState still points to it. The field then
        // changes, and Enter runs with currentState already set to the new state. Passing the
        // current state again runs its Exit and Enter; passing null leaves no state active.
        if (currentState != null)
        {
            currentState.Exit(this);
        }

        currentState = newState;

        if (currentState != null)
        {
            currentState.Enter(this);
        }
    }

    /// <summary>
    /// Returns whether the input provider reports the primary button as pressed.
    /// </summary>
    public bool CheckButtonPressed()
    {
        // Returns false when no input provider was found, so states polling this do nothing rather
        // than throw.
        if (inputProvider == null)
            return false;

        return inputProvider.IsButtonPressed();
    }

    /// <summary>
    /// Backward compatible alias.
    /// </summary>
    public bool CheckVRButtonPressed()
    {
        // Same result as CheckButtonPressed on every platform.
        return CheckButtonPressed();
    }

    /// <summary>
    /// Handle quit request from InputProvider (e.g. Escape key).
    /// </summary>
    void HandleQuitRequest()
    {
        if (debugMode)
        {
            Debug.Log("[PlayerController] unlock cursor requested");
        }

        // Frees and shows the cursor directly, without going through SetCursorFreeMode, so
        // isCursorFreeMode and CursorFreeModeChanged are not updated.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public bool IsWindowsPlatform()
    {
        // 若 InputProvider 已初始化，以其平台型別為準
        if (inputProvider != null)
        {
            // Once an input provider exists, its platform type decides. The Inspector fallback
            // only answers Windows when a Windows controller is assigned and no HVR controller is.
            return inputProvider.GetPlatformType() == PlatformType.Windows;
        }

        // Fallback: 尚未初始化時，用 Inspector 掛載判斷
        return windowsPlayerController != null && hvrPlayerController == null;
    }

    public bool IsCursorFreeMode => isCursorFreeMode;

    /// <summary>
    /// Ignored outside Windows and outside NormalState, so pressing the toggle during intro, video,
    /// divination or pause changes nothing.
    /// </summary>
    public void ToggleCursorFreeMode()
    {
        if (!IsWindowsPlatform())
            return;

        // 閒置模式限定：僅 NormalState 可切换
        if (!(currentState is NormalState))
            return;

        if (isCursorFreeMode)
        {
            ExitCursorFreeMode();
        }
        else
        {
            EnterCursorFreeMode();
        }
    }

    public void EnterCursorFreeMode()
    {
        SetCursorFreeMode(true);
    }

    public void ExitCursorFreeMode()
    {
        SetCursorFreeMode(false);
    }

    /// <summary>
    /// Raises the request events instead of calling ChangeState, so the event handlers' own guards
    /// decide and any other listeners also hear the request. Pressing the key in other states does
    /// nothing.
    /// </summary>
    private void HandleWindowPauseToggleByEsc()
    {
        if (currentState is NormalState)
        {
            GameEventManager.Invoke(GameEvent.WindowPauseRequested);
            return;
        }

        if (currentState is WindowPauseState)
        {
            GameEventManager.Invoke(GameEvent.WindowResumeRequested);
        }
    }

    /// <summary>
    /// Same toggle as the Windows path, driven by the VR menu button.
    /// </summary>
    private void HandleVRPauseToggle()
    {
        if (currentState is NormalState)
        {
            GameEventManager.Invoke(GameEvent.WindowPauseRequested);
            return;
        }

        if (currentState is WindowPauseState)
        {
            GameEventManager.Invoke(GameEvent.WindowResumeRequested);
        }
    }

    /// <summary>
    /// Polled every frame. Any disallowed condition zeroes the timer, so a hold begun in another
    /// state, or during a running reset, never carries over.
    /// </summary>
    private void UpdateVRResetPositionInput()
    {
        if (inputProvider == null || IsWindowsPlatform())
        {
            vrResetHoldTimer = 0f;
            return;
        }

        if (!enableVRResetPosition || isVRResetTransitionRunning || !IsStateAllowedForVRReset())
        {
            vrResetHoldTimer = 0f;
            return;
        }

        // A frame where the control reports both held and released counts as a release and
        // restarts the hold.
        var isHeld = inputProvider.IsResetPositionHeld();
        var isReleased = inputProvider.IsResetPositionReleased();

        if (!isHeld)
        {
            vrResetHoldTimer = 0f;
            return;
        }

        if (isReleased)
        {
            vrResetHoldTimer = 0f;
            return;
        }

        // Accumulates frame time. At 90 fps each frame adds about 0.011 s, so the default 0.4 s
        // hold needs about 36 consecutive frames.
        vrResetHoldTimer += Time.deltaTime;

        var requiredHoldSeconds = Mathf.Max(0f, vrResetHoldSeconds);
        if (vrResetHoldTimer < requiredHoldSeconds)
        {
            return;
        }

        // The timer is zeroed before the event, so a continued hold must build up the full time
        // again. ResetPositionRequested is raised on each completed hold, but a transition is
        // started only when no coroutine handle is stored.
        vrResetHoldTimer = 0f;
        GameEventManager.Invoke(GameEvent.ResetPositionRequested);
        if (vrResetTransitionRoutine == null)
        {
            vrResetTransitionRoutine = StartCoroutine(VRResetPositionTransitionRoutine());
        }
    }

    /// <summary>
    /// NormalState always allows a reset. IntroState allows it only when the Inspector flag is set,
    /// and every other state refuses.
    /// </summary>
    private bool IsStateAllowedForVRReset()
    {
        if (currentState is NormalState)
        {
            return true;
        }

        if (allowVRResetInIntroState && currentState is IntroState)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same hold logic as the reset input, plus a per-press latch, so keeping the control down
    /// after the reload fires does not fire it again.
    /// </summary>
    private void UpdateVRReloadSceneInput()
    {
        if (inputProvider == null || IsWindowsPlatform())
        {
            vrReloadSceneHoldTimer = 0f;
            vrReloadSceneTriggeredThisHold = false;
            return;
        }

        if (!enableVRReloadScene || !IsStateAllowedForVRReloadScene())
        {
            vrReloadSceneHoldTimer = 0f;
            vrReloadSceneTriggeredThisHold = false;
            return;
        }

        var isHeld = inputProvider.IsReloadSceneHeld();
        var isReleased = inputProvider.IsReloadSceneReleased();

        if (!isHeld)
        {
            vrReloadSceneHoldTimer = 0f;
            vrReloadSceneTriggeredThisHold = false;
            return;
        }

        if (isReleased)
        {
            vrReloadSceneHoldTimer = 0f;
            vrReloadSceneTriggeredThisHold = false;
            return;
        }

        // Once fired, the timer stops accumulating until the control is released and pressed
        // again.
        if (vrReloadSceneTriggeredThisHold)
        {
            return;
        }

        vrReloadSceneHoldTimer += Time.deltaTime;

        var requiredHoldSeconds = Mathf.Max(0f, vrReloadSceneHoldSeconds);
        if (vrReloadSceneHoldTimer < requiredHoldSeconds)
        {
            return;
        }

        // Example: with vrReloadSceneHoldSeconds at 1, about 90 held frames at 90 fps raise
        // ReloadSceneRequested once, and the latch blocks further reloads for that press.
        vrReloadSceneHoldTimer = 0f;
        vrReloadSceneTriggeredThisHold = true;
        GameEventManager.Invoke(GameEvent.ReloadSceneRequested);
    }

    /// <summary>
    /// Reload is allowed only in NormalState, unlike reset, which can also be allowed in Intro.
    /// </summary>
    private bool IsStateAllowedForVRReloadScene()
    {
        return currentState is NormalState;
    }

    /// <summary>
    /// Reads missing components as false, which the Has... flags let restore tell apart from a real
    /// false.
    /// </summary>
    private VRResetRuntimeSnapshot CaptureVRResetRuntimeSnapshot()
    {
        return new VRResetRuntimeSnapshot
        {
            HasHvrPlayerController = hvrPlayerController != null,
            MovementEnabled = hvrPlayerController != null && hvrPlayerController.MovementEnabled,
            RotationEnabled = hvrPlayerController != null && hvrPlayerController.RotationEnabled,
            HasHvrTeleporter = hvrTeleporter != null,
            TeleporterEnabled = hvrTeleporter != null && hvrTeleporter.enabled,
            TeleporterCanTeleport = hvrTeleporter != null && hvrTeleporter.CanTeleport,
            CameraFrozen = vrCameraFrozen,
            FrozenCameraLocalPosition = vrFrozenCameraLocalPos,
            FrozenCameraLocalRotation = vrFrozenCameraLocalRot,
        };
    }

    /// <summary>
    /// Opens movement, rotation and teleporting and drops any camera freeze. The teleport then is
    /// not held back by a lock, and its new pose is not overwritten by a frozen one.
    /// </summary>
    private void ApplyVRResetTemporaryUnlock()
    {
        if (hvrPlayerController != null)
        {
            hvrPlayerController.MovementEnabled = true;
            hvrPlayerController.RotationEnabled = true;
        }

        if (hvrTeleporter != null)
        {
            hvrTeleporter.enabled = true;
            hvrTeleporter.Enable();
        }

        UnfreezeVRCamera();
    }

    /// <summary>
    /// Puts back each setting from the snapshot. A frozen camera is re-frozen at the local pose
    /// saved before the reset and written onto the camera immediately.
    /// </summary>
    private void RestoreVRResetRuntimeSnapshot(VRResetRuntimeSnapshot snapshot)
    {
        if (snapshot.HasHvrPlayerController && hvrPlayerController != null)
        {
            hvrPlayerController.MovementEnabled = snapshot.MovementEnabled;
            hvrPlayerController.RotationEnabled = snapshot.RotationEnabled;
        }

        if (snapshot.HasHvrTeleporter && hvrTeleporter != null)
        {
            hvrTeleporter.enabled = snapshot.TeleporterEnabled;
            // An enabled teleporter that could teleport gets Enable(). An enabled one that could
            // not teleport gets Disable(). A disabled component also gets Disable().
            if (snapshot.TeleporterEnabled)
            {
                if (snapshot.TeleporterCanTeleport)
                {
                    hvrTeleporter.Enable();
                }
                else
                {
                    hvrTeleporter.Disable();
                }
            }
            else
            {
                hvrTeleporter.Disable();
            }
        }

        if (snapshot.CameraFrozen)
        {
            vrFrozenCameraLocalPos = snapshot.FrozenCameraLocalPosition;
            vrFrozenCameraLocalRot = snapshot.FrozenCameraLocalRotation;
            vrCameraFrozen = true;
            if (playerCamera != null)
            {
                playerCamera.transform.localPosition = vrFrozenCameraLocalPos;
                playerCamera.transform.localRotation = vrFrozenCameraLocalRot;
            }
        }
        else
        {
            UnfreezeVRCamera();
        }
    }

    /// <summary>
    /// Sequence: ResetPositionStarted, an optional fade to black, a snapshot and unlock, the
    /// teleport to the target pose, a black hold, the restore, an optional fade back, then
    /// ResetPositionCompleted. The running flag stays set throughout, so the hold input cannot
    /// start another reset.
    /// </summary>
    private IEnumerator VRResetPositionTransitionRoutine()
    {
        // A second instance exits at once while one is running.
        if (isVRResetTransitionRunning)
        {
            yield break;
        }

        // With no target set, the request is only logged, and the running flag is never set.
        if (vrResetPositionTarget == null)
        {
            Debug.LogWarning("[PlayerController] VR reset position requested but vrResetPositionTarget is null.");
            vrResetTransitionRoutine = null;
            yield break;
        }

        isVRResetTransitionRunning = true;
        GameEventManager.Invoke(GameEvent.ResetPositionStarted);
        // The fade setting is read once, so fade in and fade out always match even if the setting
        // changes mid-transition.
        var useFade = FadeCanvasController.IsHis360FadeEnabled;
        var fadeInDuration = ResolveResetFadeInDuration();
        var fadeOutDuration = ResolveResetFadeOutDuration();

        if (useFade)
        {
            // The duration travels with the event, and the coroutine waits the same time, so the
            // teleport happens only once the screen is black.
            GameEventManager.Invoke(GameEvent.His360FadeInRequested, new GameEventData(fadeInDuration));
            if (fadeInDuration > 0f)
            {
                yield return new WaitForSeconds(fadeInDuration);
            }
        }

        // Captured after the fade in, so any lock change made during the fade is part of what gets
        // restored.
        var snapshot = CaptureVRResetRuntimeSnapshot();
        ApplyVRResetTemporaryUnlock();

        // The finally block restores the snapshot even if the teleport throws, so the lock
        // settings and camera freeze saved before the reset are put back.
        try
        {
            TeleportToPoseSystem(vrResetPositionTarget.position, vrResetPositionTarget.rotation, true);
            // The black hold is the longer of the two settings. With the defaults, Max(0.05, 0.5)
            // gives 0.5 s, which lets the teleport settle before controls are locked again.
            var blackHoldSeconds = Mathf.Max(vrResetBlackHoldSeconds, vrResetRestoreDelaySeconds);
            if (blackHoldSeconds > 0f)
            {
                yield return new WaitForSeconds(blackHoldSeconds);
            }
        }
        finally
        {
            RestoreVRResetRuntimeSnapshot(snapshot);
        }

        // The fade out starts only after the restore, so the player sees the view with the prior
        // lock settings already back in place.
        if (useFade)
        {
            GameEventManager.Invoke(GameEvent.His360FadeOutRequested, new GameEventData(fadeOutDuration));
            if (fadeOutDuration > 0f)
            {
                yield return new WaitForSeconds(fadeOutDuration);
            }
        }

        // The flag and handle are cleared last, so new reset input is accepted only after the
        // whole fade has finished.
        GameEventManager.Invoke(GameEvent.ResetPositionCompleted);
        isVRResetTransitionRunning = false;
        vrResetTransitionRoutine = null;
    }

    /// <summary>
    /// Mathf.Max keeps a negative value from reaching the fade event and WaitForSeconds, since the
    /// Min attribute only limits Inspector input.
    /// </summary>
    private float ResolveResetFadeInDuration()
    {
        return Mathf.Max(0f, vrResetFadeInSeconds);
    }

    private float ResolveResetFadeOutDuration()
    {
        return Mathf.Max(0f, vrResetFadeOutSeconds);
    }

    /// <summary>
    /// Entered only from NormalState, and only when a language state is assigned. Otherwise the
    /// event is ignored.
    /// </summary>
    void OnWaitForSelectLanguage(GameEventData data)
    {
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnWaitForSelectLanguage");
        }

        if (currentState is NormalState && waitForSelectLanguageState != null)
        {
            ChangeState(waitForSelectLanguageState);
        }
    }

    /// <summary>
    /// Returns to NormalState only if the language state is still active.
    /// </summary>
    void OnLanguageSelected(GameEventData data)
    {
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnLanguageSelected");
        }

        if (currentState is WaitForSelectLanguageState && normalState != null)
        {
            ChangeState(normalState);
        }
    }

    /// <summary>
    /// Ignored if the intro has already been left by some other transition.
    /// </summary>
    void OnIntroCompleted(GameEventData data)
    {
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnIntroCompleted");
        }

        // Switch from Intro to Normal
        if (currentState is IntroState && normalState != null)
        {
            ChangeState(normalState);
        }
    }

    /// <summary>
    /// Entry 0 of the event data is the video ID or URL, and entry 1 may hold the video asset. The
    /// 360 state is entered from whatever state is current, with no guard. If the state for the
    /// chosen backend is missing, the event is ignored.
    /// </summary>
    void OnPlayVideo360(GameEventData data)
    {
        var videoIDOrURL = data.Get<string>(0);
        YouTubeVideoSO selectedVideoSo = null;
        data?.TryGet(1, out selectedVideoSo);

        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnPlayVideo360 : {videoIDOrURL}");
        }

        if (video360Backend == Video360Backend.HisPlayer)
        {
            if (hisPlayer360VideoState != null)
            {
                // The config is set before ChangeState, so it is already in place when the state's
                // Enter runs. PlayVideo is called after Enter.
                hisPlayer360VideoState.SetVideoConfig(selectedVideoSo);
                ChangeState(hisPlayer360VideoState);
                hisPlayer360VideoState.PlayVideo(videoIDOrURL);
            }
            return;
        }

        if (player360VideoState != null)
        {
            ChangeState(player360VideoState);
            player360VideoState.PlayVideo(videoIDOrURL);
        }
    }

    /// <summary>
    /// Handles only the two video states. A stop event in any other state changes nothing.
    /// </summary>
    void OnStopVideo360(GameEventData data)
    {
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnStopVideo360");
        }

        if (currentState is HisPlayer360VideoState hisState)
        {
            // A repeated stop during the HisPlayer exit transition is ignored, so the return
            // callback is registered only once.
            if (hisState.IsStopTransitionInProgress)
                return;

            hisState.BeginStopAndReturnTransition(() =>
            {
                // Checked again when the transition ends, because another event may have changed
                // state in the meantime, and the controller must then not be pulled back to
                // NormalState.
                if (currentState is HisPlayer360VideoState && normalState != null)
                {
                    ChangeState(normalState);
                }
            });
            return;
        }

        // Return to Normal state only if we're currently in 360 video state
        if (currentState is Player360VideoState && normalState != null)
        {
            ChangeState(normalState);
        }
    }

    /// <summary>
    /// Entry 0 of the event data is the video ID or URL.
    /// </summary>
    void OnPreloadVideo360(GameEventData data)
    {
        var videoIDOrURL = data.Get<string>(0);
        Preload360Video(videoIDOrURL);
    }

    /// <summary>
    /// Only the Youtube backend preloads; the HisPlayer backend returns without any work.
    /// </summary>
    public void Preload360Video(string url)
    {
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] Preload360Video : {url}");
        }

        if (video360Backend == Video360Backend.HisPlayer)
        {
            // HisPlayer backend: Youtube preload is not required.
            if (debugMode)
            {
                Debug.Log($"{Time.frameCount} [PlayerController] HisPlayer backend selected, skip Youtube preload");
            }
            return;
        }

        youtubePlayer.PreLoadVideo(url);
    }

    /// <summary>
    /// Entered from any current state, with no guard, as long as a divination state is assigned.
    /// </summary>
    void OnStartDivination(GameEventData data)
    {
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnStartDivination");
        }

        if (divinationState != null)
        {
            ChangeState(divinationState);
        }
    }

    /// <summary>
    /// Returns to NormalState only if divination is still the active state.
    /// </summary>
    void OnEndDivination(GameEventData data)
    {
        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnEndDivination");
        }

        if (currentState is DivinationState && normalState != null)
        {
            ChangeState(normalState);
        }
    }

    /// <summary>
    /// Pause is allowed only from NormalState. This handler is the one guard for both the Escape
    /// path and the VR menu path.
    /// </summary>
    void OnWindowPauseRequested(GameEventData data)
    {
        if (!(currentState is NormalState) || windowPauseState == null)
        {
            return;
        }

        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnWindowPauseRequested");
        }

        ChangeState(windowPauseState);
    }

    /// <summary>
    /// Resume is allowed only from the pause state, back to NormalState.
    /// </summary>
    void OnWindowResumeRequested(GameEventData data)
    {
        if (!(currentState is WindowPauseState) || normalState == null)
        {
            return;
        }

        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnWindowResumeRequested");
        }

        ChangeState(normalState);
    }

    /// <summary>
    /// Records whether audio was actually playing, so that the matching end event resumes only
    /// audio this handler stopped.
    /// </summary>
    void OnVrRoomSpeakAudioStarted(GameEventData data)
    {
        if (environmentAudioController == null)
        {
            environmentAudioSuspendedByVrRoomSpeak = false;
            return;
        }

        bool wasPlaying = IsEnvironmentAudioPlaying();
        environmentAudioSuspendedByVrRoomSpeak = wasPlaying;
        if (wasPlaying)
        {
            if (debugMode)
            {
                Debug.Log($"{Time.frameCount} [PlayerController] OnVrRoomSpeakAudioStarted - Stopping environment audio");
            }
            StopEnvironmentAudio();
        }
    }

    void OnVrRoomSpeakAudioEnded(GameEventData data)
    {
        if (!environmentAudioSuspendedByVrRoomSpeak)
        {
            return;
        }

        // A video has priority. The suspended flag stays set, so a later end event can still
        // resume audio once no video is playing.
        if (isPlaying360Video || IsAnyVideoPlaying())
        {
            if (debugMode)
            {
                Debug.Log($"{Time.frameCount} [PlayerController] OnVrRoomSpeakAudioEnded - Video is playing, keeping environment audio stopped");
            }
            return;
        }

        if (debugMode)
        {
            Debug.Log($"{Time.frameCount} [PlayerController] OnVrRoomSpeakAudioEnded - Resuming environment audio");
        }
        PlayEnvironmentAudio();
        environmentAudioSuspendedByVrRoomSpeak = false;
    }

    /// <summary>
    /// True when the central manager reports any active player. It is false when the manager does
    /// not exist.
    /// </summary>
    bool IsAnyVideoPlaying()
    {
        if (HisPlayerCentralManager.Instance == null)
            return false;
        return HisPlayerCentralManager.Instance.ActiveType != ActiveVideoPlayer.None;
    }

    /// <summary>
    /// Change camera layer mask
    /// </summary>
    public void ChangeCameraLayer(LayerMask layerMask)
    {
        // Repeats the camera lookup from Start, because a state may call this before Start has run
        // or after the camera was replaced.
        if (playerCamera == null)
        {
            if (PlatformManager.Instance != null && PlatformManager.Instance.ActiveCamera != null)
            {
                playerCamera = PlatformManager.Instance.ActiveCamera;
            }
            else
            {
                playerCamera = Camera.main;
            }
        }

        if (playerCamera == null)
        {
            Debug.LogError("[PlayerController] ChangeCameraLayer failed: playerCamera is null.");
            return;
        }

        // LayerMask.value is the raw bitmask the camera's culling mask expects.
        playerCamera.cullingMask = layerMask.value;
        if (debugMode)
        {
            Debug.Log($"[PlayerController] Camera layer changed. cullingMask={playerCamera.cullingMask}");
        }
    }

    /// <summary>
    /// Saves the current Windows look rotation so RestoreWindowsLookAfter360 can return to it once
    /// a 360 video ends. It does nothing in VR.
    /// </summary>
    public void CaptureWindowsLookBefore360()
    {
        if (!IsWindowsPlatform() || windowsPlayerController == null)
        {
            return;
        }

        windowsLookRotationBefore360 = windowsPlayerController.GetLookRotation();
        hasSavedWindowsLookBefore360 = true;
    }

    /// <summary>
    /// Applies the saved rotation at most once, then clears it. Calling this without an earlier
    /// capture does nothing.
    /// </summary>
    public void RestoreWindowsLookAfter360()
    {
        if (!hasSavedWindowsLookBefore360)
        {
            return;
        }

        if (IsWindowsPlatform() && windowsPlayerController != null)
        {
            windowsPlayerController.ApplyLookRotation(windowsLookRotationBefore360);
        }

        hasSavedWindowsLookBefore360 = false;
        windowsLookRotationBefore360 = Quaternion.identity;
    }

    /// <summary>
    /// Each environment audio wrapper does nothing when no controller is assigned, so states can
    /// call them without checking.
    /// </summary>
    public void PlayEnvironmentAudio()
    {
        if (environmentAudioController == null)
        {
            return;
        }

        environmentAudioController.Play();
    }

    public void StopEnvironmentAudio()
    {
        if (environmentAudioController == null)
        {
            return;
        }

        environmentAudioController.Stop();
    }

    public void SetEnvironmentAudioMuted(bool muted)
    {
        if (environmentAudioController == null)
        {
            return;
        }

        environmentAudioController.SetMuted(muted);
    }

    /// <summary>
    /// False when no controller is assigned.
    /// </summary>
    public bool IsEnvironmentAudioPlaying()
    {
        return environmentAudioController != null && environmentAudioController.IsPlaying();
    }

    /// <summary>
    /// Single entry point that states use to apply a movement lock. Windows or VR handling is
    /// chosen inside EnterMovementLockMode.
    /// </summary>
    public void ApplyMovementLockPolicy(
        bool disableCameraTracking,
        bool useForcedCameraView = false,
        Transform forcedCameraTransform = null,
        Vector3 forcedCameraPosition = default,
        Vector3 forcedCameraRotation = default)
    {
        EnterMovementLockMode(
            disableCameraTracking,
            useForcedCameraView,
            forcedCameraTransform,
            forcedCameraPosition,
            forcedCameraRotation);
    }

    /// <summary>
    /// Locks movement while leaving look rotation and head tracking free, and applies no forced
    /// view.
    /// </summary>
    public void ApplyVideoStateMovementPolicy()
    {
        // Video states lock movement but keep camera rotation enabled.
        ApplyMovementLockPolicy(false);
    }

    /// <summary>
    /// Same lock as ApplyMovementLockPolicy, with every argument passed straight through.
    /// </summary>
    public void ApplyDivinationStateMovementPolicy(
        bool disableCameraTracking,
        bool useForcedCameraView = false,
        Transform forcedCameraTransform = null,
        Vector3 forcedCameraPosition = default,
        Vector3 forcedCameraRotation = default)
    {
        ApplyMovementLockPolicy(
            disableCameraTracking,
            useForcedCameraView,
            forcedCameraTransform,
            forcedCameraPosition,
            forcedCameraRotation);
    }

    /// <summary>
    /// On VR this waits, teleports to the spawn point, waits again and then locks. The state that
    /// called it is checked after each wait, and the rest is dropped if that state is no longer
    /// current. Callers awaiting it can rely on the lock being in place only if the state stayed
    /// current.
    /// </summary>
    public async UniTask TeleportToAndLockMovement(Transform spawnPoint, int waitBeforeTeleportMs = 1000, bool disableCameraTracking = true)
    {
        // A null spawn point only locks, with no teleport or wait.
        if (spawnPoint == null)
        {
            ApplyMovementLockPolicy(disableCameraTracking);
            return;
        }

        // On Windows no teleport happens here. Only the lock policy is applied, and no delay is
        // used.
        if (IsWindowsPlatform())
        {
            ApplyMovementLockPolicy(disableCameraTracking, false, spawnPoint);
            return;
        }

        // Saves the pre-lock settings before the delay, and only when no lock is already active,
        // so an earlier lock's saved values are not replaced by locked ones.
        if (!movementLockModeActive)
        {
            if (hvrPlayerController != null)
            {
                wasMovementEnabledBeforeLock = hvrPlayerController.MovementEnabled;
                wasRotationEnabledBeforeLock = hvrPlayerController.RotationEnabled;
            }

            if (hvrTeleporter != null)
            {
                wasTeleporterEnabledBeforeLock = hvrTeleporter.enabled;
                wasTeleporterCanTeleportBeforeLock = hvrTeleporter.CanTeleport;
            }
        }

        if (debugMode)
        {
            Debug.Log($"[PlayerController] Waiting {waitBeforeTeleportMs}ms for VR system init before teleport...");
        }
        // The delay uses scaled time (ignoreTimeScale is false) on the Update loop. With
        // Time.timeScale at 0 it does not complete, so the teleport and the lock never happen.
        // A state that has been exited during a delay no longer wants either.
        IPlayerState requestingState = currentState;
        await UniTask.Delay(waitBeforeTeleportMs, false, PlayerLoopTiming.Update);
        if (currentState != requestingState)
        {
            return;
        }

        TeleportToPositionSystem(spawnPoint, true);
        if (debugMode)
        {
            Debug.Log($"[PlayerController] VR teleported to {spawnPoint.position}, facing {spawnPoint.forward}");
        }

        // A fixed 500 ms pause between the teleport and the lock. It also uses scaled time and is
        // followed by the same state check.
        await UniTask.Delay(500, false, PlayerLoopTiming.Update);
        if (currentState != requestingState)
        {
            return;
        }

        // Disable VR movement via HVRPlayerController flags only.
        // Disabling the CharacterController directly desyncs hand joint tracking,
        // causing hand models to snap to accumulated drift offsets.
        if (hvrPlayerController != null)
        {
            hvrPlayerController.MovementEnabled = false;
            hvrPlayerController.RotationEnabled = false;
        }

        // Physically freeze camera transform so HMD jitter is suppressed.
        // Hand models are unaffected (they track via hand joints, not the camera).
        if (disableCameraTracking)
        {
            // Freezes at the pose the camera has after the teleport and the second wait.
            FreezeVRCamera();
        }

        // Keep teleporter disabled while message lock is active
        if (hvrTeleporter != null)
        {
            // Both the teleport action and the component are switched off, matching the VR branch
            // of EnterMovementLockMode.
            hvrTeleporter.Disable();
            hvrTeleporter.enabled = false;
        }

        // Set only after the lock completes. An ExitMovementLockMode call during the waits finds
        // no active lock and returns.
        movementLockModeActive = true;
        if (debugMode)
        {
            Debug.Log($"[PlayerController] VR teleport + lock complete (cameraFrozen={disableCameraTracking})");
        }
    }

    /// <summary>
    /// Clears whatever lock the current state applied, restoring the settings saved when the lock
    /// was first entered.
    /// </summary>
    public void ClearStateMovementPolicy()
    {
        ExitMovementLockMode();
    }

    /// <summary>
    /// Backward compatible wrapper.
    /// </summary>
    public void EnterMovementLockMode()
    {
        // Locks movement only: camera tracking stays on and no forced view is applied.
        EnterMovementLockMode(false, false, null, Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// Locks movement on the current platform. The prior settings are saved only on the first
    /// entry, so calling again while locked only changes the lock options. On VR it also switches
    /// off the teleporter, handles the forced view and sets or clears the camera freeze.
    /// </summary>
    public void EnterMovementLockMode(
        bool disableCameraTracking,
        bool useForcedCameraView,
        Transform forcedCameraTransform,
        Vector3 forcedCameraPosition,
        Vector3 forcedCameraRotation)
    {
        // Computed before anything else changes, because movementLockModeActive is set only at the
        // very end.
        var firstEnter = !movementLockModeActive;

        if (IsWindowsPlatform())
        {
            if (windowsPlayerController != null)
            {
                if (firstEnter)
                {
                    wasMovementEnabledBeforeLock = windowsPlayerController.movementEnabled;
                    wasRotationEnabledBeforeLock = windowsPlayerController.rotationEnabled;
                }
                // The cursor is locked unless cursor-free mode is on. DisableMovement and the
                // camera-rotate calls below then override any rotation setting that
                // SetCursorFreeMode restored.
                ForceLockCursorForWindows();
                windowsPlayerController.DisableMovement();
                if (disableCameraTracking)
                {
                    windowsPlayerController.DisableCameraRotate();
                }
                else
                {
                    windowsPlayerController.EnableCameraRotate();
                }

                // On Windows only the forced rotation is used, applied as the look rotation. The
                // forced position is ignored on this platform.
                if (disableCameraTracking && useForcedCameraView)
                {
                    Quaternion forcedRotation = ResolveForcedCameraRotation(forcedCameraTransform, forcedCameraRotation);
                    windowsPlayerController.ApplyLookRotation(forcedRotation);
                }

                if (debugMode)
                {
                    Debug.Log($"[PlayerController] Windows movement policy applied (disableCameraTracking={disableCameraTracking}, firstEnter={firstEnter})");
                }
            }
        }
        else
        {
            if (hvrPlayerController != null)
            {
                if (firstEnter)
                {
                    wasMovementEnabledBeforeLock = hvrPlayerController.MovementEnabled;
                    wasRotationEnabledBeforeLock = hvrPlayerController.RotationEnabled;
                }
                hvrPlayerController.MovementEnabled = false;
                // Rotation stays enabled only when camera tracking is kept.
                hvrPlayerController.RotationEnabled = !disableCameraTracking;
                if (debugMode)
                {
                    Debug.Log($"[PlayerController] VR movement lock applied: MovementEnabled=false, RotationEnabled={!disableCameraTracking}");
                    LogVRHandTrackingState("EnterMovementLockMode");
                }
            }

            if (hvrTeleporter != null)
            {
                if (firstEnter)
                {
                    wasTeleporterEnabledBeforeLock = hvrTeleporter.enabled;
                    wasTeleporterCanTeleportBeforeLock = hvrTeleporter.CanTeleport;
                }
                hvrTeleporter.Disable();
                hvrTeleporter.enabled = false;
            }

            // Every VR call clears an earlier forced view before anything else. The forced branch
            // restores it before applying the new view, so the saved before-pose is never one that
            // was itself forced.
            if (!(disableCameraTracking && useForcedCameraView))
            {
                RestoreForcedCameraViewIfNeeded();
            }

            if (disableCameraTracking && useForcedCameraView)
            {
                RestoreForcedCameraViewIfNeeded();
                ApplyForcedCameraView(forcedCameraTransform, forcedCameraPosition, forcedCameraRotation);
            }

            // Frozen after the view is restored or forced, so the camera is held at the pose the
            // policy leaves and not at the one it had before.
            if (disableCameraTracking)
            {
                FreezeVRCamera();
            }
            else
            {
                UnfreezeVRCamera();
            }
        }

        // Marked active even when neither controller is assigned, so ExitMovementLockMode always
        // accepts the next call.
        movementLockModeActive = true;
    }

    /// <summary>
    /// Returns without changes when no lock is active, so an extra exit call is harmless. Saved
    /// values are written back per platform, and any forced view is cleared on both platforms.
    /// </summary>
    public void ExitMovementLockMode()
    {
        if (!movementLockModeActive)
        {
            if (debugMode)
            {
                Debug.LogWarning("[PlayerController] Not in movement lock mode");
            }
            return;
        }

        if (IsWindowsPlatform())
        {
            if (windowsPlayerController != null)
            {
                // The Windows rotation and movement saved on the first enter are applied in full,
                // whichever options later enters used.
                if (wasMovementEnabledBeforeLock)
                {
                    windowsPlayerController.EnableMovement();
                }
                else
                {
                    windowsPlayerController.DisableMovement();
                }

                if (wasRotationEnabledBeforeLock)
                {
                    windowsPlayerController.EnableCameraRotate();
                }
                else
                {
                    windowsPlayerController.DisableCameraRotate();
                }

                if (debugMode)
                {
                    Debug.Log("[PlayerController] Windows movement restored after lock mode");
                }
            }
        }
        else
        {
            if (hvrPlayerController != null)
            {
                hvrPlayerController.MovementEnabled = wasMovementEnabledBeforeLock;
                hvrPlayerController.RotationEnabled = wasRotationEnabledBeforeLock;
                if (debugMode)
                {
                    Debug.Log($"[PlayerController] VR movement restored: MovementEnabled={wasMovementEnabledBeforeLock}, RotationEnabled={wasRotationEnabledBeforeLock}");
                    LogVRHandTrackingState("ExitMovementLockMode");
                }
            }

            if (hvrTeleporter != null)
            {
                // A teleporter that was disabled before the lock gets its component disabled again
                // and no Enable or Disable call. An enabled one gets Enable or Disable according
                // to its saved CanTeleport.
                hvrTeleporter.enabled = wasTeleporterEnabledBeforeLock;
                if (wasTeleporterEnabledBeforeLock)
                {
                    if (wasTeleporterCanTeleportBeforeLock)
                    {
                        hvrTeleporter.Enable();
                    }
                    else
                    {
                        hvrTeleporter.Disable();
                    }
                }
                if (debugMode)
                {
                    Debug.Log("[PlayerController] VR teleporter restored after lock mode");
                }
            }

            // Stop holding the camera at its frozen pose.
            UnfreezeVRCamera();
        }

        // Runs on both platforms, though only the VR branch of EnterMovementLockMode applies a
        // forced view.
        RestoreForcedCameraViewIfNeeded();
        movementLockModeActive = false;
    }

    /// <summary>
    /// Saves the main camera local transform and marks the camera as frozen,
    /// so it is held at that pose every frame until unfrozen.
    /// </summary>
    private void FreezeVRCamera()
    {
        // Captures the local pose, relative to the camera's parent, so the rig can still move
        // while the head view stays fixed.
        if (playerCamera == null)
        {
            return;
        }

        // Calling this while already frozen re-captures the current pose, which is how
        // EnterMovementLockMode freezes at a newly forced view.
        vrFrozenCameraLocalPos = playerCamera.transform.localPosition;
        vrFrozenCameraLocalRot = playerCamera.transform.localRotation;
        vrCameraFrozen = true;

        if (debugMode)
        {
            Debug.Log($"[PlayerController] VR camera frozen at localPos={vrFrozenCameraLocalPos}");
        }
    }

    /// <summary>
    /// Only drops the flag. The camera keeps its last pose until tracking or other code moves it.
    /// </summary>
    private void UnfreezeVRCamera()
    {
        if (!vrCameraFrozen)
        {
            return;
        }

        vrCameraFrozen = false;

        if (debugMode)
        {
            Debug.Log($"[PlayerController] VR camera unfrozen");
        }
    }

    /// <summary>
    /// Called every LateUpdate while frozen.
    /// Restores the saved camera local transform, keeping the rendered view still.
    /// </summary>
    private void EnforceVRCameraFreeze()
    {
        // The same write as OnBeforeRender, done once per frame after all Update and animation
        // work.
        if (!vrCameraFrozen || playerCamera == null)
        {
            return;
        }

        playerCamera.transform.localPosition = vrFrozenCameraLocalPos;
        playerCamera.transform.localRotation = vrFrozenCameraLocalRot;
    }

    /// <summary>
    /// Switches head tracking by disabling or restoring the tracked pose drivers and the HVR HMD
    /// action map. Windows has neither, so it returns at once there.
    /// </summary>
    private void SetVRHeadTrackingEnabled(bool enabled)
    {
        if (IsWindowsPlatform())
        {
            return;
        }

        if (enabled)
        {
            RestoreVrPoseDrivers();
            RestoreHvrHmdActionMap();
        }
        else
        {
            CacheAndDisableVrPoseDrivers();
            CacheAndDisableHvrHmdActionMap();
        }
    }

    /// <summary>
    /// Disables the tracked pose drivers found on the camera, its children and
    /// its parent transforms, caching their enabled state for later restore.
    /// </summary>
    private void CacheAndDisableVrPoseDrivers()
    {
        // While a snapshot exists, a second call would record the already-disabled drivers as
        // their original state, so it returns.
        if (hasVrHeadTrackingSnapshot)
        {
            return;
        }

        // Falls back to the platform's active camera when playerCamera has not been set yet. With
        // no camera at all nothing is cached, and the snapshot flag stays false.
        Transform cameraTransform = null;
        if (playerCamera != null)
        {
            cameraTransform = playerCamera.transform;
        }
        else if (PlatformManager.Instance != null && PlatformManager.Instance.ActiveCamera != null)
        {
            cameraTransform = PlatformManager.Instance.ActiveCamera.transform;
        }

        if (cameraTransform == null)
        {
            return;
        }

        // Instance IDs of drivers already handled, so a component reached twice is recorded once.
        var visited = new HashSet<int>();

        // 1. The camera itself and its children.
        foreach (var behaviour in cameraTransform.GetComponentsInChildren<Behaviour>(true))
        {
            // The true argument includes inactive children, and the camera object's own components
            // are part of the result.
            TryCacheAndDisablePoseDriver(behaviour, visited);
        }

        // 2. The camera's parent transforms.
        for (var parent = cameraTransform.parent; parent != null; parent = parent.parent)
        {
            // The walk climbs every ancestor up to the scene root, reaching drivers on the rig as
            // well as on the camera.
            foreach (var behaviour in parent.GetComponents<Behaviour>())
            {
                TryCacheAndDisablePoseDriver(behaviour, visited);
            }
        }

        // Set even when no driver was found, so a later restore simply finds empty lists.
        hasVrHeadTrackingSnapshot = true;
        if (debugMode)
        {
            Debug.Log($"[PlayerController] VR head pose drivers disabled: {vrPoseDrivers.Count}");
        }
    }

    /// <summary>
    /// Records and disables one behaviour if it is one of the listed pose driver types. Other
    /// behaviours are left alone and not marked visited.
    /// </summary>
    private void TryCacheAndDisablePoseDriver(Behaviour behaviour, HashSet<int> visited)
    {
        if (behaviour == null)
        {
            return;
        }

        var key = behaviour.GetInstanceID();
        if (visited.Contains(key))
        {
            return;
        }

        // Matched by full type name, so the three driver types need no compile-time reference, and
        // subclasses with other names do not match.
        var typeName = behaviour.GetType().FullName;
        if (typeName != "UnityEngine.InputSystem.XR.TrackedPoseDriver"
            && typeName != "UnityEngine.SpatialTracking.TrackedPoseDriver"
            && typeName != "HurricaneVR.Framework.ControllerInput.InputSystem.HVRTrackedPoseDriver")
        {
            return;
        }

        // The enabled flag is saved at the same index as the driver, before the driver is turned
        // off.
        visited.Add(key);
        vrPoseDrivers.Add(behaviour);
        vrPoseDriverEnabledStates.Add(behaviour.enabled);
        behaviour.enabled = false;
    }

    /// <summary>
    /// Writes each saved enabled flag back and then empties both lists, so the next disable starts
    /// a fresh snapshot.
    /// </summary>
    private void RestoreVrPoseDrivers()
    {
        if (!hasVrHeadTrackingSnapshot)
        {
            return;
        }

        // Iterates to the shorter list length, so the index is always valid in both lists.
        var count = Mathf.Min(vrPoseDrivers.Count, vrPoseDriverEnabledStates.Count);
        for (var i = 0; i < count; i++)
        {
            var pose = vrPoseDrivers[i];
            if (pose == null)
            {
                continue;
            }

            pose.enabled = vrPoseDriverEnabledStates[i];
        }

        vrPoseDrivers.Clear();
        vrPoseDriverEnabledStates.Clear();
        hasVrHeadTrackingSnapshot = false;
        if (debugMode)
        {
            Debug.Log("[PlayerController] VR head pose drivers restored.");
        }
    }

    /// <summary>
    /// Disables the HVR HMD input action map, caching its enabled state for later restore.
    /// </summary>
    private void CacheAndDisableHvrHmdActionMap()
    {
        // Saves the HMD action map's enabled state once and disables the map if it was on. Without
        // HVR input actions nothing is saved, and the snapshot flag stays false.
        if (hasHvrHmdActionMapSnapshot)
        {
            return;
        }

        var inputActions = HVRInputSystemController.InputActions;
        if (inputActions == null)
        {
            return;
        }

        // Get() returns the map wrapped by the generated HMD accessor, and the map's enabled flag
        // is saved before any change.
        InputActionMap hmdMap = inputActions.HMD.Get();
        wasHvrHmdActionMapEnabledBeforeLock = hmdMap.enabled;
        hasHvrHmdActionMapSnapshot = true;

        if (hmdMap.enabled)
        {
            hmdMap.Disable();
            if (debugMode)
            {
                Debug.Log("[PlayerController] HVR HMD action map disabled.");
            }
        }
    }

    /// <summary>
    /// The snapshot flag is cleared even when the input actions have gone, so a later disable can
    /// take a fresh snapshot.
    /// </summary>
    private void RestoreHvrHmdActionMap()
    {
        if (!hasHvrHmdActionMapSnapshot)
        {
            return;
        }

        var inputActions = HVRInputSystemController.InputActions;
        if (inputActions != null)
        {
            InputActionMap hmdMap = inputActions.HMD.Get();
            if (wasHvrHmdActionMapEnabledBeforeLock)
            {
                hmdMap.Enable();
            }
            else
            {
                hmdMap.Disable();
            }
            if (debugMode)
            {
                Debug.Log($"[PlayerController] HVR HMD action map restored (enabled={wasHvrHmdActionMapEnabledBeforeLock}).");
            }
        }

        hasHvrHmdActionMapSnapshot = false;
    }

    /// <summary>
    /// Debug-only dump of the character controller, controller transforms and joint hands, showing
    /// which parts follow the movement flags. Null components are printed as NULL or empty instead
    /// of throwing.
    /// </summary>
    private void LogVRHandTrackingState(string caller)
    {
        if (hvrPlayerController == null)
        {
            Debug.LogWarning($"[PlayerController][{caller}] hvrPlayerController is NULL");
            return;
        }

        var cc = hvrPlayerController.GetComponent<CharacterController>();
        Debug.Log($"[PlayerController][{caller}] CC.enabled={cc?.enabled}, " +
            $"MovementEnabled={hvrPlayerController.MovementEnabled}, " +
            $"RotationEnabled={hvrPlayerController.RotationEnabled}");

        var leftCtrl = hvrPlayerController.LeftControllerTransform;
        var rightCtrl = hvrPlayerController.RightControllerTransform;
        Debug.Log($"[PlayerController][{caller}] LeftCtrl={leftCtrl?.name ?? "NULL"} pos={leftCtrl?.position}, " +
            $"RightCtrl={rightCtrl?.name ?? "NULL"} pos={rightCtrl?.position}");

        var leftHand = hvrPlayerController.LeftJointHand;
        var rightHand = hvrPlayerController.RightJointHand;
        if (leftHand != null)
        {
            Debug.Log($"[PlayerController][{caller}] LeftHand: rb.isKinematic={leftHand.RigidBody?.isKinematic}, " +
                $"target={leftHand.Target?.name ?? "NULL"}, targetPos={leftHand.Target?.position}, " +
                $"handPos={leftHand.transform.position}");
        }
        if (rightHand != null)
        {
            Debug.Log($"[PlayerController][{caller}] RightHand: rb.isKinematic={rightHand.RigidBody?.isKinematic}, " +
                $"target={rightHand.Target?.name ?? "NULL"}, targetPos={rightHand.Target?.position}, " +
                $"handPos={rightHand.transform.position}");
        }
    }

    /// <summary>
    /// Backward compatible wrapper.
    /// </summary>
    [System.Obsolete("Use ApplyDivinationStateMovementPolicy(...) instead.")]
    public void EnterDivinationMode()
    {
        // Old divination behaviour: movement locked, camera tracking off and frozen, no forced
        // view.
        ApplyDivinationStateMovementPolicy(
            true,
            false,
            null,
            Vector3.zero,
            Vector3.zero);
    }

    /// <summary>
    /// Backward compatible wrapper.
    /// </summary>
    [System.Obsolete("Use ClearStateMovementPolicy() instead.")]
    public void ExitDivinationMode()
    {
        ClearStateMovementPolicy();
    }

    /// <summary>
    /// Applies the forced view to the camera as a world pose. A transform wins over the explicit
    /// values. The world pose before the change is saved first, so RestoreForcedCameraViewIfNeeded
    /// can put it back.
    /// </summary>
    private void ApplyForcedCameraView(Transform forcedCameraTransform, Vector3 forcedCameraPosition, Vector3 forcedCameraRotation)
    {
        if (playerCamera == null)
        {
            playerCamera = PlatformManager.Instance != null ? PlatformManager.Instance.ActiveCamera : Camera.main;
        }

        if (playerCamera == null)
        {
            Debug.LogWarning("[PlayerController] ApplyForcedCameraView skipped: playerCamera not found.");
            return;
        }

        // Saved before either branch, so an early return still leaves a valid before-pose, even
        // though restore ignores it until a view is applied.
        wasPlayerCameraCachedBeforeForcedView = true;
        playerCameraPositionBeforeForcedView = playerCamera.transform.position;
        playerCameraRotationBeforeForcedView = playerCamera.transform.rotation;

        if (forcedCameraTransform != null)
        {
            playerCamera.transform.SetPositionAndRotation(
                forcedCameraTransform.position,
                forcedCameraTransform.rotation);
        }
        else
        {
            // With no transform, a zero position plus a zero rotation means no forced view. The
            // applied flag stays false, and restore will not move the camera.
            if (forcedCameraPosition == Vector3.zero && forcedCameraRotation == Vector3.zero)
            {
                return;
            }

            // The rotation is Euler degrees. For example, (0, 90, 0) faces the camera along world
            // +X.
            playerCamera.transform.SetPositionAndRotation(
                forcedCameraPosition,
                Quaternion.Euler(forcedCameraRotation));
        }

        wasForcedCameraViewAppliedInLockMode = true;
    }

    /// <summary>
    /// Writes the saved world pose back once, then clears both flags, so further calls do nothing
    /// until a new view is applied.
    /// </summary>
    private void RestoreForcedCameraViewIfNeeded()
    {
        if (!wasForcedCameraViewAppliedInLockMode)
        {
            return;
        }

        if (playerCamera != null && wasPlayerCameraCachedBeforeForcedView)
        {
            playerCamera.transform.SetPositionAndRotation(
                playerCameraPositionBeforeForcedView,
                playerCameraRotationBeforeForcedView);
        }

        wasForcedCameraViewAppliedInLockMode = false;
        wasPlayerCameraCachedBeforeForcedView = false;
    }

    /// <summary>
    /// Same choice as ApplyForcedCameraView: a transform's rotation wins over the Euler values.
    /// </summary>
    private Quaternion ResolveForcedCameraRotation(Transform forcedCameraTransform, Vector3 forcedCameraRotation)
    {
        if (forcedCameraTransform != null)
        {
            return forcedCameraTransform.rotation;
        }

        return Quaternion.Euler(forcedCameraRotation);
    }

    /// <summary>
    /// Saves the cursor mode and Windows controller flags, then stops movement and look and frees
    /// the cursor so a menu can be used. A second call while a pause lock is active does nothing.
    /// </summary>
    public void EnterWindowPauseLockMode()
    {
        if (windowPauseLockModeActive)
        {
            return;
        }

        wasCursorFreeModeBeforeWindowPause = isCursorFreeMode;

        if (windowsPlayerController != null)
        {
            wasMovementEnabledBeforeWindowPause = windowsPlayerController.movementEnabled;
            wasRotationEnabledBeforeWindowPause = windowsPlayerController.rotationEnabled;
            // Sets the movement field directly, and ExitWindowPauseLockMode writes the saved value
            // back the same way.
            windowsPlayerController.movementEnabled = false;
            windowsPlayerController.DisableCameraRotate();
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        windowPauseLockModeActive = true;
    }

    /// <summary>
    /// Puts back movement and rotation, then the cursor mode from before the pause. The final
    /// rotation is then set by SyncWindowsRotationWithCursorMode: off in cursor-free mode, on
    /// otherwise.
    /// </summary>
    public void ExitWindowPauseLockMode()
    {
        if (!windowPauseLockModeActive)
        {
            return;
        }

        if (windowsPlayerController != null)
        {
            windowsPlayerController.movementEnabled = wasMovementEnabledBeforeWindowPause;
            if (wasRotationEnabledBeforeWindowPause)
            {
                windowsPlayerController.EnableCameraRotate();
            }
            else
            {
                windowsPlayerController.DisableCameraRotate();
            }
        }

        // Goes through SetCursorFreeMode, so CursorFreeModeChanged is raised if the pause itself
        // had changed the tracked mode.
        SetCursorFreeMode(wasCursorFreeModeBeforeWindowPause);
        SyncWindowsRotationWithCursorMode();

        windowPauseLockModeActive = false;
    }

    /// <summary>
    /// Locks the cursor for a Windows movement lock, except in cursor-free mode, which is left
    /// alone.
    /// </summary>
    private void ForceLockCursorForWindows()
    {
        if (isCursorFreeMode)
            return;

        // In Intro the cursor is locked directly, so no rotation setting is touched and no cursor
        // event is raised.
        if (currentState is IntroState)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            return;
        }

        // Outside Intro this is a normal exit from cursor-free mode.
        SetCursorFreeMode(false);
    }

    /// <summary>
    /// VR counterpart of the Windows pause lock, sharing the same active flag and saved fields. It
    /// stops locomotion and switches off the teleporter, while rotation is saved but left
    /// unchanged.
    /// </summary>
    public void EnterVRPauseLockMode()
    {
        if (windowPauseLockModeActive)
        {
            return;
        }

        if (hvrPlayerController != null)
        {
            wasMovementEnabledBeforeWindowPause = hvrPlayerController.MovementEnabled;
            wasRotationEnabledBeforeWindowPause = hvrPlayerController.RotationEnabled;
            hvrPlayerController.MovementEnabled = false;
        }

        if (hvrTeleporter != null)
        {
            hvrTeleporter.Disable();
            hvrTeleporter.enabled = false;
        }

        windowPauseLockModeActive = true;
    }

    public void ExitVRPauseLockMode()
    {
        if (!windowPauseLockModeActive)
        {
            return;
        }

        if (hvrPlayerController != null)
        {
            // Only movement is written back; the saved rotation value is not applied here.
            hvrPlayerController.MovementEnabled = wasMovementEnabledBeforeWindowPause;
        }

        if (hvrTeleporter != null)
        {
            hvrTeleporter.enabled = true;
            hvrTeleporter.Enable();
        }

        windowPauseLockModeActive = false;
    }

    /// <summary>
    /// UI 模式：解鎖游標並停用視角轉動。
    /// </summary>
    public void UnlockCursorForUI()
    {
        // Unlike ShowCursorOnly this makes no platform check, and it also records cursor-free mode
        // and disables Windows look rotation.
        SetCursorFreeMode(true);
    }

    /// <summary>
    /// 恢復閒置模式：鎖定游標並恢復視角轉動狀態。
    /// </summary>
    public void LockCursor()
    {
        // The rotation restored here follows the same rules as leaving cursor-free mode, including
        // keeping it off during Intro.
        SetCursorFreeMode(false);
    }

    /// <summary>
    /// 只解鎖游標顯示，不改變旋轉狀態。
    /// </summary>
    public void ShowCursorOnly()
    {
        // Changes only the cursor. isCursorFreeMode and rotation stay as they were, and it does
        // nothing outside Windows.
        if (!IsWindowsPlatform()) return;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// 只隱藏游標顯示，不改變旋轉狀態。
    /// </summary>
    public void HideCursorOnly()
    {
        if (!IsWindowsPlatform()) return;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// 依照目前模式同步 Windows 旋轉狀態。
    /// CursorFree 模式下鎖定旋轉；其他情況啟用旋轉。
    /// </summary>
    public void SyncWindowsRotationWithCursorMode()
    {
        // Makes rotation follow the tracked cursor mode, not any saved setting.
        if (!IsWindowsPlatform() || windowsPlayerController == null)
        {
            return;
        }

        if (isCursorFreeMode)
        {
            windowsPlayerController.DisableCameraRotate();
            return;
        }

        windowsPlayerController.EnableCameraRotate();
    }

    /// <summary>
    /// Central cursor-mode switch. Every call reapplies the cursor lock and rotation. The prior
    /// rotation is captured and the event raised only when the mode actually changes.
    /// </summary>
    private void SetCursorFreeMode(bool enabled)
    {
        // Compared before the field is written, so a repeated call with the same value re-applies
        // the settings silently.
        bool modeChanged = isCursorFreeMode != enabled;

        if (enabled)
        {
            // Capture rotation state BEFORE disabling so it can be restored on exit.
            if (modeChanged && windowsPlayerController != null)
            {
                wasRotationEnabledBeforeCursorFreeMode = windowsPlayerController.rotationEnabled;
            }
            if (windowsPlayerController != null)
            {
                windowsPlayerController.DisableCameraRotate();
            }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            if (windowsPlayerController != null)
            {
                // Intro 預設狀態為關閉滑鼠旋轉；退出游標自由模式在 Intro 時
                // 仍維持旋轉關閉，避免短暫打開視角。
                if (currentState is IntroState)
                {
                    windowsPlayerController.DisableCameraRotate();
                }
                else if (wasRotationEnabledBeforeCursorFreeMode)
                {
                    windowsPlayerController.EnableCameraRotate();
                }
                else
                {
                    windowsPlayerController.DisableCameraRotate();
                }
            }
            // Example: with rotation on, entering free mode saves true, turns rotation off and
            // frees the cursor. Leaving free mode outside Intro turns rotation back on and locks
            // and hides the cursor.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        isCursorFreeMode = enabled;

        // The event carries the new mode and fires only on a change.
        if (modeChanged)
        {
            GameEventManager.Invoke(GameEvent.CursorFreeModeChanged, new GameEventData(enabled));
        }
    }

    /// <summary>
    /// Teleport player to Transform target immediately
    /// </summary>
    public void TeleportToPosition(Transform targetTransform)
    {
        // Always faces the target's direction, and the success result is discarded.
        TeleportToPositionSystem(targetTransform, true);
    }

    /// <summary>
    /// Moves the player to the target. On Windows this goes through the Windows controller. In VR
    /// it uses the HVR teleporter if present, and otherwise moves this object directly. Returns
    /// false and logs an error when the target is null or no suitable component is assigned.
    /// </summary>
    public bool TeleportToPositionSystem(Transform targetTransform, bool faceDirection = true)
    {
        if (targetTransform == null)
        {
            Debug.LogError("[PlayerController] Teleport target is null");
            return false;
        }

        if (IsWindowsPlatform())
        {
            if (windowsPlayerController == null)
            {
                Debug.LogError("[PlayerController] Teleport failed: windowsPlayerController is null.");
                return false;
            }

            windowsPlayerController.TeleportTo(targetTransform.position, targetTransform.rotation);
            if (debugMode)
            {
                Debug.Log($"[PlayerController] Windows teleported to {targetTransform.position}");
            }
            return true;
        }

        if (hvrTeleporter != null)
        {
            // The teleporter receives a facing vector. A near-zero forward, under 0.01 in length,
            // is rebuilt from the rotation.
            var forward = targetTransform.forward;
            if (forward.sqrMagnitude < 0.0001f)
            {
                forward = targetTransform.rotation * Vector3.forward;
            }

            hvrTeleporter.Teleport(targetTransform.position, forward, faceDirection);
            if (debugMode)
            {
                Debug.Log($"[PlayerController] VR teleported via HVRTeleporter to {targetTransform.position}");
            }
            return true;
        }

        if (hvrPlayerController != null)
        {
            // A CharacterController that is enabled would reapply its own position over a direct
            // transform write, so it is switched off around the move. It is turned back on only if
            // it was on before.
            var characterController = hvrPlayerController.GetComponent<CharacterController>();
            var wasControllerEnabled = characterController != null && characterController.enabled;
            if (characterController != null && wasControllerEnabled)
            {
                characterController.enabled = false;
            }

            transform.position = targetTransform.position;
            // Only the target's yaw is copied, and this object's pitch and roll are kept.
            var targetRotation = transform.eulerAngles;
            targetRotation.y = targetTransform.eulerAngles.y;
            transform.eulerAngles = targetRotation;

            if (characterController != null && wasControllerEnabled)
            {
                characterController.enabled = true;
            }

            if (debugMode)
            {
                Debug.LogWarning($"[PlayerController] VR teleported via fallback (no HVRTeleporter) to {targetTransform.position}");
            }
            return true;
        }

        Debug.LogError("[PlayerController] Teleport failed: no VR teleporter/player controller available.");
        return false;
    }

    /// <summary>
    /// Same dispatch as TeleportToPositionSystem, but it takes a raw position and rotation, so it
    /// has no null target case. The VR reset coroutine uses it.
    /// </summary>
    public bool TeleportToPoseSystem(Vector3 position, Quaternion rotation, bool faceDirection = true)
    {
        if (IsWindowsPlatform())
        {
            if (windowsPlayerController == null)
            {
                Debug.LogError("[PlayerController] Teleport failed: windowsPlayerController is null.");
                return false;
            }

            windowsPlayerController.TeleportTo(position, rotation);
            if (debugMode)
            {
                Debug.Log($"[PlayerController] Windows teleported to {position}");
            }
            return true;
        }

        if (hvrTeleporter != null)
        {
            // The facing is the rotation's forward axis. If that were near zero, world forward is
            // used.
            var forward = rotation * Vector3.forward;
            if (forward.sqrMagnitude < 0.0001f)
            {
                forward = Vector3.forward;
            }

            hvrTeleporter.Teleport(position, forward, faceDirection);
            if (debugMode)
            {
                Debug.Log($"[PlayerController] VR teleported via HVRTeleporter to {position}");
            }
            return true;
        }

        if (hvrPlayerController != null)
        {
            var characterController = hvrPlayerController.GetComponent<CharacterController>();
            var wasControllerEnabled = characterController != null && characterController.enabled;
            if (characterController != null && wasControllerEnabled)
            {
                characterController.enabled = false;
            }

            transform.position = position;
            var targetRotation = transform.eulerAngles;
            // As in the transform version, only the yaw of the given rotation is applied.
            targetRotation.y = rotation.eulerAngles.y;
            transform.eulerAngles = targetRotation;

            if (characterController != null && wasControllerEnabled)
            {
                characterController.enabled = true;
            }

            if (debugMode)
            {
                Debug.LogWarning($"[PlayerController] VR teleported via fallback (no HVRTeleporter) to {position}");
            }
            return true;
        }

        Debug.LogError("[PlayerController] Teleport failed: no VR teleporter/player controller available.");
        return false;
    }

    /// <summary>
    /// Reports movementLockModeActive, which any movement lock policy or TeleportToAndLockMovement
    /// sets, not DivinationState alone.
    /// </summary>
    public bool IsInDivinationMode()
    {
        return movementLockModeActive;
    }

    /// <summary>
    /// True only the first time a given video is passed in, because HashSet.Add returns false for a
    /// duplicate. A null video always returns false.
    /// </summary>
    public bool TryMarkSkyboxApplied(YouTubeVideoSO videoSO)
    {
        if (videoSO == null)
        {
            return false;
        }

        return appliedSkyboxVideos.Add(videoSO);
    }

    /// <summary>
    /// A non-null material is applied directly. Null falls back first to the skybox cached at
    /// Start, then to normalSkyboxMaterial. If both are missing, the current skybox is left as it
    /// is.
    /// </summary>
    public void ChangeSkyboxMaterial(Material skyboxMaterial)
    {
        if (skyboxMaterial != null)
        {
            RenderSettings.skybox = skyboxMaterial;
            if (debugMode)
            {
                Debug.Log($"[PlayerController] Skybox changed to: {skyboxMaterial.name}");
            }
        }
        else if (originalSkyboxMaterial != null)
        {
            // Restore original skybox
            RenderSettings.skybox = originalSkyboxMaterial;
            if (debugMode)
            {
                Debug.Log($"[PlayerController] Skybox restored to original: {originalSkyboxMaterial.name}");
            }
        }
        else if (normalSkyboxMaterial != null)
        {
            // Fallback to normal skybox material
            RenderSettings.skybox = normalSkyboxMaterial;
            if (debugMode)
            {
                Debug.Log($"[PlayerController] Skybox restored to normal: {normalSkyboxMaterial.name}");
            }
        }
    }
}
