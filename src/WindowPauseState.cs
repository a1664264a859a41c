/*
 * Pause state. Enter chooses the Windows or VR pause lock by platform and opens the pause menu
 * through an event. Exit closes the menu first, then leaves the matching lock mode.
 */
using UnityEngine;

/// <summary>
/// Player 的暫停狀態
/// </summary>
public class WindowPauseState : IPlayerState
{
    public override void Enter(PlayerController player)
    {
        base.Enter(player);
        
        // 進入暫停模式
        if (player.IsWindowsPlatform())
        {
            // Windows 暫停
            player.EnterWindowPauseLockMode();
        }
        else
        {
            // VR 暫停
            player.EnterVRPauseLockMode();
        }
        
        GameEventManager.Invoke(GameEvent.OpenWindowPauseMenu);
        Debug.Log("[PlayerState] Entered WindowPause state");
    }
    
    public override void UpdateState()
    {
    }
    
    public override void Exit(PlayerController player)
    {
        GameEventManager.Invoke(GameEvent.CloseWindowPauseMenu);
        
        // 退出暫停模式
        if (player.IsWindowsPlatform())
        {
            // Uses the same platform check as Enter, so the exit call always pairs with the lock
            // mode that was entered.
            player.ExitWindowPauseLockMode();
        }
        else
        {
            player.ExitVRPauseLockMode();
        }
        
        Debug.Log("[PlayerState] Exited WindowPause state");
    }
}
