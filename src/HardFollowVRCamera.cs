/*
 * Keeps an object placed in front of the VR camera at a set distance and vertical offset, turned
 * to face along the view. Tick runs once on enable and then on each GameManager late-update event
 * until disabled; each call resolves the camera, works out a follow direction, and sets position
 * and rotation.
 */
using UnityEngine;
using ELSALIA.Platform;

public class HardFollowVRCamera : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Target transform to move/rotate. Defaults to this transform.")]
    [SerializeField] private Transform followRoot;

    [Tooltip("Optional explicit HMD camera. If empty, uses PlatformManager.ActiveCamera then Camera.main.")]
    [SerializeField] private Camera targetCamera;

    [Header("Placement")]
    [SerializeField, Min(0.1f)] private float distance = 1.4f;
    [SerializeField] private float verticalOffset = -0.12f;
    [SerializeField] private bool followPitch;
    [SerializeField] private Vector3 rotationOffsetEuler;

    [Header("Axis Invert (Optional)")]
    [Tooltip("Mirror left/right tracking relative to camera local axes.")]
    [SerializeField] private bool invertHorizontal;
    [Tooltip("Mirror up/down tracking relative to camera local axes.")]
    [SerializeField] private bool invertVertical;

    private GameManager gameManager;
    private Transform cameraTransform;

    private Transform FollowTarget => followRoot != null ? followRoot : transform;

    private void OnEnable()
    {
        gameManager = Singleton<GameManager>.Instance != null ? Singleton<GameManager>.Instance : GameManager.EnsureInstance();
        if (gameManager != null)
        {
            gameManager.OnLateUpdate += Tick;
        }

        Tick();
    }

    private void OnDisable()
    {
        if (gameManager != null)
        {
            gameManager.OnLateUpdate -= Tick;
        }
    }

    private void Tick()
    {
        if (!ResolveCamera())
        {
            return;
        }

        Vector3 followForward = GetFollowForward();
        // Example: a camera at (0, 1.6, 0) looking level along +Z with the default values gives a
        // position of (0, 1.48, 1.4).
        FollowTarget.position = cameraTransform.position
                                + followForward * distance
                                + cameraTransform.up * verticalOffset;

        Vector3 toCamera = FollowTarget.position - cameraTransform.position;
        if (toCamera.sqrMagnitude < 0.0001f)
        {
            toCamera = cameraTransform.forward;
        }

        // toCamera points from the camera to the object, so the object's forward axis points away
        // from the viewer; rotationOffsetEuler is applied afterwards, in the object's own axes.
        FollowTarget.rotation = Quaternion.LookRotation(toCamera.normalized, cameraTransform.up) * Quaternion.Euler(rotationOffsetEuler);
    }

    private Vector3 GetFollowForward()
    {
        Vector3 followForward;

        if (followPitch)
        {
            followForward = cameraTransform.forward.normalized;
        }
        else
        {
            // Without pitch following, only the yaw of the gaze is kept. When looking straight up
            // or down this projection is nearly zero, so the fallback projection keeps a usable
            // direction.
            Vector3 horizontalForward = Vector3.ProjectOnPlane(cameraTransform.forward, Vector3.up);
            if (horizontalForward.sqrMagnitude < 0.0001f)
            {
                horizontalForward = Vector3.ProjectOnPlane(cameraTransform.forward, cameraTransform.right);
            }

            followForward = horizontalForward.normalized;
        }

        if (!invertHorizontal && !invertVertical)
        {
            return followForward;
        }

        // Inversion happens in camera axes. With the camera pitched up 30°, the level forward in
        // camera space is (0, -0.5, 0.87); invertVertical makes it (0, 0.5, 0.87), which is 60°
        // above horizontal in world space.
        Vector3 localForward = cameraTransform.InverseTransformDirection(followForward);
        if (invertHorizontal)
        {
            localForward.x = -localForward.x;
        }

        if (invertVertical)
        {
            localForward.y = -localForward.y;
        }

        Vector3 worldForward = cameraTransform.TransformDirection(localForward);
        return worldForward.sqrMagnitude > 0.0001f ? worldForward.normalized : followForward;
    }

    private bool ResolveCamera()
    {
        // Lookup order is the assigned camera, then PlatformManager.ActiveCamera, then
        // Camera.main. A camera that is found is stored in targetCamera and used on later frames
        // until Unity reports it destroyed.
        if (targetCamera != null)
        {
            cameraTransform = targetCamera.transform;
            return true;
        }

        PlatformManager pm = PlatformManager.Instance;
        if (pm != null && pm.ActiveCamera != null)
        {
            targetCamera = pm.ActiveCamera;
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
}
