/*
 * Base class for player states attached as Unity components. A controller calls Enter with itself,
 * then UpdateState every frame, then Exit before switching away. Enter stores the controller. The
 * protected helpers forward movement, camera and cursor requests to it, so a subclass picks a
 * movement policy without reaching into the controller directly.
 */
using UnityEngine;

/// <summary>
/// Player 狀態的抽象介面（所有狀態子類別需實作此）
/// </summary>
public abstract class IPlayerState : MonoBehaviour
{
    /// <summary>
    /// Assigned only by Enter, so an override of Enter must call base.Enter first. Until then this
    /// is null and every helper below does nothing.
    /// </summary>
    protected PlayerController player;

    /// <summary>
    /// 每幀調用的狀態更新邏輯
    /// </summary>
    public abstract void UpdateState();

    /// <summary>
    /// 離開該狀態時的清理
    /// </summary>
    public abstract void Exit(PlayerController player);

    /// <summary>
    /// 進入該狀態時的初始化
    /// </summary>
    public virtual void Enter(PlayerController player)
    {
        this.player = player;
    }

    /// <summary>
    /// 移動策略：自由移動
    /// </summary>
    protected void EnablePlayerMovement()
    {
        if (player != null)
        {
            // Movement is freed by clearing the state's policy; there is no separate enable call
            // on the controller.
            player.ClearStateMovementPolicy();
        }
    }

    /// <summary>
    /// 移動策略：完全上鎖（使用預設值）
    /// </summary>
    protected void DisablePlayerMovement()
    {
        if (player != null)
        {
            // Only camera tracking is set here; the forced-view options are left to the controller
            // method's own defaults.
            player.ApplyMovementLockPolicy(disableCameraTracking: true);
        }
    }

    /// <summary>
    /// 移動策略：完全上鎖（顯式指定相機行為）
    /// disableCameraTracking: 是否禁用頭部追蹤
    /// useForcedCameraView: 是否強制把相機指向特定物件（可選）
    /// forcedCameraTransform: 要強制看向的物件（if useForcedCameraView）
    /// forcedCameraPosition/Rotation: 直接設置相機位置/旋轉（if useForcedCameraView）
    /// </summary>
    protected void DisablePlayerMovement(
        bool disableCameraTracking,
        bool useForcedCameraView = false,
        Transform forcedCameraTransform = null,
        Vector3 forcedCameraPosition = default,
        Vector3 forcedCameraRotation = default
    )
    {
        if (player != null)
        {
            player.ApplyMovementLockPolicy(disableCameraTracking, useForcedCameraView,
                forcedCameraTransform, forcedCameraPosition, forcedCameraRotation);
        }
    }

    /// <summary>
    /// 移動策略：鎖移動但保留旋轉輸入
    /// </summary>
    protected void DisablePlayerMovementKeepRotation()
    {
        if (player != null)
        {
            // Uses the same controller policy that the 360 video state applies, which locks
            // movement but keeps rotation input.
            player.ApplyVideoStateMovementPolicy();
        }
    }

    protected void UnlockCursorForUI()
    {
        if (player != null)
        {
            player.UnlockCursorForUI();
        }
    }

    protected void LockCursor()
    {
        if (player != null)
        {
            player.LockCursor();
        }
    }
}
