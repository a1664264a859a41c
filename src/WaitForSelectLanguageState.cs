/*
 * Holds the player in place while a language is chosen. Enter raises its state event, plays
 * environment audio and locks movement but keeps rotation, and Exit frees movement again.
 */
using UnityEngine;

public class WaitForSelectLanguageState : IPlayerState
{
    public override void Enter(PlayerController player)
    {
        base.Enter(player);

        GameEventManager.Invoke(GameEvent.PlayerStateChangeToWaitForSelectLanguage);
        player.PlayEnvironmentAudio();
        DisablePlayerMovementKeepRotation();
        Debug.Log($"[PlayerState] Entered WaitForSelectLanguage state");
    }

    public override void UpdateState()
    {
        // 在此狀態下不需要做任何事情
    }

    public override void Exit(PlayerController player)
    {
        EnablePlayerMovement();
        Debug.Log($"[PlayerState] Exited WaitForSelectLanguage state");
    }
}
