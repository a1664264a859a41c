/*
 * Nudges a transform left along local X and back, then pauses and repeats forever, through a
 * DOTween sequence. The start pose is captured in Awake. OnEnable restores it and rebuilds the
 * loop, and OnDisable kills the loop and restores the pose. The nudge distance switches to
 * worldSpaceBounceDistance when the nearest parent Canvas renders in world space.
 */
using DG.Tweening;
using UnityEngine;

public class Hint360BounceAnimator : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform animatedTarget;
    
    [Header("Motion")]
    [SerializeField] private float bounceDistance = 14f;
    [SerializeField] private float worldSpaceBounceDistance = 0.02f;
    [SerializeField] private float moveToLeftDuration = 0.8f;
    [SerializeField] private float moveBackDuration = 0.8f;
    [SerializeField] private Ease moveToLeftEase = Ease.InOutSine;
    [SerializeField] private Ease moveBackEase = Ease.InOutSine;
    [SerializeField] private float loopDelay = 0.6f;

    private Sequence sequence;
    private Vector3 initialLocalPosition;

    private Transform AnimatedTarget
    {
        get
        {
            return animatedTarget != null ? animatedTarget : transform;
        }
    }

    private void Awake()
    {
        initialLocalPosition = AnimatedTarget.localPosition;
    }

    private void OnEnable()
    {
        RestoreInitialPose();
        PlayLoop();
    }

    private void OnDisable()
    {
        KillTween();
        RestoreInitialPose();
    }

    private void PlayLoop()
    {
        KillTween();

        // The distance is chosen once per PlayLoop, so a change in the canvas render mode only
        // takes effect on the next enable.
        float targetBounceDistance = GetEffectiveBounceDistance();
        float toLeftDuration = Mathf.Max(0.05f, moveToLeftDuration);
        float backDuration = Mathf.Max(0.05f, moveBackDuration);

        // Always runs on unscaled time, so the hint keeps moving even when Time.timeScale is 0.
        sequence = DOTween.Sequence()
            .SetUpdate(true)
            .SetLink(gameObject);

        // Only X is tweened. For example, a start x of 100 with distance 14 moves to 86 and then
        // back to 100.
        sequence.Append(
            AnimatedTarget
                .DOLocalMoveX(initialLocalPosition.x - targetBounceDistance, toLeftDuration)
                .SetEase(moveToLeftEase)
        );

        sequence.Append(
            AnimatedTarget
                .DOLocalMoveX(initialLocalPosition.x, backDuration)
                .SetEase(moveBackEase)
        );

        if (loopDelay > 0f)
            sequence.AppendInterval(loopDelay);

        sequence.SetLoops(-1, LoopType.Restart);
    }

    private float GetEffectiveBounceDistance()
    {
        // GetComponentInParent also checks this GameObject itself. Without any Canvas, the default
        // bounceDistance is used.
        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null && canvas.renderMode == RenderMode.WorldSpace)
            return worldSpaceBounceDistance;

        return bounceDistance;
    }

    private void KillTween()
    {
        if (sequence != null)
        {
            // Kill(false) leaves the target where it stopped; OnDisable relies on
            // RestoreInitialPose afterwards.
            sequence.Kill(false);
            sequence = null;
        }
    }

    private void RestoreInitialPose()
    {
        AnimatedTarget.localPosition = initialLocalPosition;
    }
}
