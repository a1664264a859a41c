/*
 * Runs scene-wide services as a persistent singleton. It raises OnUpdate and OnLateUpdate each
 * frame, polls internet reachability in Update and broadcasts a change, and owns the master
 * volume, which is applied to AudioListener, and the mouse sensitivity. All outside access goes
 * through GameEventManager: a set request is clamped and answered with the matching Changed event,
 * and a sync request replies with the current value. Listeners are added in OnEnable and removed
 * in OnDisable, so a disabled manager answers nothing.
 */
using System;
using UnityEngine;

/// <summary>
/// Scene-wide services: per-frame callbacks for components without their own Update, and the owner
/// of the master volume, the mouse sensitivity and the internet reachability. Each set request is
/// answered with the clamped new value, each sync request with the current one.
/// </summary>
public class GameManager : PersistentSingleton<GameManager>
{
    [SerializeField, Range(0f, 1f)] private float masterVolume = 1f;
    [SerializeField, Range(0.2f, 6f)] private float mouseSensitivity = 1f;

    private bool hasInternet;

    /// <summary>Raised every frame from Update.</summary>
    public event Action OnUpdate;

    /// <summary>Raised every frame from LateUpdate, after camera poses are written.</summary>
    public event Action OnLateUpdate;

    public float MasterVolume => masterVolume;

    /// <summary>
    /// Uses the singleton if it exists, else an instance in the scene, else creates one.
    /// </summary>
    public static GameManager EnsureInstance()
    {
        if (Instance != null)
        {
            return Instance;
        }

        GameManager existing = FindObjectOfType<GameManager>();
        if (existing != null)
        {
            return existing;
        }

        // AddComponent runs Awake at once on this new active object, so the component is
        // registered as Instance and made persistent before it is returned.
        return new GameObject("GameManager").AddComponent<GameManager>();
    }

    protected override void Awake()
    {
        base.Awake();
        // A duplicate has already been queued for destruction by Singleton.Awake, and stopping
        // here keeps it from touching the cached state or AudioListener.volume.
        if (Instance != this)
        {
            return;
        }

        // Seeding the cache here means the first Update raises InternetReachabilityChanged only if
        // reachability really differs from this start value.
        hasInternet = IsInternetReachable();
        AudioListener.volume = masterVolume;
    }

    private void OnEnable()
    {
        GameEventManager.AddListener(GameEvent.MasterVolumeSetRequested, OnMasterVolumeSetRequested);
        GameEventManager.AddListener(GameEvent.MasterVolumeSyncRequested, OnMasterVolumeSyncRequested);
        GameEventManager.AddListener(GameEvent.MouseSensitivitySetRequested, OnMouseSensitivitySetRequested);
        GameEventManager.AddListener(GameEvent.MouseSensitivitySyncRequested, OnMouseSensitivitySyncRequested);
        GameEventManager.AddListener(GameEvent.InternetReachabilitySyncRequested, OnInternetReachabilitySyncRequested);
    }

    private void OnDisable()
    {
        GameEventManager.RemoveListener(GameEvent.MasterVolumeSetRequested, OnMasterVolumeSetRequested);
        GameEventManager.RemoveListener(GameEvent.MasterVolumeSyncRequested, OnMasterVolumeSyncRequested);
        GameEventManager.RemoveListener(GameEvent.MouseSensitivitySetRequested, OnMouseSensitivitySetRequested);
        GameEventManager.RemoveListener(GameEvent.MouseSensitivitySyncRequested, OnMouseSensitivitySyncRequested);
        GameEventManager.RemoveListener(GameEvent.InternetReachabilitySyncRequested, OnInternetReachabilitySyncRequested);
    }

    private void Update()
    {
        // This is polled every frame, and only a flip between reachable and not reachable is
        // broadcast, not every frame's value.
        bool reachable = IsInternetReachable();
        if (reachable != hasInternet)
        {
            hasInternet = reachable;
            GameEventManager.Invoke(GameEvent.InternetReachabilityChanged, new GameEventData(hasInternet));
        }

        // Subscribers run after the reachability check, so a change in this frame has already been
        // broadcast when they run.
        OnUpdate?.Invoke();
    }

    private void LateUpdate()
    {
        OnLateUpdate?.Invoke();
    }

    private static bool IsInternetReachable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    private void OnMasterVolumeSetRequested(GameEventData data)
    {
        // A null payload, or one whose index 0 can't be read as a float, is ignored and gets no
        // reply.
        if (data != null && data.TryGet(0, out float volume))
        {
            // For example, 1.4 becomes 1 and -0.2 becomes 0 before it reaches AudioListener.
            masterVolume = Mathf.Clamp01(volume);
            AudioListener.volume = masterVolume;
            // Reusing the sync handler means every accepted set is answered with
            // MasterVolumeChanged carrying the clamped value.
            OnMasterVolumeSyncRequested(null);
        }
    }

    private void OnMasterVolumeSyncRequested(GameEventData _)
    {
        GameEventManager.Invoke(GameEvent.MasterVolumeChanged, new GameEventData(masterVolume));
    }

    private void OnMouseSensitivitySetRequested(GameEventData data)
    {
        if (data != null && data.TryGet(0, out float sensitivity))
        {
            // This matches the field's Range attribute; for example, 10 becomes 6 and 0.1 becomes
            // 0.2, and the reply then carries that value.
            mouseSensitivity = Mathf.Clamp(sensitivity, 0.2f, 6f);
            OnMouseSensitivitySyncRequested(null);
        }
    }

    private void OnMouseSensitivitySyncRequested(GameEventData _)
    {
        GameEventManager.Invoke(GameEvent.MouseSensitivityChanged, new GameEventData(mouseSensitivity));
    }

    private void OnInternetReachabilitySyncRequested(GameEventData _)
    {
        // The reply is the value cached by the last Update, not a fresh poll.
        GameEventManager.Invoke(GameEvent.InternetReachabilityChanged, new GameEventData(hasInternet));
    }
}
