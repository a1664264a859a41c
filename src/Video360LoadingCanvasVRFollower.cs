/*
 * Keeps a world-space loading canvas in front of the headset camera without locking it rigidly to
 * the view. On each GameManager OnLateUpdate, Tick computes a center point ahead of the camera
 * that follows pitch only partly. It swings the canvas toward that point quickly when it drifts
 * past a threshold, or slowly when the head is nearly still, and then clamps it within a maximum
 * angle. When the canvas turns from inactive to active, it snaps straight to center.
 */
using UnityEngine;
using ELSALIA.Platform;

/// <summary>
/// VR 3D loading/progress canvas follow-center controller.
/// Attach this script to the WorldSpace Canvas root for the 360 video loading UI.
/// </summary>
public class Video360LoadingCanvasVRFollower : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    [Tooltip("World Space Canvas root to move. Defaults to this transform.")]
    private Transform followRoot;

    [SerializeField]
    [Tooltip("Optional explicit HMD camera. If empty, uses PlatformManager.ActiveCamera then Camera.main.")]
    private Camera targetCamera;

    [Header("Placement")]
    [SerializeField, Min(0.5f)]
    private float distance = 1.4f;
    [SerializeField]
    private float verticalOffset = -0.12f;
    [SerializeField, Range(0f, 1f)]
    private float pitchFollowFactor = 0.35f;
    [SerializeField]
    private Vector3 rotationOffsetEuler = Vector3.zero;

    [Header("Tracking")]
    [SerializeField, Min(0f)]
    private float followThreshold = 10f;
    [SerializeField, Min(0f)]
    private float maxViewAngle = 22f;
    [SerializeField, Min(0f)]
    private float followSpeed = 8f;
    [SerializeField, Min(0f)]
    private float recenterSpeed = 2f;
    /// <summary>
    /// Head turn rate in degrees per second at or below which slow recentering is allowed.
    /// </summary>
    [SerializeField, Min(0f)]
    private float angularVelocityThreshold = 25f;

    [Header("Debug")]
    [SerializeField]
    private bool debugMode = false;
    private GameManager gameManager;
    private Transform cameraTransform;
    /// <summary>
    /// Camera rotation from the previous tick, used to derive angular velocity;
    /// hasPreviousCameraRotation marks it as valid.
    /// </summary>
    private Quaternion previousCameraRotation;
    private bool hasPreviousCameraRotation;
    /// <summary>
    /// Lets Tick spot an inactive-to-active change and snap to center.
    /// </summary>
    private bool wasFollowRootActive;

    private Transform FollowTarget => followRoot != null ? followRoot : transform;

    private void OnEnable()
    {
        // Uses Unity's null check and creates the manager when none exists, so Tick has an event
        // to subscribe to.
        gameManager = Singleton<GameManager>.Instance != null ? Singleton<GameManager>.Instance : GameManager.EnsureInstance();
        if (gameManager != null)
        {
            gameManager.OnLateUpdate += Tick;
        }

        // If the canvas is already visible when enabled, it starts centered.
        wasFollowRootActive = IsFollowRootActive();
        ResolveCamera();
        ResetRotationTracking();
        if (wasFollowRootActive)
        {
            SnapToCenter();
        }
    }

    private void OnDisable()
    {
        if (gameManager != null)
        {
            gameManager.OnLateUpdate -= Tick;
        }
    }

    [ContextMenu("Snap To Camera Center")]
    public void SnapToCenter()
    {
        if (!ResolveCamera())
        {
            return;
        }

        Vector3 center = GetCenterVector();
        FollowTarget.position = cameraTransform.position + center;
        FollowTarget.rotation = GetFacingRotation();
        previousCameraRotation = cameraTransform.rotation;
        hasPreviousCameraRotation = true;
    }

    private void Tick()
    {
        if (!ResolveCamera())
        {
            return;
        }

        if (!IsFollowRootActive())
        {
            wasFollowRootActive = false;
            previousCameraRotation = cameraTransform.rotation;
            hasPreviousCameraRotation = true;
            return;
        }

        if (!wasFollowRootActive)
        {
            SnapToCenter();
            wasFollowRootActive = true;
            return;
        }

        // Unscaled time keeps tracking going while Time.timeScale is 0. The floor avoids dividing
        // by zero in the angular velocity.
        float dt = Mathf.Max(Time.unscaledDeltaTime, 0.0001f);
        float cameraAngularVelocity = GetCameraAngularVelocity(dt);

        Vector3 centerVector = GetCenterVector();
        Vector3 center = centerVector.normalized;
        // This local hides the field. It is the length of the center vector including the vertical
        // offset, so it can differ slightly from the configured distance.
        float distance = centerVector.magnitude;
        Vector3 currentVector = FollowTarget.position - cameraTransform.position;
        // If the canvas sits on the camera, normalizing would give zero, so the center vector is
        // used instead.
        if (currentVector.sqrMagnitude < 0.0001f)
        {
            currentVector = centerVector;
        }

        Vector3 current = currentVector.normalized;
        float offAngle = Vector3.Angle(center, current);

        bool shouldFollow = offAngle > followThreshold;
        // Recentering needs the head nearly still. Turning 1° in 0.02 s is 50°/s, above the
        // default 25, so the direction is held unless it is also past followThreshold.
        bool shouldRecenter = cameraAngularVelocity <= angularVelocityThreshold && offAngle > 0.05f;

        Vector3 desired = current;
        if (shouldFollow)
        {
            desired = DampDirection(current, center, followSpeed, dt);
        }
        else if (shouldRecenter)
        {
            desired = DampDirection(current, center, recenterSpeed, dt);
        }

        // With defaults, a canvas 30° off center follows. If damping leaves it 25° off, the clamp
        // pulls it to 22°.
        desired = ClampDirection(center, desired, maxViewAngle);
        FollowTarget.position = cameraTransform.position + desired * distance;
        FollowTarget.rotation = GetFacingRotation();

        if (debugMode)
        {
            Debug.DrawRay(cameraTransform.position, center * distance, Color.cyan);
            Debug.DrawRay(cameraTransform.position, desired * distance, Color.yellow);
        }
    }

    private bool ResolveCamera()
    {
        if (targetCamera != null)
        {
            cameraTransform = targetCamera.transform;
            return true;
        }

        if (Singleton<PlatformManager>.Instance != null && Singleton<PlatformManager>.Instance.ActiveCamera != null)
        {
            targetCamera = Singleton<PlatformManager>.Instance.ActiveCamera;
            cameraTransform = targetCamera.transform;
            return true;
        }

        if (Camera.main != null)
        {
            targetCamera = Camera.main;
            cameraTransform = targetCamera.transform;
            return true;
        }

        cameraTransform = null;
        return false;
    }

    private Vector3 GetCenterVector()
    {
        Vector3 flatForward = Vector3.ProjectOnPlane(cameraTransform.forward, Vector3.up);
        if (flatForward.sqrMagnitude < 0.0001f)
        {
            // Looking straight up or down leaves no horizontal forward, so forward is projected
            // onto the plane of the camera's right axis instead.
            flatForward = Vector3.ProjectOnPlane(cameraTransform.forward, cameraTransform.right);
        }
        flatForward.Normalize();

        // With pitchFollowFactor 0.35 and the camera pitched 40° down, the center lands about 14°
        // below horizontal.
        Vector3 partialForward = Vector3.Slerp(flatForward, cameraTransform.forward, pitchFollowFactor);
        partialForward.Normalize();

        return partialForward * distance + cameraTransform.up * verticalOffset;
    }

    private Quaternion GetFacingRotation()
    {
        Vector3 toCanvas = FollowTarget.position - cameraTransform.position;
        if (toCanvas.sqrMagnitude < 0.0001f)
        {
            toCanvas = cameraTransform.forward;
        }

        return Quaternion.LookRotation(toCanvas.normalized, cameraTransform.up) * Quaternion.Euler(rotationOffsetEuler);
    }

    private float GetCameraAngularVelocity(float deltaTime)
    {
        float angularVelocity = 0f;
        if (hasPreviousCameraRotation)
        {
            // Quaternion.Angle gives degrees, so dividing by the frame time yields degrees per
            // second.
            angularVelocity = Quaternion.Angle(previousCameraRotation, cameraTransform.rotation) / deltaTime;
        }

        previousCameraRotation = cameraTransform.rotation;
        hasPreviousCameraRotation = true;
        return angularVelocity;
    }

    private static Vector3 DampDirection(Vector3 currentDirection, Vector3 targetDirection, float speed, float deltaTime)
    {
        if (speed <= 0f)
        {
            return targetDirection;
        }

        // Frame-rate independent easing. Speed 8 at dt 0.016 gives t = 1 − e^−0.128 ≈ 0.12 of the
        // remaining angle this frame; speed 2 gives about 0.03.
        float t = 1f - Mathf.Exp(-speed * deltaTime);
        return Vector3.Slerp(currentDirection, targetDirection, t).normalized;
    }

    private static Vector3 ClampDirection(Vector3 centerDirection, Vector3 candidateDirection, float maxAngle)
    {
        if (Vector3.Angle(centerDirection, candidateDirection) <= maxAngle)
        {
            return candidateDirection.normalized;
        }

        // Turns the center by at most maxAngle (converted to radians) toward the candidate. A zero
        // magnitude change keeps it a unit vector.
        return Vector3.RotateTowards(centerDirection, candidateDirection, maxAngle * Mathf.Deg2Rad, 0f).normalized;
    }

    private bool IsFollowRootActive()
    {
        Transform target = FollowTarget;
        return target != null && target.gameObject.activeInHierarchy;
    }

    private void ResetRotationTracking()
    {
        hasPreviousCameraRotation = false;
        previousCameraRotation = Quaternion.identity;
    }
}
