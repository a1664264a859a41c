using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using ELSALIA.DivinationSystem;

/// <summary>
/// State when player is in divination system (reading cards)
/// </summary>
public class DivinationState : IPlayerState
{
    [Header("Divination System")]
    public DivinationSystem divinationSystem;
    /// <summary>
    /// Null whenever no skybox swap is queued.
    /// </summary>
    private CancellationTokenSource skyboxTransitionCts;
    
    public override void Enter(PlayerController player)
    {
        base.Enter(player);

        // Cancel any queued transition from a previous divination attempt.
        CancelPendingSkyboxTransition();
        
        // Apply the divination-state movement and camera policy
        if (divinationSystem != null)
        {
            player.ApplyDivinationStateMovementPolicy(
                divinationSystem.DisableCameraTracking,
                divinationSystem.UseForcedCameraView,
                divinationSystem.ForcedCameraTransform,
                divinationSystem.ForcedCameraPosition,
                divinationSystem.ForcedCameraRotation
            );
        }
        else
        {
            // Fallback to simple disable
            DisablePlayerMovement();
        }
        
        if (player.divinationSkyboxMaterial != null)
        {
            // Each entry gets its own source, so cancelling it in Exit or OnDestroy stops only
            // this entry's queued swap and never an earlier or later one.
            skyboxTransitionCts = new CancellationTokenSource();
            WaitChangeSkyBox(player.divinationSkyboxMaterial, player.divinationLayer, skyboxTransitionCts.Token).Forget();
        }

        Debug.Log("[PlayerState] Entered Divination state - movement policy applied");
    }

    private async UniTask WaitChangeSkyBox(Material skyboxMaterial, LayerMask layerMask, CancellationToken cancellationToken)
    {
        // Wait before swapping visuals so the teleport/camera transition has a chance to finish first.
        try
        {
            await UniTask.Delay(waitToTeleportMilliseconds, cancellationToken: cancellationToken);
        }
        catch (System.OperationCanceledException)
        {
            // A cancelled delay ends here without the exception escaping, which the
            // fire-and-forget call above could not handle.
            return;
        }

        // Bail out if the owner left divination or the player is gone before the delay expires.
        if (cancellationToken.IsCancellationRequested || player == null || player.CurrentState != this)
        {
            return;
        }

        player.ChangeSkyboxMaterial(skyboxMaterial);
        player.ChangeCameraLayer(layerMask);
    }

    /// <summary>
    /// The value is in milliseconds, so 1200 waits 1.2 s before the sky and layers change.
    /// </summary>
    public int waitToTeleportMilliseconds = 1200;

    public override void UpdateState()
    {

    }
    
    public override void Exit(PlayerController player)
    {
        CancelPendingSkyboxTransition();

        // Re-enable movement when leaving divination state
        EnablePlayerMovement();

        // Change skybox to normal sky
        if (player.normalSkyboxMaterial != null)
        {
            player.ChangeSkyboxMaterial(player.normalSkyboxMaterial);
        }
        
        Debug.Log("[PlayerState] Exited Divination state - Player movement enabled");
    }

    private void OnDestroy()
    {
        // Cancel any pending skybox swap before the component goes away.
        CancelPendingSkyboxTransition();
    }

    private void CancelPendingSkyboxTransition()
    {
        if (skyboxTransitionCts == null)
        {
            return;
        }

        // Cancel must come before Dispose, so the pending delay sees the request. Nulling the
        // field makes repeated calls no-ops.
        skyboxTransitionCts.Cancel();
        skyboxTransitionCts.Dispose();
        skyboxTransitionCts = null;
    }
    
}
