/*
 * Default in-game state. Enter hides the 360 video player and its canvas, switches to the normal
 * camera layer and clears the video flag. It then applies the movement policy chosen in the
 * Inspector, resyncs the cursor input mode and resumes environment audio. UpdateState and Exit do
 * nothing beyond logging.
 */
using UnityEngine;

/// <summary>
/// Player 的一般狀態
/// </summary>
public class NormalState : IPlayerState
{
    /// <summary>
    /// Each value maps to one base-class movement helper in ApplyMovementPolicy.
    /// </summary>
    public enum NormalMovementPolicy
    {
        FreeMove,
        LockMoveKeepRotation,
        LockMoveAndRotation,
    }

    [SerializeField]
    [Tooltip("NormalState 進入時的移動策略。")]
    private NormalMovementPolicy movementPolicy = NormalMovementPolicy.FreeMove;

    public override void Enter(PlayerController player)
    {
        base.Enter(player);

        GameEventManager.Invoke(GameEvent.PlayerStateChangeToNormal);
        player.youtubePlayer.gameObject.SetActive(false);
        player.youtubePlayerCanvas.SetActive(false);
        player.ChangeCameraLayer(player.normalLayer);
        player.isPlaying360Video = false;

        ApplyMovementPolicy();

        // 正常遊戲狀態需同步到“鎖定”還是“自由”輸入模式。
        if (player.IsCursorFreeMode)
        {
            player.EnterCursorFreeMode();
        }
        // Runs whatever the cursor mode is, and after the optional switch to free mode, so
        // rotation matches the mode now in effect.
        player.SyncWindowsRotationWithCursorMode();

        player.PlayEnvironmentAudio();
        Debug.Log($"[PlayerState] Entered Normal state (movementPolicy={movementPolicy})");
    }

    public override void UpdateState()
    {
    }

    public override void Exit(PlayerController player)
    {
        Debug.Log($"[PlayerState] Exited Normal state");
    }

    private void ApplyMovementPolicy()
    {
        switch (movementPolicy)
        {
            case NormalMovementPolicy.FreeMove:
                EnablePlayerMovement();
                break;
            case NormalMovementPolicy.LockMoveKeepRotation:
                DisablePlayerMovementKeepRotation();
                break;
            case NormalMovementPolicy.LockMoveAndRotation:
                DisablePlayerMovement();
                break;
            // An out-of-range value, such as one cast from an integer, falls back to free
            // movement.
            default:
                EnablePlayerMovement();
                break;
        }
    }
}
