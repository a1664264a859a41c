using UnityEngine;

/// <summary>
/// Shows the stop-360-video dialog on a try-stop request and hides it on confirm, cancel or stop.
/// </summary>
public class ConfirmStopVideo360CanvasListener : MonoBehaviour
{
    /// <summary>
    /// 確認停止 360 影片對話框根物件，預設為 Canvas 本身
    /// Confirm Stop 360 Video dialog root GameObject, defaults to the Canvas itself
    /// </summary>
    [SerializeField] private GameObject confirmRoot;

    /// <summary>
    /// 訂閱事件
    /// Subscribe to events
    /// </summary>
    private void Awake()
    {
        // The subscriptions last for this component's life; if confirmRoot is unset, hiding
        // disables this object but it keeps listening, so it can show itself again.
        GameEventManager.AddListener(GameEvent.TryStopVideo360, OnTryStopVideo360);
        GameEventManager.AddListener(GameEvent.ConfirmStopVideo360, OnHide);
        GameEventManager.AddListener(GameEvent.CancelStopVideo360, OnHide);
        GameEventManager.AddListener(GameEvent.StopVideo360, OnHide);
    }

    /// <summary>
    /// 取消訂閱事件
    /// Unsubscribe events
    /// </summary>
    private void OnDestroy()
    {
        GameEventManager.RemoveListener(GameEvent.TryStopVideo360, OnTryStopVideo360);
        GameEventManager.RemoveListener(GameEvent.ConfirmStopVideo360, OnHide);
        GameEventManager.RemoveListener(GameEvent.CancelStopVideo360, OnHide);
        GameEventManager.RemoveListener(GameEvent.StopVideo360, OnHide);
    }

    /// <summary>
    /// 收到嘗試停止 360 影片事件，顯示對話框
    /// Received try stop 360 video event, show dialog
    /// </summary>
    private void OnTryStopVideo360(GameEventData _)
    {
        SetActive(true);
    }

    /// <summary>
    /// 收到確認、取消或停止事件，隱藏對話框
    /// Received confirm, cancel or stop event, hide dialog
    /// </summary>
    private void OnHide(GameEventData _)
    {
        SetActive(false);
    }

    /// <summary>
    /// 設定對話框啟用狀態
    /// Set dialog active state
    /// </summary>
    private void SetActive(bool active)
    {
        (confirmRoot != null ? confirmRoot : gameObject).SetActive(active);
    }
}
