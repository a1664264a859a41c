using UnityEngine;
#if ENABLE_INPUT_SYSTEM
using UnityEngine.InputSystem;
#endif

namespace ELSALIA.Platform
{
    [RequireComponent(typeof(PlayerInput))]
    [RequireComponent(typeof(CharacterController))]
    public class WindowsPlayerController : MonoBehaviour
    {
        [Header("References")] [SerializeField, Tooltip("主相機引用（用於查找，Cinemachine 會自動跟隨 CinemachineCameraTarget）")]
        private Camera playerCamera;

        [Header("Cinemachine")] [Tooltip("Cinemachine Virtual Camera 跟隨的目標物件")]
        public GameObject CinemachineCameraTarget;

        [Header("Movement Settings")] [SerializeField]
        private float walkSpeed = 3.0f;

        [SerializeField] private float runSpeed = 6.0f;
        [SerializeField] private float speedChangeRate = 10.0f;
        [SerializeField] private float gravity = -15.0f;
        [SerializeField] private float groundCheckDistance = 0.1f;

        [Header("Look Settings")] [Tooltip("視角旋轉速度")] [SerializeField]
        private float rotationSpeed = 1.0f;

        [SerializeField] private bool invertY = false;

        [Tooltip("垂直視角最大仰角（度）")] public float TopClamp = 90.0f;

        [Tooltip("垂直視角最大俯角（度）")] public float BottomClamp = -90.0f;

        [Tooltip("禁用移動時，直接把 Pitch 套到主相機，避免部分場景 MainCamera 未跟隨 Cinemachine Target 的情況。")] [SerializeField]
        private bool applyDirectPitchToMainCameraWhenMovementDisabled = true;

        [Header("Control Settings")] [SerializeField]
        private bool lockCursorOnStart = true;

        [Tooltip("Cursor state owner. If null, it will be resolved at runtime.")] [SerializeField]
        private PlayerController playerController;

        [Header("Enable/Disable")] public bool movementEnabled = true;

        public bool rotationEnabled = true;

        // 輸入
        private Vector2 moveInput;
        private Vector2 lookInput;
        private bool sprintInput;
        private CharacterController characterController;

#if ENABLE_INPUT_SYSTEM
        private PlayerInput playerInput;
#endif

        // 相機
        private GameObject mainCamera;
        private Vector3 currentVelocity;
        private float currentSpeed;

        // 移動狀態
        private bool isGrounded;
        private float cinemachineTargetPitch;
        private float rotationVelocity;
        private const float threshold = 0.01f;
        private static bool _hasLoggedNullCameraTarget;

        private void OnEnable()
        {
            GameManager.EnsureInstance();
            GameEventManager.AddListener(GameEvent.MouseSensitivityChanged, OnMouseSensitivityChanged);
            GameEventManager.Invoke(GameEvent.MouseSensitivitySyncRequested);
        }

        private void OnDisable()
        {
            GameEventManager.RemoveListener(GameEvent.MouseSensitivityChanged, OnMouseSensitivityChanged);
        }

        private void Awake()
        {
            // 查找主相機
            if (mainCamera == null)
            {
                mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
            }
        }

        private void Start()
        {
            characterController = GetComponent<CharacterController>();
#if ENABLE_INPUT_SYSTEM
            playerInput = GetComponent<PlayerInput>();
#endif

#if ENABLE_INPUT_SYSTEM
            if (playerInput == null)
            {
                Debug.LogError("[WindowsPlayerController] PlayerInput component not found! Make sure Input System is installed.");
            }
#endif
            
            if (playerCamera == null)
            {
                playerCamera = Camera.main;
            }

            if (lockCursorOnStart && ResolvePlayerController() != null)
            {
                playerController.ExitCursorFreeMode();
            }
        }

        private void Update()
        {
            GroundedCheck();
            HandleMovement();
            HandleCursorToggle();
        }

        private void LateUpdate()
        {
            CameraRotation();
        }

#if ENABLE_INPUT_SYSTEM
        private bool IsCurrentDeviceMouse => playerInput != null && playerInput.currentControlScheme == "KeyboardMouse";

        public void OnMove(InputValue value)
        {
            if (movementEnabled)
                moveInput = value.Get<Vector2>();
            else
                moveInput = Vector2.zero;
        }

        public void OnLook(InputValue value)
        {
            if (rotationEnabled)
            {
                lookInput = value.Get<Vector2>();
            }
            else
            {
                lookInput = Vector2.zero;
            }
        }

        public void OnSprint(InputValue value)
        {
            sprintInput = value.isPressed;
        }
#else
// Legacy Input Manager 設為 None 時會走這條路線，Movement/Rotation 不可用。
#endif

