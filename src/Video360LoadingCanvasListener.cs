using UnityEngine;

/// <summary>
/// Loading canvas visibility adapter.
/// It owns canvas activation only.
/// </summary>
public class Video360LoadingCanvasListener : MonoBehaviour
{
    [SerializeField]
    private GameObject loadingRoot;

    private void Awake()
    {
        GameEventManager.AddListener(GameEvent.Video360LoadingStart, OnLoadingStart);
        GameEventManager.AddListener(GameEvent.Video360LoadingEnd, OnLoadingEnd);
        GameEventManager.AddListener(GameEvent.Video360LoadingTimeout, OnLoadingTimeout);
        // Stopping the video also hides the panel, so it cannot stay on screen after a stop.
        GameEventManager.AddListener(GameEvent.StopVideo360, OnStopVideo360);
    }

    private void OnDestroy()
    {
        GameEventManager.RemoveListener(GameEvent.Video360LoadingStart, OnLoadingStart);
        GameEventManager.RemoveListener(GameEvent.Video360LoadingEnd, OnLoadingEnd);
        GameEventManager.RemoveListener(GameEvent.Video360LoadingTimeout, OnLoadingTimeout);
        GameEventManager.RemoveListener(GameEvent.StopVideo360, OnStopVideo360);
    }

    private void OnLoadingStart(GameEventData _) => SetVisible(true);
    private void OnLoadingEnd(GameEventData _) => SetVisible(false);
    private void OnLoadingTimeout(GameEventData _) => SetVisible(false);
    private void OnStopVideo360(GameEventData _) => SetVisible(false);

    /// <summary>
    /// Falls back to this object when loadingRoot is empty; the listeners stay subscribed while
    /// it is deactivated.
    /// </summary>
    private void SetVisible(bool visible)
    {
        (loadingRoot != null ? loadingRoot : gameObject).SetActive(visible);
    }
}
