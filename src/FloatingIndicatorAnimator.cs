/*
 * Loops a transform out along one local axis by floatDistance and back to its start pose, with an
 * optional pause, repeating forever through a DOTween sequence. The start pose is captured once in
 * Awake. OnEnable restores that pose and rebuilds the sequence. OnDisable kills the sequence and
 * restores the pose, so the object never stays stuck mid-float.
 */
using DG.Tweening;
using UnityEngine;

public class FloatingIndicatorAnimator : MonoBehaviour
{
    private enum FloatAxis
    {
        X,
        Y,
        Z
    }

    [Header("References")]
    [SerializeField] private Transform animatedTarget;

    [Header("Motion")]
    [SerializeField] private FloatAxis floatAxis = FloatAxis.Y;
    [SerializeField] private float floatDistance = 0.08f;
    [SerializeField] private float moveUpDuration = 0.8f;
    [SerializeField] private float moveDownDuration = 0.8f;
    [SerializeField] private Ease moveUpEase = Ease.InOutSine;
    [SerializeField] private Ease moveDownEase = Ease.InOutSine;
    [SerializeField] private float loopDelay;
    [SerializeField] private bool useUnscaledTime;

    private Sequence sequence;
    private Vector3 initialLocalPosition;

    private Transform AnimatedTarget
    {
        get
        {
            // With no target assigned in the inspector, this component's own transform is
            // animated.
            return animatedTarget != null ? animatedTarget : transform;
        }
    }

    private void Awake()
    {
        // Awake runs before the first OnEnable, so every enable and disable cycle returns to this
        // same pose rather than to one captured mid-tween.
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

        // Clamped to at least 0.05 seconds, so a zero or negative inspector value still gives a
        // 0.05 s move.
        float upDuration = Mathf.Max(0.05f, moveUpDuration);
        float downDuration = Mathf.Max(0.05f, moveDownDuration);

        // SetUpdate with true ignores Time.timeScale, so the float keeps running while the game is
        // paused. SetLink kills the sequence when this GameObject is destroyed.
        sequence = DOTween.Sequence()
            .SetUpdate(useUnscaledTime)
            .SetLink(gameObject);

        sequence.Append(
            AnimatedTarget
                .DOLocalMove(GetFloatingLocalPosition(), upDuration)
                .SetEase(moveUpEase)
        );

        sequence.Append(
            AnimatedTarget
                .DOLocalMove(initialLocalPosition, downDuration)
                .SetEase(moveDownEase)
        );

        if (loopDelay > 0f)
            sequence.AppendInterval(loopDelay);

        // A loop count of -1 means infinite. Restart jumps back to the sequence start, which
        // equals the end position, so there is no visible jump.
        sequence.SetLoops(-1, LoopType.Restart);
    }

    /// <summary>
    /// Offsets only the chosen axis. For example, a start of (0, 1, 0) on Y with 0.08 gives (0,
    /// 1.08, 0); a negative distance floats the opposite way.
    /// </summary>
    private Vector3 GetFloatingLocalPosition()
    {
        Vector3 floatedPosition = initialLocalPosition;

        switch (floatAxis)
        {
            case FloatAxis.X:
                floatedPosition.x += floatDistance;
                break;
            case FloatAxis.Y:
                floatedPosition.y += floatDistance;
                break;
            case FloatAxis.Z:
                floatedPosition.z += floatDistance;
                break;
        }

        return floatedPosition;
    }

    private void KillTween()
    {
        if (sequence != null)
        {
            // Kill(false) stops the tween without snapping it to its end value, so callers restore
            // the pose themselves.
            sequence.Kill(false);
            sequence = null;
        }
    }

    private void RestoreInitialPose()
    {
        AnimatedTarget.localPosition = initialLocalPosition;
    }
}