        private void GroundedCheck()
        {
            // 地面檢測：以 CharacterController 上次 Move 是否觸地為準（球形檢測會碰到玩家自己的膠囊體）
            isGrounded = characterController.isGrounded;
        }

        private void HandleMovement()
        {
            if (!movementEnabled || characterController == null) return;

            // 計算目標速度
            float targetSpeed = moveInput == Vector2.zero ? 0.0f : (sprintInput ? runSpeed : walkSpeed);

            // 平滑過渡速度
            currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, Time.deltaTime * speedChangeRate);

            // 計算移動方向
            Vector3 inputDirection = Vector3.zero;

            if (moveInput.sqrMagnitude >= threshold)
            {
                // 根據角色朝向計算移動方向
                Vector3 forward = transform.forward;
                Vector3 right = transform.right;

                // 移除 Y 軸分量
                forward.y = 0;
                right.y = 0;
                forward.Normalize();
                right.Normalize();

                inputDirection = (forward * moveInput.y + right * moveInput.x).normalized;
            }

            // 計算移動向量
            Vector3 targetVelocity = inputDirection * currentSpeed;

            // 重力處理
            if (isGrounded && currentVelocity.y < 0)
            {
                currentVelocity.y = -2f; // 緊貼地面
            }
            else
            {
                currentVelocity.y += gravity * Time.deltaTime;
            }

            // 合併速度
            Vector3 horizontalVelocity = targetVelocity * Time.deltaTime;
            Vector3 verticalVelocity = new Vector3(0, currentVelocity.y, 0) * Time.deltaTime;

            // 移動角色
            characterController.Move(horizontalVelocity + verticalVelocity);
        }

        private void CameraRotation()
        {
            if (!rotationEnabled)
            {
                ApplyMainCameraPitchFallback();
                return;
            }

            // 使用設備判斷進行靈敏度自動調整
            float sensitivityMultiplier = 1f;

#if ENABLE_INPUT_SYSTEM
            bool isMouse = IsCurrentDeviceMouse;
            sensitivityMultiplier = isMouse ? 1f : Time.deltaTime;
#endif
            if (lookInput.sqrMagnitude >= threshold)
            {
                // 計算垂直旋轉
                float verticalInput = invertY ? lookInput.y : -lookInput.y;
                cinemachineTargetPitch += verticalInput * rotationSpeed * sensitivityMultiplier;
                cinemachineTargetPitch = ClampAngle(cinemachineTargetPitch, BottomClamp, TopClamp);

                // 計算水平旋轉 - 直接旋轉整個角色
                rotationVelocity = lookInput.x * rotationSpeed * sensitivityMultiplier;

                // 旋轉角色自身（水平方向）
                transform.Rotate(Vector3.up * rotationVelocity);

            }
            else
            {
                rotationVelocity = 0f;
            }

            // 更新 Cinemachine Camera Target 的垂直角度
            if (CinemachineCameraTarget != null)
            {
                CinemachineCameraTarget.transform.localRotation = Quaternion.Euler(cinemachineTargetPitch, 0f, 0f);
            }
            else if (!_hasLoggedNullCameraTarget)
            {
                _hasLoggedNullCameraTarget = true;
                Debug.LogWarning("[WindowsPlayerController] CinemachineCameraTarget 未指派，上下視角（Pitch）不會生效，請在 Inspector 中指定。");
            }

            // 某些場景的主相機不是跟隨 Cinemachine Target，而是依附在玩家或場景中。
            // 這種情況下若只旋轉 Cinemachine Target，視角內容不會真正改變。
            ApplyMainCameraPitchFallback();
        }

        private void ApplyMainCameraPitchFallback()
        {
            if (!applyDirectPitchToMainCameraWhenMovementDisabled)
            {
                return;
            }

            // 移動能力啟用時，主控依然由 Cinemachine（若存在）管理相機姿態。
            if (movementEnabled)
            {
                return;
            }

            if (playerCamera == null)
            {
                return;
            }

            playerCamera.transform.localRotation = Quaternion.Euler(cinemachineTargetPitch, 0f, 0f);
        }

