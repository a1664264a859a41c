/*
 * Drives a guide robot through a state machine. It waits at its start spot until the player camera
 * comes within a radius, flies to a point in front of the player and plays a welcome dialogue,
 * then keeps behind the player, and it can be sent to play zone dialogues requested from outside.
 * Update dispatches on the current state each frame, and the CurrentState setter runs the exit
 * hook and then the enter hook, which start or stop dialogues, hide the UI and teleport the robot
 * home. Flights and the return to follow position are async UniTask loops guarded by isMoving that
 * end once the state moves on. Dialogues run as async sequences tied to a cancellation token
 * source and a session counter, so a stopped sequence never changes newer state. Pause and resume
 * freeze the per-frame dispatch and later restore Idle or FollowingIdle.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using ELSALIA.Platform;

namespace ELSALIA.RobotGuideSystem
{
    /// <summary>
    /// 機器人導覽系統
    /// 管理機器人的狀態機、移動邏輯和對話觸發
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class RobotGuideSystem : MonoBehaviour
    {
        #region Singleton
        
        /// <summary>
        /// Set in Awake by the first robot to wake; any later copy destroys its own GameObject
        /// instead of replacing it.
        /// </summary>
        private static RobotGuideSystem instance;
        private DialogueKind activeDialogueKind;
        
        /// <summary>
        /// 全局實例，確保只有一個機器人系統
        /// </summary>
        public static RobotGuideSystem Instance => instance;
        
        /// <summary>
        /// The first instance keeps the slot; Destroy only takes effect at the end of the frame, so
        /// the return is what stops a duplicate from overwriting instance.
        /// </summary>
        private void Awake()
        {
            // Singleton 模式：確保只有一個實例
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }
        
        #endregion
        
        #region 狀態機

        /// <summary>
        /// Chooses what the end of a completed sequence does: Welcome moves to FollowingIdle, Zone
        /// moves to ReturningToFollow, and only Zone can mark a zone as played.
        /// </summary>
        private enum DialogueKind
        {
            Welcome,
            Zone
        }
        
        /// <summary>
        /// 機器人導覽狀態
        /// </summary>
        public enum RobotGuideState
        {
            /// <summary>
            /// Normal flow: Idle to FlyingToWelcomePlayer to PlayingWelcomeDialogue to
            /// FollowingIdle, which swaps with FollowingPlayer as the player moves; a zone trigger
            /// from any state leads to FlyingToDialogueZone, then PlayingZoneDialogue, then
            /// ReturningToFollow, then back to FollowingIdle.
            /// </summary>
            Idle,                    // 閒置狀態（初始位置等待玩家）
            FlyingToWelcomePlayer,   // 飛向玩家前方（Welcome）
            PlayingWelcomeDialogue,  // 播放歡迎對話（Welcome）
            FollowingPlayer,         // 跟隨玩家（移動中或跟隨中）
            FollowingIdle,           // 跟隨但閒置（面向玩家，跟隨距離範圍內）
            FlyingToDialogueZone,    // 飛向玩家前方（對話區域指定內容）
            PlayingZoneDialogue,     // 播放對話區域指定內容
            ReturningToFollow        // 恢復跟隨狀態
        }
        
        [SerializeField] private bool debugMode = false; // Debug 模式開關（Inspector 可見）
        /// <summary>
        /// Written only through the CurrentState setter, so every change runs the exit and enter
        /// hooks.
        /// </summary>
        private RobotGuideState currentState = RobotGuideState.Idle;
        /// <summary>
        /// Null whenever no sequence owns it; StopCurrentDialogue, the finally block of the current
        /// session and OnDestroy each dispose it and set it back to null.
        /// </summary>
        private CancellationTokenSource activeDialogueCancellationTokenSource = null; // 管理活動對話的取消
        /// <summary>
        /// StopCurrentDialogue bumps this, and a sequence only cleans up if its captured id still
        /// matches. Example: sequence 3 is playing, a zone trigger stops it and the id becomes 4,
        /// so sequence 3's finally sees 3 != 4 and leaves the UI and state alone.
        /// </summary>
        private int activeDialogueSessionId = 0; // 區分先前被取消與當前對話的 token 來源
        private bool isDialogueShowing = false; // 防止重複進入播放狀態
        /// <summary>
        /// Set by TriggerZoneDialogue and read when PlayingZoneDialogue is entered; these three
        /// keep their values after the dialogue ends.
        /// </summary>
        private DialogueData currentZoneDialogue; // 當前區域對話數據
        private DialogueZoneID currentZoneID; // 當前區域對話的 Zone ID
        private bool currentZoneShouldMarkPlayed = false; // 本次 Zone 對話是否應標記為已播放
        private RobotGuideState currentStateDisplay = RobotGuideState.Idle; // Inspector 間接顯示狀態
        
        /// <summary>
        /// 當前狀態（狀態機主要屬性）
        /// </summary>
        public RobotGuideState CurrentState
        {
            get => currentState;
            private set
            {
                // Assigning the same state is a no-op, so no hook runs twice. For example,
                // Initialize setting Idle while already Idle does not teleport.
                if (currentState != value)
                {
                    // The exit hook runs before the field changes, so it receives the old state.
                    // An enter hook may set CurrentState again (missing dialogue data does this);
                    // that nested change finishes before this setter returns.
                    OnStateExit(currentState);
                    currentState = value;
                    currentStateDisplay = value; // 同步用於 Inspector 顯示
                    OnStateEnter(currentState);
                }
            }
        }
        
        #endregion
        
        #region Inspector 引用
        
        /// <summary>
        /// 玩家視角 Transform（在 Start 中自動指派）
        /// 使用平台管理器的當前攝影機，無論桌面或 VR 都使用相同來源
        /// </summary>
        public Transform playerTransform;
        
        /// <summary>
        /// 閒置觸發半徑
        /// </summary>
        [Tooltip("Initial trigger radius")]
        [SerializeField] private float initialTriggerRadius = 3f;
        
        /// <summary>
        /// 歡迎對話數據
        /// </summary>
        [Tooltip("Welcome dialogue data")]
        [SerializeField] private DialogueData welcomeDialogueData;
        
        /// <summary>
        /// 對話句子之間的延遲時間（秒）
        /// </summary>
        [Tooltip("Delay between dialogue sentences")]
        [SerializeField] private float dialogueDelay = 0.5f;
        
        /// <summary>
        /// 是否啟用繞開玩家前方區域的優雅路徑規劃
        /// </summary>
        [Tooltip("Enable elegant pathfinding to avoid player front area when following")]
        [SerializeField] private bool enablePathfindingAroundPlayer = true;
        
        /// <summary>
        /// 繞開時的側面偏移距離（相對於跟隨距離的倍數）
        /// </summary>
        [Tooltip("Side offset distance when pathfinding around player (multiplier of followDistance)")]
        [SerializeField] private float pathfindingSideOffset = 0.8f;
        
        /// <summary>
        /// 玩家前方偏移量（用於顯示對話時的目標位置）
        /// X: 左右偏移，Z: 前後偏移
        /// 注意：Y 值會被忽略（強制設為 0），因為機器人模型已內建地面偏移
        /// </summary>
        [Tooltip("Offset from player when showing dialogue (relative to player forward direction). Y value is ignored (set to 0) as robot model already has ground offset.")]
        [SerializeField] private Vector3 playerFrontOffset = new Vector3(0f, 0f, 2f);

        #region Movement Profiles
        
        /// <summary>
        /// Picked once when FlyToPlayerFront starts, based on which flight state is current at that
        /// moment.
        /// </summary>
        [SerializeField] private FlyingMotionProfile flyingToWelcomeProfile = new FlyingMotionProfile();
        [SerializeField] private FlyingMotionProfile flyingToZoneProfile = new FlyingMotionProfile();
        /// <summary>
        /// Used by FollowingPlayer (distance, speed, rotation), by FollowingIdle (distance and
        /// followThreshold) and for the target of ReturnToFollowPosition.
        /// </summary>
        [SerializeField] private FollowMotionProfile followingProfile = new FollowMotionProfile { moveSpeed = 1.5f };
        /// <summary>
        /// Only rotateSpeed is read, while in FollowingIdle.
        /// </summary>
        [SerializeField] private StateMotionProfile followingIdleProfile = new StateMotionProfile { rotateSpeed = 2.5f };
        /// <summary>
        /// Governs both dialogue states. Its 2.8 m distance behind the player differs from the 2 m
        /// front offset used for flights, so the robot starts chasing as soon as a dialogue begins.
        /// </summary>
        [SerializeField] private FollowMotionProfile dialogueFollowProfile = new FollowMotionProfile { moveSpeed = 1.5f, followDistance = 2.8f };
        /// <summary>
        /// Only moveSpeed is read; it sets how long the return to the follow point takes.
        /// </summary>
        [SerializeField] private StateMotionProfile returningProfile = new StateMotionProfile();
        
        #endregion
        
        /// <summary>
        /// 用於機器人移動的 CharacterController
        /// </summary>
        [Tooltip("CharacterController used for robot movement")]
        [SerializeField] private CharacterController movementController;

        #endregion
        
        #region 私有變量
        
        /// <summary>
        /// 初始位置（場景中的初始位置）
        /// </summary>
        private Vector3 initialPosition;
        
        /// <summary>
        /// 是否正在移動（防止重複啟動移動）
        /// </summary>
        private bool isMoving = false;
        
        /// <summary>
        /// 對話期間是否正在追蹤跟隨目標
        /// </summary>
        private bool isFollowChasingTarget = false;
        /// <summary>
        /// Only UpdateState checks this flag; while set, no per-frame state logic runs.
        /// </summary>
        private bool isPaused; // 是否被系統暫停跟隨
        /// <summary>
        /// Read only by ResumeFollowing, which maps it to Idle or FollowingIdle.
        /// </summary>
        private RobotGuideState stateBeforePause; // 暫停前的狀態
        
        /// <summary>
        /// 機器人對話 UI 組件（於 Inspector 指定）
        /// </summary>
        [Tooltip("Robot dialogue UI component")]
        [SerializeField] private RobotDialogueUI dialogueUI;
        
        #endregion
        
        #region Unity 生命週期
        
        /// <summary>
        /// Initialize runs here rather than in Awake, so it comes after every object's Awake in the
        /// scene.
        /// </summary>
        private void Start()
        {
            Initialize();
        }
        
        /// <summary>
        /// One state dispatch per frame.
        /// </summary>
        private void Update()
        {
            UpdateState();
        }
        
        /// <summary>
        /// Cancels a sequence still awaiting text or delay, so it leaves its loop. The flight and
        /// return loops stop through their own destroy token.
        /// </summary>
        private void OnDestroy()
        {
            // 清理未完成的對話任務
            if (activeDialogueCancellationTokenSource != null)
            {
                // Cancel comes before Dispose so the awaiting sequence observes the cancellation.
                activeDialogueCancellationTokenSource.Cancel();
                activeDialogueCancellationTokenSource.Dispose();
                activeDialogueCancellationTokenSource = null;
            }
        }
        
        #endregion
        
        #region 初始化
        
        /// <summary>
        /// Setting Idle here does not run OnStateEnter, because the field already starts as Idle;
        /// the robot stays where it was placed, which is also the recorded initialPosition.
        /// </summary>
        private void Initialize()
        {
            // 初始化 playerTransform（使用平台管理器的當前攝影機）
            playerTransform = PlatformManager.Instance.ActiveCamera.transform;
            
            // 初始化 CharacterController 引用（優先使用指定值）
            if (movementController == null)
            {
                // Falls back to the component on this GameObject, which RequireComponent adds when
                // the script is attached in the editor.
                movementController = GetComponent<CharacterController>();
            }
            
            // 記錄初始位置
            initialPosition = transform.position;
            
            // 初始狀態設為 Idle（機器人待命，等待玩家靠近）
            CurrentState = RobotGuideState.Idle;
            
            // Debug 檢查
            if (debugMode)
            {
                Debug.Log($"[RobotGuideSystem] Initialized at position: {initialPosition}");
            }
        }

        #endregion

        #region 狀態更新

        /// <summary>
        /// 狀態機更新邏輯
        /// </summary>
        private void UpdateState()
        {
            // 如果暫停，不執行任何狀態更新
            if (isPaused) return;
            
            // Flight and return cases only launch their async loop while isMoving is false, so
            // each such state has at most one loop running. The dialogue and follow cases do one
            // step of work per frame.
            switch (CurrentState)
            {
                case RobotGuideState.Idle:
                    CheckInitialTrigger();
                    break;

                case RobotGuideState.FlyingToWelcomePlayer:
                    if (!isMoving)
                    {
                        // The loop sets isMoving before its first await, so the check on the next
                        // frame already sees it and does not start a second flight.
                        FlyToPlayerFront().Forget();
                    }
                    break;

                // Keeps the robot close to the player while the welcome sequence plays
                // asynchronously.
                case RobotGuideState.PlayingWelcomeDialogue:
                    FollowPlayerDuringDialogue();
                    break;

                case RobotGuideState.FollowingPlayer:
                    UpdateFollowingPlayer();
                    break;

                case RobotGuideState.FollowingIdle:
                    UpdateFollowingIdle();
                    break;

                case RobotGuideState.FlyingToDialogueZone:
                    if (!isMoving)
                    {
                        FlyToPlayerFront().Forget();
                    }
                    break;

                case RobotGuideState.PlayingZoneDialogue:
                    FollowPlayerDuringDialogue();
                    break;

                case RobotGuideState.ReturningToFollow:
                    if (!isMoving)
                    {
                        // Same guard as the flights: one return loop at a time.
                        ReturnToFollowPosition().Forget();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// 狀態進入處理
        /// </summary>
        private void OnStateEnter(RobotGuideState state)
        {
            if (debugMode)
            {
                Debug.Log($"[RobotGuideSystem] Entering state: {state}");
            }
            
            // Flight states have no enter work; Update starts their movement.
            switch (state)
            {
                case RobotGuideState.Idle:
                    // Moves the robot instantly, without CharacterController collision, back to
                    // where Initialize found it.
                    TeleportTo(initialPosition);
                    break;
                    
                case RobotGuideState.PlayingWelcomeDialogue:
                    // 開始播放歡迎對話（啟動對話序列）
                    if (welcomeDialogueData != null)
                    {
                        StartDialogueSequence(welcomeDialogueData.DialogueKeys, DialogueKind.Welcome);
                    }
                    else
                    {
                        Debug.LogWarning("[RobotGuideSystem] Welcome dialogue data is not assigned!");
                        // With no data the dialogue is skipped; the nested setter still runs the
                        // exit hook for PlayingWelcomeDialogue before entering FollowingIdle.
                        CurrentState = RobotGuideState.FollowingIdle;
                    }
                    break;

                case RobotGuideState.PlayingZoneDialogue:
                    // 開始播放區域對話
                    if (currentZoneDialogue != null)
                    {
                        // The zone id and the mark flag are the values captured when the zone was
                        // triggered, not when the robot arrived.
                        StartDialogueSequence(currentZoneDialogue.DialogueKeys, DialogueKind.Zone, currentZoneID, currentZoneShouldMarkPlayed);
                    }
                    else
                    {
                        Debug.LogWarning("[RobotGuideSystem] Zone dialogue data is null!");
                        // Null zone data sends the robot straight back toward its follow position.
                        CurrentState = RobotGuideState.ReturningToFollow;
                    }
                    break;
                    
                // FlyingToWelcomePlayer 與 FlyingToDialogueZone 由狀態機 Update 迴圈啟動移動
                // 此處不重複啟動，避免多次排隊導致行為不一致
            }
        }
        
        /// <summary>
        /// 狀態退出處理
        /// </summary>
        private void OnStateExit(RobotGuideState state)
        {
            if (debugMode)
            {
                Debug.Log($"[RobotGuideSystem] Exiting state: {state}");
            }
            
            switch (state)
            {
                // Leaving a dialogue state stops the sequence and bumps the session id, so that
                // sequence's finally cannot change the state a second time.
                case RobotGuideState.PlayingWelcomeDialogue:
                case RobotGuideState.PlayingZoneDialogue:
                    // 停止當前對話
                    StopCurrentDialogue();
                    // 隱藏 UI（統一由此處負責，避免多處呼叫造成競態）
                    if (dialogueUI != null) dialogueUI.HideCanvas();
                    break;
                
                // Hides any UI left over when a follow state is interrupted.
                case RobotGuideState.FollowingPlayer:
                case RobotGuideState.FollowingIdle:
                case RobotGuideState.ReturningToFollow:
                    // 如果離開這些狀態，也確保 UI 被隱藏（防止被中斷的殘留）
                    if (dialogueUI != null) dialogueUI.HideCanvas();
                    break;
            }
        }

        #endregion

        #region 狀態轉換邏輯
        
        /// <summary>
        /// 檢查初始觸發條件
        /// </summary>
        private void CheckInitialTrigger()
        {
            // Without a player reference the robot simply stays Idle.
            if (playerTransform == null) return;
            
            // Full 3D distance, so the camera's height above the robot counts. Example: radius 3,
            // 2.5 m apart horizontally and 1.6 m apart vertically gives about 2.97 m, which still
            // triggers.
            float distanceToPlayer = Vector3.Distance(transform.position, playerTransform.position);
            if (distanceToPlayer <= initialTriggerRadius)
            {
                // 觸發機器人飛向玩家前方
                CurrentState = RobotGuideState.FlyingToWelcomePlayer;
            }
        }
        
        /// <summary>
        /// 面向玩家方向（僅旋轉 Y 軸）
        /// </summary>
        private void LookAtPlayerYAxisOnly()
        {
            if (playerTransform == null) return;
            
            Vector3 lookDirection = playerTransform.position - transform.position;
            // Flattening the direction keeps the robot from pitching toward the camera's height.
            lookDirection.y = 0;
            
            // Skips turning when the player is almost straight above or below, where LookRotation
            // has no usable direction.
            if (lookDirection.magnitude > 0.1f)
            {
                Quaternion toRotation = Quaternion.LookRotation(lookDirection);
                Vector3 currentEulerAngles = transform.rotation.eulerAngles;
                Vector3 targetEulerAngles = toRotation.eulerAngles;
                // Only yaw is replaced; the current pitch and roll are kept.
                transform.rotation = Quaternion.Euler(
                    currentEulerAngles.x, 
                    targetEulerAngles.y, 
                    currentEulerAngles.z
                );
            }
        }
        
        /// <summary>
        /// 平滑地面向玩家方向（僅旋轉 Y 軸）
        /// </summary>
        private void LookAtPlayerYAxisOnlySmooth(float rotateSpeed)
        {
            if (playerTransform == null) return;
            
            Vector3 lookDirection = playerTransform.position - transform.position;
            lookDirection.y = 0;
            
            if (lookDirection.magnitude > 0.1f)
            {
                Quaternion toRotation = Quaternion.LookRotation(lookDirection);
                Vector3 currentEulerAngles = transform.rotation.eulerAngles;
                Vector3 targetEulerAngles = toRotation.eulerAngles;
                
                // 平滑插值 Y 軸旋轉
                float currentY = currentEulerAngles.y;
                float targetY = targetEulerAngles.y;
                // LerpAngle takes the shorter way across the 0/360 wrap and clamps t to 1.
                // Example: rotateSpeed 5 at 60 fps gives t ≈ 0.083, so each frame closes about 8%
                // of the remaining yaw, easing out as it nears the target.
                float smoothedY = Mathf.LerpAngle(currentY, targetY, rotateSpeed * Time.deltaTime);
                
                // 重新構建旋轉，只改變 Y 軸
                transform.rotation = Quaternion.Euler(
                    currentEulerAngles.x,
                    smoothedY,
                    currentEulerAngles.z
                );
            }
        }
        
        /// <summary>
        /// 計算修正後的目標位置（優雅的路徑規劃，繞開玩家前方）
        /// 採用簡單的推向側邊方式繞過玩家前方
        /// </summary>
        private Vector3 CalculatePathfindingTarget(Vector3 finalTarget, Vector3 playerCenter, 
            Vector3 playerForward, Vector3 playerRight, float currentFollowDistance)
        {
            // Returns the detour point when the robot is ahead of the player, so it goes around
            // the side instead of through the player's view; otherwise it returns finalTarget
            // unchanged. Callers pass a playerCenter with y = 0.
            if (!enablePathfindingAroundPlayer) 
                return finalTarget;
            
            Vector3 robotPos = transform.position;
            robotPos.y = 0; // 強制設置為地面高度
            
            Vector3 robotToPlayerCenter = robotPos - playerCenter;
            
            // Within 0.1 m of the player center the direction cannot be normalized reliably, so no
            // detour is taken.
            if (robotToPlayerCenter.magnitude < 0.1f) 
                return finalTarget; // 機器人太接近玩家中心，直接由當前位置移動
            
            // 檢查機器人是否在玩家前方
            float frontDot = Vector3.Dot(playerForward, robotToPlayerCenter.normalized);
            // A dot above 0.1 means the robot lies within about 84 degrees of the player's forward
            // direction.
            if (frontDot > 0.1f) // 機器人在玩家前方
            {
                // 依機器人位於玩家哪一側決定繞開方向
                Vector3 sideOffset = Vector3.Dot(playerRight, robotToPlayerCenter) > 0 
                    ? playerRight * (currentFollowDistance * pathfindingSideOffset)
                    : -playerRight * (currentFollowDistance * pathfindingSideOffset);
                
                Vector3 pathfindingPoint = playerCenter + sideOffset;
                pathfindingPoint.y = 0; // 確保 Y = 0
                
                float distToPathfindingPoint = Vector3.Distance(robotPos, pathfindingPoint);
                
                // 如果離繞開點太近，直接使用原本追逐點
                if (distToPathfindingPoint > 0.5f)
                {
                    return pathfindingPoint;
                }
            }
            
            return finalTarget;
        }
        
        #endregion
        
        #region 移動行為
        
        /// <summary>
        /// 持續飛向玩家前方（每幀重新計算目標位置）
        /// </summary>
        private async UniTask FlyToPlayerFront()
        {
            // Returns before setting isMoving, so Update will retry on every frame until a player
            // reference exists.
            if (playerTransform == null) return;
            
            isMoving = true;
            FlyingMotionProfile profile = CurrentState == RobotGuideState.FlyingToWelcomePlayer
                ? flyingToWelcomeProfile
                : flyingToZoneProfile;
            
            // The flight stops as soon as the state leaves both flight states.
            while (CurrentState == RobotGuideState.FlyingToWelcomePlayer || CurrentState == RobotGuideState.FlyingToDialogueZone)
            {
                // 核心邏輯：每幀重新計算目標位置（而非追逐固定點）
                Vector3 targetPosition = CalculatePlayerFrontPosition();
                
                // 檢查是否到達（與當前實時位置計算距離）
                float distanceToTarget = Vector3.Distance(
                    this.transform.position,
                    targetPosition
                );
                
                // Arrival is inclusive and measured in 3D against a target whose height is 0.
                if (distanceToTarget <= profile.arrivalThreshold)
                {
                    // 確認抵達，停止
                    LookAtPlayerYAxisOnly();
                    
                    // Cleared before the state change so the next flying or returning state can
                    // start its own loop.
                    isMoving = false;
                    
                    // 判斷目標點的抵達狀態
                    if (CurrentState == RobotGuideState.FlyingToWelcomePlayer)
                    {
                        // 歡迎對話：抵達後播放歡迎對話
                        CurrentState = RobotGuideState.PlayingWelcomeDialogue;
                        break;
                    }
                    else if (CurrentState == RobotGuideState.FlyingToDialogueZone)
                    {
                        // 區域對話：抵達後播放區域對話
                        CurrentState = RobotGuideState.PlayingZoneDialogue;
                        break;
                    }
                    break;
                }
                
                // 計算移動方向（實時）
                Vector3 moveDirection = (targetPosition - this.transform.position).normalized;
                
                // 直線移動（無避障）
                float moveDistance = profile.moveSpeed * Time.deltaTime;
                MoveByDelta(moveDirection * moveDistance);
                
                // 應用朝向 Y 軸
                LookAtPlayerYAxisOnlySmooth(profile.rotateSpeed);
                
                // 等待下一幀（物件銷毀時取消）
                await UniTask.Yield(this.GetCancellationTokenOnDestroy());
            }
            // Also reached when the state leaves the flight states mid-flight, so a later flight
            // or return can start.
            isMoving = false;
        }
        
        /// <summary>
        /// 跟隨玩家（每幀更新目標位置）
        /// 閒置時滑順減速，動態追逐目標位置
        /// </summary>
        private void UpdateFollowingPlayer()
        {
            if (playerTransform == null) return;
            
            Vector3 playerForward = playerTransform.forward;
            Vector3 playerRight = playerTransform.right;
            Vector3 playerCenter = playerTransform.position; // 玩家身體中心
            // Flattened so the target, the detour and the distance checks all work on the ground
            // plane.
            playerCenter.y = 0; // 強制 Y = 0，因為 height = 0
            
            // 計算目標位置（玩家身後）
            Vector3 targetPosition = playerCenter - playerForward * followingProfile.followDistance;
            targetPosition.y = 0; // 機器人必須在地面上（Y = 0）
            
            Vector3 robotPos = transform.position;
            robotPos.y = 0; // 強制設置為地面高度
            
            // 檢查是否足夠接近目標（使用閒置閾值判斷）
            float distToTargetXZ = Vector3.Distance(robotPos, targetPosition);
            // Hysteresis with FollowingIdle: following stops at or below arrivalThreshold (default
            // 0.05 m) and only starts again beyond followThreshold (default 1 m), so the robot
            // does not flicker between the two states.
            if (distToTargetXZ <= followingProfile.arrivalThreshold)
            {
                CurrentState = RobotGuideState.FollowingIdle;
                return;
            }
            
            // **優雅的路徑規劃 + 滑順追逐**
            // 如果啟用繞開功能，計算繞過點
            Vector3 pathfindingTarget = CalculatePathfindingTarget(
                targetPosition, playerCenter, playerForward, playerRight, followingProfile.followDistance);
            
            // **滑順追逐效果** - 接近目標時呈現逐漸減速的平滑動作
            // 使用 Lerp 根據移動速度進行平滑插值
            float moveSpeed = followingProfile.moveSpeed;
            Vector3 currentPos = transform.position;
            // Exponential approach. Example: moveSpeed 1.5 at 60 fps gives t = 0.025, so each
            // frame covers 2.5% of the remaining gap and the robot slows as it nears the target.
            // The target has y = 0, so the Lerp also pulls the robot's height toward 0.
            Vector3 newPosition = Vector3.Lerp(currentPos, pathfindingTarget, moveSpeed * Time.deltaTime);
            Vector3 moveDelta = newPosition - currentPos;
            
            // 應用移動
            MoveByDelta(moveDelta);
            
            // 持續面向玩家（Y 軸）
            LookAtPlayerYAxisOnlySmooth(followingProfile.rotateSpeed);
        }
        
        /// <summary>
        /// 跟隨但閒置狀態（已到達跟隨距離，停止動態追逐，只面向玩家）
        /// </summary>
        private void UpdateFollowingIdle()
        {
            if (playerTransform == null) return;
            
            Vector3 playerForward = playerTransform.forward;
            Vector3 playerPosition = playerTransform.position;
            playerPosition.y = 0; // 機器人必須在地面上（Y = 0）
            
            // 計算目標位置
            Vector3 targetPosition = playerPosition - playerForward * followingProfile.followDistance;
            targetPosition.y = 0; // 機器人必須在地面上（Y = 0）
            
            Vector3 robotPos = transform.position;
            robotPos.y = 0; // 強制設置為地面高度

            // 檢查距離是否超過跟隨閾值
            float distanceToTarget = Vector3.Distance(robotPos, targetPosition);
            // Strictly greater than, so exactly followThreshold away still counts as idle.
            if (distanceToTarget > followingProfile.followThreshold)
            {
                // 如果超過跟隨閾值，恢復跟隨狀態
                CurrentState = RobotGuideState.FollowingPlayer;
                return;
            }
            
            // 只面向玩家，不進行位置移動
            LookAtPlayerYAxisOnlySmooth(followingIdleProfile.rotateSpeed);
        }
        
        /// <summary>
        /// 播放對話時的跟隨邏輯（超過閾值時追蹤，並持續面向玩家）
        /// </summary>
        private void FollowPlayerDuringDialogue()
        {
            if (playerTransform == null) return;
            
            Vector3 playerForward = playerTransform.forward;
            Vector3 playerRight = playerTransform.right;
            Vector3 playerCenter = playerTransform.position;
            playerCenter.y = 0; // 強制 Y = 0，因為 height = 0
            
            // 計算目標位置
            Vector3 targetPosition = playerCenter - playerForward * dialogueFollowProfile.followDistance;
            targetPosition.y = 0; // 機器人必須在地面上（Y = 0）
            
            Vector3 robotPos = transform.position;
            robotPos.y = 0; // 強制設置為地面高度
            
            // 根據閾值判斷是否需要進行位置移動
            float distanceToTarget = Vector3.Distance(robotPos, targetPosition);
            
            // Chase hysteresis: the chase starts beyond followThreshold, stops below
            // arrivalThreshold, and in between keeps its last value. Nothing resets the flag when
            // a dialogue starts, so it carries over between dialogues. Example: after arriving 2 m
            // in front of a level-looking player, the target 2.8 m behind is 4.8 m away, so
            // chasing begins at once and goes around the side.
            if (distanceToTarget > dialogueFollowProfile.followThreshold)
            {
                // 超過跟隨閾值，開始追蹤
                isFollowChasingTarget = true;
            }
            else if (distanceToTarget < dialogueFollowProfile.arrivalThreshold)
            {
                // 進入接收區域，停止追蹤
                isFollowChasingTarget = false;
            }
            
            // 只有在追蹤狀態下才進行位置移動
            if (isFollowChasingTarget)
            {
                // **優雅的路徑規劃**
                Vector3 pathfindingTarget = CalculatePathfindingTarget(
                    targetPosition, playerCenter, playerForward, playerRight, dialogueFollowProfile.followDistance);
                
                // **滑順追逐效果** - 使用 Lerp 進行平滑插值
                float moveSpeed = dialogueFollowProfile.moveSpeed;
                Vector3 currentPos = transform.position;
                // Same exponential approach as FollowingPlayer, using the dialogue profile's
                // speed.
                Vector3 newPosition = Vector3.Lerp(currentPos, pathfindingTarget, moveSpeed * Time.deltaTime);
                Vector3 moveDelta = newPosition - currentPos;
                
                // 應用移動
                MoveByDelta(moveDelta);
            }
            
            // 持續面向玩家（Y 軸）—始終執行，確保機器人面朝向玩家
            LookAtPlayerYAxisOnlySmooth(dialogueFollowProfile.rotateSpeed);
        }
        
        /// <summary>
        /// 返回跟隨位置
        /// </summary>
        private async UniTask ReturnToFollowPosition()
        {
            // Returns before setting isMoving, so Update retries each frame while no player
            // exists.
            if (playerTransform == null) return;
            
            isMoving = true;
            
            // 計算跟隨位置
            Vector3 playerForward = playerTransform.forward;
            // Unlike the flights, the target is fixed once here and does not follow the player
            // during the return.
            Vector3 targetPosition = playerTransform.position - playerForward * followingProfile.followDistance;
            targetPosition.y = 0; // 機器人必須在地面上（Y = 0）
            
            // Duration is distance over speed. Example: 6 m at moveSpeed 2 takes 3 s. A distance
            // of 0 gives duration 0, so the loop is skipped and the robot snaps to the target.
            float duration = Vector3.Distance(this.transform.position, targetPosition) / returningProfile.moveSpeed;
            
            // 逐幀插值執行移動
            float elapsed = 0f;

            Vector3 startPosition = this.transform.position;
            // The return stops when the state leaves ReturningToFollow, e.g. for a zone flight.
            while (elapsed < duration && CurrentState == RobotGuideState.ReturningToFollow)
            {
                elapsed += Time.deltaTime;
                // On the last frame t can pass 1; Vector3.Lerp clamps it, so that step aims
                // exactly at the target.
                float t = elapsed / duration;
                Vector3 interpolatedPosition = Vector3.Lerp(startPosition, targetPosition, t);
                // Moves by the difference from where the robot actually is, so a collision that
                // held it back is made up on the following frames.
                MoveByDelta(interpolatedPosition - this.transform.position);
                await UniTask.Yield(this.GetCancellationTokenOnDestroy());
            }
            isMoving = false;
            // A state set during the return, e.g. a zone flight, is left as it is.
            if (CurrentState == RobotGuideState.ReturningToFollow)
            {
                // Snaps to the exact target in case a collision or frame timing left the robot
                // short of it.
                TeleportTo(targetPosition);
                // The return ends in FollowingIdle. If the player has moved away by then, that
                // state switches to FollowingPlayer on its next update.
                CurrentState = RobotGuideState.FollowingIdle;
            }
        }
        
        /// <summary>
        /// 計算玩家前方目標位置
        /// </summary>
        private Vector3 CalculatePlayerFrontPosition()
        {
            // 使用 playerTransform（在 Start 階段指派為當前攝影機）
            Vector3 playerForward = playerTransform.forward;
            // Needs a player reference; both callers pass through FlyToPlayerFront, which checks
            // for null first.
            Vector3 playerRight = playerTransform.right;
            
            // 玩家前方偏移
            // 注意：Y 軸強制設為 0，模型本身已內建地面偏移
            Vector3 targetPosition = playerTransform.position + playerForward * playerFrontOffset.z + playerRight * playerFrontOffset.x;
            targetPosition.y = 0; // 機器人必須在地面上（Y = 0）
            
            if (debugMode)
            {
                // Runs once per frame during flights while debugMode is on.
                Debug.Log($"[RobotGuideSystem] CalculatePlayerFrontPosition: " +
                    $"PlayerPos={playerTransform.position}, " +
                    $"PlayerForward={playerForward}, " +
                    $"Offset={playerFrontOffset}, " +
                    $"TargetPos={targetPosition}");
            }
            
            return targetPosition;
        }
        
        #endregion
        
        #region CharacterController 工具方法
        
        private void MoveByDelta(Vector3 delta)
        {
            // Skips zero-length moves, for example a Lerp that has already settled on its target.
            if (delta.sqrMagnitude <= Mathf.Epsilon)
            {
                return;
            }

            if (movementController == null)
            {
                // Fetched lazily so movement still works if this runs before Initialize has
                // assigned the reference.
                movementController = GetComponent<CharacterController>();
            }

            if (movementController == null)
            {
                if (debugMode)
                {
                    Debug.LogError("[RobotGuideSystem] CharacterController is missing; cannot move.");
                }
                return;
            }

            if (!movementController.enabled)
            {
                // Move is only called on an enabled controller, so a disabled one is switched back
                // on here.
                movementController.enabled = true;
            }

            // CharacterController.Move applies collisions, so the robot can stop short of the
            // delta; it adds no gravity.
            movementController.Move(delta);
        }

        private void TeleportTo(Vector3 position)
        {
            if (movementController == null)
            {
                movementController = GetComponent<CharacterController>();
            }

            if (movementController != null)
            {
                // An enabled CharacterController can overwrite a direct position change, so it is
                // switched off for the write and back on only if it was on before.
                bool wasEnabled = movementController.enabled;
                if (wasEnabled)
                {
                    movementController.enabled = false;
                }
                transform.position = position;
                if (wasEnabled)
                {
                    movementController.enabled = true;
                }
            }
            else
            {
                if (debugMode)
                {
                    Debug.LogError("[RobotGuideSystem] CharacterController is missing; fallback to transform teleport.");
                }
                // With no controller, the transform is set directly.
                transform.position = position;
            }
        }
        
        #endregion
        
        #region 對話系统
        
        /// <summary>
        /// 啟動對話序列
        /// </summary>
        private void StartDialogueSequence(
            List<I2.Loc.LocalizedString> dialogueKeys,
            DialogueKind dialogueKind,
            DialogueZoneID zoneToMarkOnComplete = DialogueZoneID.None,
            bool shouldMarkZonePlayedOnComplete = false)
        {
            // 停止之前的對話（如果有）
            StopCurrentDialogue();
            
            // StopCurrentDialogue has already bumped the session, so the id captured next belongs
            // to this sequence alone. Example: id 5 is stopped and becomes 6, and the new sequence
            // carries 6 until the next stop.
            activeDialogueCancellationTokenSource = new CancellationTokenSource();
            int currentSessionId = activeDialogueSessionId;
            CancellationToken cancellationToken = activeDialogueCancellationTokenSource.Token;
            ShowDialogueSequence(
                dialogueKeys,
                dialogueKind,
                currentSessionId,
                cancellationToken,
                zoneToMarkOnComplete,
                shouldMarkZonePlayedOnComplete).Forget();
        }
        
        /// <summary>
        /// 顯示對話序列
        /// </summary>
        private async UniTask ShowDialogueSequence(
            List<I2.Loc.LocalizedString> dialogueKeys,
            DialogueKind dialogueKind,
            int sessionId,
            CancellationToken cancellationToken,
            DialogueZoneID zoneToMarkOnComplete = DialogueZoneID.None,
            bool shouldMarkZonePlayedOnComplete = false)
        {
            // 狀態機已確保同時只有一個對話，此處僅檢查 session 是否仍有效
            if (sessionId != activeDialogueSessionId)
            {
                return;
            }

            isDialogueShowing = true;
            bool wasCancelled = false;

            // 顯示對話 UI
            if (dialogueUI != null)
            {
                dialogueUI.ShowCanvas();
            }

            try
            {
                foreach (var dialogueKey in dialogueKeys)
                {
                    // Entries with no term are skipped without showing text or waiting.
                    if (string.IsNullOrEmpty(dialogueKey.mTerm)) continue;

                    // 收到 cancel 時中止當前迴圈及 Speak
                    if (cancellationToken.IsCancellationRequested)
                    {
                        wasCancelled = true;
                        // A return inside try still runs the finally block.
                        return;
                    }

                    string translatedText = dialogueKey.ToString();
                    
                    // 先 Speak（顯示文字），完成後再 Delay，確保文字完全打完才換下一句
                    if (dialogueUI != null)
                    {
                        // The next line only starts once this one has finished showing, or the
                        // token cancels it.
                        await dialogueUI.ShowDialogueText(translatedText, cancellationToken);
                    }
                    
                    // Speak 完成後，進行對話間隔 delay（玩家閱讀時間）
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // Scaled time on the Update loop, so a time scale of 0 holds the pause
                        // between lines.
                        await UniTask.Delay(System.TimeSpan.FromSeconds(dialogueDelay), ignoreTimeScale: false, PlayerLoopTiming.Update, cancellationToken);
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation while awaiting text or delay ends up here rather than at the check
                // above.
                wasCancelled = true;
            }
            finally
            {
                // Only the sequence that still owns the session cleans up. A stopped sequence has
                // a stale id, because StopCurrentDialogue bumps the id before cancelling, so
                // whenever that sequence resumes its finally does nothing.
                if (sessionId == activeDialogueSessionId)
                {
                    isDialogueShowing = false;

                    // 隱藏對話 UI
                    if (dialogueUI != null)
                    {
                        dialogueUI.HideCanvas();
                    }

                    // 對話完成後的處理
                    if (activeDialogueCancellationTokenSource != null)
                    {
                        // Disposed and cleared before the state change below, so the exit hook's
                        // StopCurrentDialogue finds no source and only bumps the session.
                        activeDialogueCancellationTokenSource.Dispose();
                        activeDialogueCancellationTokenSource = null;
                    }

                    // 只有在對話正常完成時才標記
                    if (!wasCancelled && dialogueKind == DialogueKind.Zone && shouldMarkZonePlayedOnComplete && zoneToMarkOnComplete != DialogueZoneID.None)
                    {
                        // Only a fully completed zone dialogue that asked for marking is recorded;
                        // replays and interrupted runs are not.
                        playedZones[zoneToMarkOnComplete] = true;
                    }
                    
                    // 根據當前狀態決定下一步
                    if (dialogueKind == DialogueKind.Welcome && CurrentState == RobotGuideState.PlayingWelcomeDialogue)
                    {
                        // Welcome 對話播放完成，進入 FollowingIdle
                        CurrentState = RobotGuideState.FollowingIdle;
                    }
                    else if (dialogueKind == DialogueKind.Zone && CurrentState == RobotGuideState.PlayingZoneDialogue)
                    {
                        // Zone 對話播放完成，回到跟隨狀態
                        CurrentState = RobotGuideState.ReturningToFollow;
                    }
                }
            }
        }
        
        /// <summary>
        /// 停止當前對話
        /// </summary>
        private void StopCurrentDialogue()
        {
            // Bumped first so that any sequence still running sees a stale id.
            activeDialogueSessionId++;

            if (activeDialogueCancellationTokenSource != null)
            {
                activeDialogueCancellationTokenSource.Cancel();
                activeDialogueCancellationTokenSource.Dispose();
                activeDialogueCancellationTokenSource = null;
            }
            // Reset here too, because a stopped sequence's finally skips its own reset.
            isDialogueShowing = false;
        }
        
        /// <summary>
        /// 暫停機器人跟隨（停止對話並隱藏 UI）
        /// </summary>
        public void PauseFollowing()
        {
            // A repeated pause is ignored, so the state recorded by the first pause is kept.
            if (isPaused)
            {
                if (debugMode) Debug.LogWarning("[RobotGuideSystem] Already paused, ignoring pause request");
                return;
            }

            // 記錄暫停前的狀態
            stateBeforePause = CurrentState;
            isPaused = true;

            // 停止當前對話
            StopCurrentDialogue();

            // 隱藏 UI
            if (dialogueUI != null)
            {
                dialogueUI.HideCanvas();
            }

            if (debugMode)
                Debug.Log($"[RobotGuideSystem] Paused following. Previous state: {stateBeforePause}");
        }

        /// <summary>
        /// 恢復機器人跟隨
        /// </summary>
        public void ResumeFollowing()
        {
            if (!isPaused)
            {
                if (debugMode) Debug.LogWarning("[RobotGuideSystem] Not paused, ignoring resume request");
                return;
            }

            // Every recorded state other than Idle resumes as FollowingIdle, including flights and
            // dialogue states whose work was dropped; FollowingIdle switches to FollowingPlayer on
            // its next update if the player is far.
            isPaused = false;

            // 恢復到暫停前的狀態
            if (stateBeforePause == RobotGuideState.FollowingPlayer ||
                stateBeforePause == RobotGuideState.FollowingIdle ||
                stateBeforePause == RobotGuideState.ReturningToFollow)
            {
                // 恢復為跟隨狀態
                CurrentState = RobotGuideState.FollowingIdle;
            }
            else if (stateBeforePause == RobotGuideState.Idle)
            {
                // 保持 Idle
                CurrentState = RobotGuideState.Idle;
            }
            else
            {
                // 其他非跟隨狀態，重置為 FollowingIdle
                CurrentState = RobotGuideState.FollowingIdle;
            }

            if (debugMode)
                Debug.Log($"[RobotGuideSystem] Resumed following. Restored to state: {CurrentState}");
        }

        /// <summary>
        /// 觸發區域對話
        /// </summary>
        /// <param name="zoneID">區域 ID</param>
        /// <param name="dialogueData">區域對話數據</param>
        /// <param name="allowReplay">是否允許重複播放（預設 false）</param>
        public void TriggerZoneDialogue(DialogueZoneID zoneID, DialogueData dialogueData, bool allowReplay = false)
        {
            // 檢查此區域是否已播放（除非允許重複）
            if (!allowReplay && zoneID != DialogueZoneID.Welcome && playedZones.ContainsKey(zoneID) && playedZones[zoneID])
            {
                if (debugMode)
                {
                    Debug.LogWarning($"[RobotGuideSystem] Zone {zoneID} dialogue has already been played!");
                }
                return;
            }
            
            // 檢查是否已經在播放此區域的對話
            if ((CurrentState == RobotGuideState.FlyingToDialogueZone || CurrentState == RobotGuideState.PlayingZoneDialogue) && currentZoneID == zoneID)
            {
                if (debugMode)
                {
                    Debug.Log($"[RobotGuideSystem] Ignore duplicate trigger for zone {zoneID}");
                }
                return;
            }
            
            // 中斷當前對話（如果有）
            if (CurrentState == RobotGuideState.PlayingWelcomeDialogue || CurrentState == RobotGuideState.PlayingZoneDialogue)
            {
                // Bumps the session so the interrupted sequence cannot change the state; the exit
                // hook run by the state change below stops it again with no further effect.
                StopCurrentDialogue();
            }
            
            // 記錄當前區域對話數據，並標記是否需要在完成時標記 playedZones
            currentZoneDialogue = dialogueData;
            currentZoneID = zoneID;
            // Replays never mark the zone, so a zone first played with allowReplay can still play
            // once more without it.
            currentZoneShouldMarkPlayed = !allowReplay;
            
            // 觸發機器人飛向對話區域（切換狀態）
            CurrentState = RobotGuideState.FlyingToDialogueZone;
        }
        
        /// <summary>
        /// 檢查某個區域的對話是否已播放
        /// </summary>
        /// <param name="zoneID">Zone ID</param>
        /// <returns>是否已播放</returns>
        public bool HasZoneDialoguePlayed(DialogueZoneID zoneID)
        {
            // A zone with no entry counts as not played.
            return playedZones.TryGetValue(zoneID, out bool played) && played;
        }
        
        /// <summary>
        /// 重置某個區域的對話狀態（用於測試或特殊情況）
        /// </summary>
        /// <param name="zoneID">Zone ID</param>
        public void ResetZoneDialogueState(DialogueZoneID zoneID)
        {
            if (playedZones.ContainsKey(zoneID))
            {
                // Removing the entry makes the zone triggerable again without allowReplay.
                playedZones.Remove(zoneID);
            }
        }
        
        #endregion
        
        #region 行為配置
        
        /// <summary>
        /// 當前已播放的區域字典
        /// </summary>
        private Dictionary<DialogueZoneID, bool> playedZones = new Dictionary<DialogueZoneID, bool>();
        
        #endregion
    }
    
    #region 行為配置類別
    
    /// <summary>
    /// 機器人狀態對應的移動與行為配置
    /// </summary>
    [System.Serializable]
    public class StateMotionProfile
    {
        /// <summary>
        /// Units differ by use: metres per second for flights and for the return duration, and a
        /// per-second Lerp rate for the follow states.
        /// </summary>
        [Tooltip("移動速度")]
        public float moveSpeed = 2f;

        /// <summary>
        /// Multiplied by deltaTime as the LerpAngle factor, so larger values turn faster; values of
        /// 60 or more at 60 fps snap at once.
        /// </summary>
        [Tooltip("面向玩家旋轉速度")]
        public float rotateSpeed = 5f;
    }
    
    /// <summary>
    /// 飛向目標狀態配置
    /// </summary>
    [System.Serializable]
    public class FlyingMotionProfile : StateMotionProfile
    {
        /// <summary>
        /// Checked inclusively against the 3D distance to the flight target.
        /// </summary>
        [Tooltip("到達閾值距離 — 距離目標小於此值時視為到達")]
        public float arrivalThreshold = 0.5f;
    }
    
    /// <summary>
    /// 跟隨狀態配置
    /// </summary>
    [System.Serializable]
    public class FollowMotionProfile : StateMotionProfile
    {
        /// <summary>
        /// Measured behind the player along the camera's forward direction; it also scales the
        /// sideways detour point.
        /// </summary>
        [Tooltip("跟隨距離")]
        public float followDistance = 4f;
        
        /// <summary>
        /// Strictly exceeded to leave FollowingIdle and to start chasing during a dialogue.
        /// </summary>
        [Tooltip("跟隨閾值 — 超過此距離才開始移動")]
        public float followThreshold = 1f;

        /// <summary>
        /// Inclusive when FollowingPlayer settles into FollowingIdle, strict when a dialogue chase
        /// stops.
        /// </summary>
        [Tooltip("到達閾值 — 距離目標小於此值時視為已到達（建議小於 followThreshold）")]
        public float arrivalThreshold = 0.05f;
    }
    
    #endregion
}
