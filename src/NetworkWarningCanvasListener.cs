using UnityEngine;

/// <summary>
/// Toggles a network warning UI when internet connectivity is lost/restored.
/// </summary>
public class NetworkWarningCanvasListener : MonoBehaviour
{
    [SerializeField]
    private GameObject warningRoot;

    private void Awake()
    {
        GameEventManager.AddListener(GameEvent.InternetReachabilityChanged, OnInternetReachabilityChanged);
        // Asks for the current reachability right after subscribing, so the warning is correct
        // from the start.
        GameEventManager.Invoke(GameEvent.InternetReachabilitySyncRequested);
    }

    private void OnDestroy()
    {
        GameEventManager.RemoveListener(GameEvent.InternetReachabilityChanged, OnInternetReachabilityChanged);
    }

    private void OnInternetReachabilityChanged(GameEventData data)
    {
        // Missing data or a missing first value counts as online, so the warning stays hidden.
        bool hasInternet = true;
        if (data != null)
        {
            data.TryGet(0, out hasInternet);
        }
        SetVisible(!hasInternet);
    }

    private void SetVisible(bool visible)
    {
        // With no warningRoot, this object itself is toggled, and hiding it does not unsubscribe
        // the listener.
        GameObject target = warningRoot != null ? warningRoot : gameObject;
        target.SetActive(visible);
    }
}