        /// <summary>
        /// 角度限制器
        /// </summary>
        private static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360f) angle += 360f;
            if (angle > 360f) angle -= 360f;
            return Mathf.Clamp(angle, min, max);
        }

        private void HandleCursorToggle()
        {
            // ESC 改由 PlayerController 統一處理，避免狀態不同步。
        }

        /// <summary>
        /// 啟用移動能力
        /// </summary>
        public void EnableMovement()
        {
            movementEnabled = true;
            // 啟用碰撞
            if (characterController != null)
            {
                characterController.enabled = true;
            }
        }

        /// <summary>
        /// 禁用移動能力
        /// </summary>
        public void DisableMovement()
        {
            movementEnabled = false;
            moveInput = Vector2.zero;
            currentVelocity = Vector3.zero;
            currentSpeed = 0f;
        }

        /// <summary>
        /// 設置相機旋轉能力
        /// </summary>
        public void SetCameraRotationEnabled(bool enabled)
        {
            rotationEnabled = enabled;
            if (!enabled)
            {
                lookInput = Vector2.zero;
                rotationVelocity = 0f;
            }
        }

        /// <summary>
        /// 啟用相機旋轉
        /// </summary>
        public void EnableCameraRotate()
        {
            SetCameraRotationEnabled(true);
        }

        /// <summary>
        /// 禁用相機旋轉
        /// </summary>
        public void DisableCameraRotate()
        {
            SetCameraRotationEnabled(false);
        }

        /// <summary>
        /// 傳送到新位置（用於跨場景）
        /// </summary>
        public void TeleportTo(Vector3 position, Quaternion rotation)
        {
            if (characterController != null)
            {
                // 暫時禁用碰撞
                characterController.enabled = false;

                // 直接設置位置
                transform.position = position;

                // 設置相機角度（Y 軸旋轉，水平）
                Vector3 euler = rotation.eulerAngles;
                transform.rotation = Quaternion.Euler(0, euler.y, 0);

                // Pitch（X 軸旋轉）
                cinemachineTargetPitch = euler.x;
                if (cinemachineTargetPitch > 180f)
                {
                    cinemachineTargetPitch -= 360f;
                }

                if (CinemachineCameraTarget != null)
                {
                    CinemachineCameraTarget.transform.localRotation = Quaternion.Euler(cinemachineTargetPitch, 0f, 0f);
                }

                // 重置速度
                currentVelocity = Vector3.zero;
                currentSpeed = 0f;
                rotationVelocity = 0f;
                moveInput = Vector2.zero;
                lookInput = Vector2.zero;

                // 重新啟用碰撞
                characterController.enabled = true;

                Debug.Log($"[WindowsPlayerController] Teleported to {position}");
            }
        }

        /// <summary>
        /// 套用朝向（由 PlayerController 跨場景傳送時使用）
        /// </summary>
        public void ApplyLookRotation(Quaternion rotation)
        {
            Vector3 euler = rotation.eulerAngles;
            transform.rotation = Quaternion.Euler(0f, euler.y, 0f);

            cinemachineTargetPitch = euler.x;
            if (cinemachineTargetPitch > 180f)
            {
                cinemachineTargetPitch -= 360f;
            }

            cinemachineTargetPitch = ClampAngle(cinemachineTargetPitch, BottomClamp, TopClamp);

            if (CinemachineCameraTarget != null)
            {
                CinemachineCameraTarget.transform.localRotation = Quaternion.Euler(cinemachineTargetPitch, 0f, 0f);
            }

            ApplyMainCameraPitchFallback();
        }

        /// <summary>
        /// 取得目前朝向（由 PlayerController 暫存跨場景朝向）
        /// </summary>
        public Quaternion GetLookRotation()
        {
            float yaw = transform.eulerAngles.y;
            return Quaternion.Euler(cinemachineTargetPitch, yaw, 0f);
        }

        /// <summary>
        /// 切換滑鼠鎖定狀態
        /// </summary>
        public void ToggleCursorLock()
        {
            if (ResolvePlayerController() != null)
            {
                playerController.ToggleCursorFreeMode();
            }
        }

        /// <summary>
        /// 設置視角旋轉速度
        /// </summary>
        public void SetRotationSpeed(float speed)
        {
            rotationSpeed = Mathf.Clamp(speed, 0.2f, 6f);
        }

        private void OnMouseSensitivityChanged(GameEventData data)
        {
            if (data != null && data.TryGet(0, out float sensitivity))
            {
                SetRotationSpeed(sensitivity);
            }
        }

        /// <summary>
        /// 取得當前移動速度
        /// </summary>
        public float GetCurrentSpeed()
        {
            Vector3 moveVelocity = new Vector3(characterController.velocity.x, 0, characterController.velocity.z);
            return moveVelocity.magnitude;
        }

        private PlayerController ResolvePlayerController()
        {
#pragma warning disable CS0618
            if (playerController != null) return playerController;

            playerController = FindObjectOfType<PlayerController>();
            return playerController;
#pragma warning restore CS0618
        }
    }
}
