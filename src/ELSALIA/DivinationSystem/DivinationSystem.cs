/*
 * Runs a jiao-throwing minigame as a state machine on one MonoBehaviour. A start button leads
 * through a delayed teleport and an introduction. Each round then moves two jiao objects into the
 * hand, throws them with random force and spin, waits for both to settle, reads which side faces
 * up and records a JiaoResult. Update drives the per-frame states (StartGame, HoldingJiao,
 * WaitingForResult, CheckingRound), while async UniTask methods started fire-and-forget from
 * OnStateEnter or from input carry the timed steps and set the next state themselves. Every
 * transition goes through the CurrentState setter, and shared flags (isWaitingForButtonPress,
 * bothJiaoStopped, isRecordingResult) keep input, the stop event and the per-frame stop check from
 * acting twice.
 */
using System;
using System.Collections.Generic;
using ELSALIA.Platform;
using Cysharp.Threading.Tasks;
using HurricaneVR.Framework.Shared;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ELSALIA.DivinationSystem
{
    /// <summary>
    /// Scene references come from the inspector. Initialize reports missing ones with
    /// Debug.LogError, and most methods that use them check for null and return early instead of
    /// throwing.
    /// </summary>
    public class DivinationSystem : MonoBehaviour
    {
        [Tooltip("擲筊模式：SingleRound(1回合) / ThreeRounds(3回合)")]
        [SerializeField] DivinationMode gameMode = DivinationMode.ThreeRounds;
        /// <summary>
        /// Used both as the end-of-game test in CheckRoundComplete and as the divisor in
        /// GetFinalResult. With ThreeRounds the game ends once currentRound reaches 3.
        /// </summary>
        int TotalRounds => (int)gameMode;

        // ==================== Enums ====================

        public enum DivinationGameState { Idle, StartGame, Teleporting, Introduction, WaitingForJiaoPickup, HoldingJiao, Throwing, WaitingForResult, RecordingResult, CheckingRound, ShowingResult, GameOver }

        /// <summary>
        /// Each member's value is its number of rounds, and TotalRounds reads it by cast. Any new
        /// mode must therefore carry a positive round count as its value, since GetFinalResult
        /// divides by it.
        /// </summary>
        public enum DivinationMode
        {
            SingleRound = 1,
            ThreeRounds = 3
        }

        /// <summary>
        /// The numeric values are the points a round scores, and CalculateTotalScore adds them.
        /// Three rounds therefore range from 3 (all YinJiao) to 9 (all ShengJiao).
        /// </summary>
        public enum JiaoResult
        {
            ShengJiao = 3, // 聖筊
            XiaoJiao = 2,  // 笑筊
            YinJiao = 1    // 陰筊
        }

        /// <summary>
        /// Picked by GetFinalResult from the average points per round. The order of the members
        /// here plays no part in that choice.
        /// </summary>
        public enum FinalResult
        {
            DaJi,      // 大吉
            ZhongJi,   // 中吉
            XiaoJi     // 小吉
        }

        /// <summary>
        /// Read by GetThrowDirection only when the Windows attachment point is not already
        /// supplying the base direction. That point wins whenever disableCameraTracking is on and
        /// it is assigned.
        /// </summary>
        public enum ThrowDirectionSource
        {
            Camera,           // 使用相機 forward
            PlayerController  // 使用玩家控制器 forward
        }

        /// <summary>
        /// Every value except Custom makes ApplyTrajectoryPreset overwrite the force ratios,
        /// vertical multiplier and vertical spread at each throw. Inspector edits to those fields
        /// only stick with Custom.
        /// </summary>
        public enum ThrowTrajectoryPreset
        {
            Normal,           // 正常拋物線
            HighAndClose,     // 高但不遠
            LowAndFar,        // 低但遠
            Custom            // 自定義
        }

        // ==================== Display State Properties ====================

        DivinationGameState currentStateDisplay;
        int currentRoundDisplay = 0;
        int totalScoreDisplay = 0;

        /// <summary>
        /// Assigning the same state is a no-op, so the handlers run only on a real change. The
        /// order is fixed: the old state's exit handler, then the field write, then
        /// DivinationStateChanged with (previous, new), and last the new state's enter handler.
        /// Enter handlers can start tasks that assign CurrentState again. When such a task
        /// completes without reaching an await, that second transition runs nested inside this
        /// setter call.
        /// </summary>
        public DivinationGameState CurrentState
        {
            get => currentState;
            private set
            {
                if (currentState != value)
                {
                    var prevState = currentState;
                    OnStateExit(prevState);
                    currentState = value;
                    currentStateDisplay = value;
                    GameEventManager.Invoke(GameEvent.DivinationStateChanged, new GameEventData(prevState, currentState));
                    OnStateEnter(currentState);
                }
            }
        }

        // ==================== Private Variables ====================

        private ELSALIA.Platform.IInputProvider inputProvider;

        /// <summary>
        /// If left empty, Initialize falls back to FindObjectOfType. The teleports, cursor toggling
        /// and return trip skip or log while it is still null.
        /// </summary>
        [Tooltip("全局玩家控制器引用（用於統一 VR 和 Windows 的玩家控制）")]
        [SerializeField] private PlayerController globalPlayerController;
        private Transform hvrPlayerTransform;

        [Tooltip("傳送目標位置")]
        [SerializeField] private Transform teleportTarget;
        [SerializeField, Tooltip("返回原位置")] private Transform returnPosition;

        [SerializeField, Tooltip("筊1")] private GameObject jiao1Object;
        [SerializeField, Tooltip("筊2")] private GameObject jiao2Object;
        /// <summary>
        /// Anchor for both SnapJiaoToIdlePosition and MoveJiaoToIdlePosition. The per-jiao offsets
        /// below are rotated by this transform's rotation before being added to its position. With
        /// this field empty, both methods leave the jiao where they are.
        /// </summary>
        [SerializeField, Tooltip("Idle Position")] private Transform jiaoIdlePOS;
        [Tooltip("筊1 Idle位置偏移")]
        [SerializeField] Vector3 jiao1IdlePositionOffset;
        [Tooltip("筊2 Idle位置偏移")]
        [SerializeField] Vector3 jiao2IdlePositionOffset;
        [Tooltip("筊1 Idle旋轉偏移（歐拉角）")]
        [SerializeField] Vector3 jiao1IdleRotationOffset;
        [Tooltip("筊2 Idle旋轉偏移（歐拉角）")]
        [SerializeField] Vector3 jiao2IdleRotationOffset;
        /// <summary>
        /// Anchor for MoveJiaoToShowResult. Its rotation turns the two position offsets into world
        /// space, but the jiao rotations there use the absolute Y angles below, not this
        /// transform's rotation.
        /// </summary>
        [SerializeField, Tooltip("Show Result Position")] private Transform jiaoShowResultPOS;
        [Tooltip("筊1 顯示結果位置偏移")]
        [SerializeField] Vector3 jiao1ShowResultPositionOffset;
        [SerializeField, Tooltip("筊2 顯示結果位置偏移")] Vector3 jiao2ShowResultPositionOffset;
        [SerializeField, Tooltip("筊1 顯示結果時的 Y 軸旋轉角度")] private float jiao1ShowResultRotationY;
        [SerializeField, Tooltip("筊2 顯示結果時的 Y 軸旋轉角度")] private float jiao2ShowResultRotationY;

        /// <summary>
        /// Added along world up, not in jiaoShowResultPOS's frame. It applies only to a jiao whose
        /// controller reports IsFlatSideUp at the moment the move starts.
        /// </summary>
        [Tooltip("顯示結果時，正面（平面向上）的 Y 位置額外偏移")]
        [SerializeField] float showResultFlatSideUpYOffset;

        /// <summary>
        /// Chosen on non-Windows platforms while camera tracking stays on. ResolveAttachmentPoint
        /// falls back between this and windowsHandAttachmentPoint when one of them is empty.
        /// </summary>
        [SerializeField, Tooltip("VR 手把的附件點（筊移動到手上的位置）")] private Transform handAttachmentPoint;
        [SerializeField, Tooltip("Windows 版本的附件點（例如玩家右手或畫面前方的虛擬抓取點）")]
        private Transform windowsHandAttachmentPoint;
        private JiaoController jiao1Controller;
        private JiaoController jiao2Controller;
        /// <summary>
        /// Captured once in Initialize from where the jiao objects sit in the scene, just before
        /// ResetGame snaps them to the idle pose.
        /// </summary>
        private Vector3 jiao1InitialPosition;
        private Vector3 jiao2InitialPosition;
        private Quaternion jiao1InitialRotation;
        private Quaternion jiao2InitialRotation;

        /// <summary>
        /// This flag and the three forced-camera values are not applied in this class. They are
        /// exposed through the properties below and handed to
        /// PlayerController.ApplyDivinationStateMovementPolicy in DisablePlayerMovement.
        /// </summary>
        [Tooltip("禁用相機追蹤時，是否強制設置鏡頭視角。")]
        [SerializeField] private bool useForcedCameraView;

        [Tooltip("強制視角位置（世界座標）。如果為空，則使用當前相機位置")]
        [SerializeField] Vector3 forcedCameraPosition;
        [SerializeField, Tooltip("強制視角旋轉（歐拉角）。如果為空，則使用當前相機旋轉")]
        Vector3 forcedCameraRotation;
        [Tooltip("使用 Transform 作為強制視角參考（優先於位置和旋轉設置）")]
        [SerializeField] Transform forcedCameraTransform;

        [Tooltip("遊戲StartUI")]
        [SerializeField] private Button startButton;

        [Tooltip("遊戲介紹UI")]
        [SerializeField] private GameObject introductionUI;
        /// <summary>
        /// Shown by ShowFinalResult. Hidden by ResetGame and by the Introduction enter handler, so
        /// a panel from the previous game does not carry over.
        /// </summary>
        [SerializeField, Tooltip("結果顯示UI")] private GameObject resultUI;
        [Tooltip("結果文字顯示")]
        [SerializeField] private Text resultText;
        [Tooltip("最後一次擲筊結果名稱（聖筊／笑筊／陰筊，顯示於 Result Description 上方）")]
        [SerializeField] private Text lastRoundResultNameText;
        [Tooltip("重來按鈕")]
        [SerializeField] private Button restartButton;
        [Tooltip("退出按鈕")]
        [SerializeField] private Button exitButton;
        /// <summary>
        /// Activated and deactivated for the right hand only, and only when PlatformManager reports
        /// the VR platform.
        /// </summary>
        [Tooltip("Final Result UI 的 VR pointer 啟用器")]
        [SerializeField] private ELSALIA.GallerySystem.UIPointerDirectActivator resultPointerActivator;

        [Tooltip("每回合結果 UI（每回合結果顯示）")]
        [SerializeField] private GameObject roundResultUI;

        [Tooltip("每回合結果文字顯示")]
        [SerializeField] private Text roundResultText;

        /// <summary>
        /// Gates only whether ShowResultCountUI activates resultCountUI. The count texts are
        /// refreshed either way.
        /// </summary>
        [SerializeField] bool showResultCountUI = false;

        [Tooltip("結果計數 UI（左上角顯示）")]
        [SerializeField] private GameObject resultCountUI;

        [Tooltip("拋出提示 UI（提示玩家按 Trigger 拋出筊，只在 HoldingJiao 狀態時顯示）")]
        [SerializeField] private GameObject throwHintUI;

        /// <summary>
        /// UpdateResultCountUI sets every Text in each list to the matching counter, so several
        /// displays can show the same count.
        /// </summary>
        [SerializeField, Tooltip("聖筊計數文字")]
        private List<Text> shengJiaoCountTexts;
        [Tooltip("笑筊計數文字")]
        [SerializeField]
        private List<Text> xiaoJiaoCountTexts;
        [SerializeField, Tooltip("陰筊計數文字")]
        private List<Text> yinJiaoCountTexts;
        /// <summary>
        /// Converted to a string in ShowRoundResultUI for the per-round panel. The three
        /// final-result strings below go through GetResultText instead, which fills in the score.
        /// </summary>
        [SerializeField, Tooltip("聖筊結果文字 I2 Localization Key")]
        private LocalizedString shengJiaoResultText;
        [SerializeField, Tooltip("笑筊結果文字 I2 Localization Key")]
        private LocalizedString xiaoJiaoResultText;
        [Tooltip("陰筊結果文字 I2 Localization Key")]
        [SerializeField] private LocalizedString yinJiaoResultText;
        [Tooltip("大吉結果文字 I2 Localization Key（可使用 {[Score]} 參數顯示總分）")]
        [SerializeField] private LocalizedString daJiResultText;
        [SerializeField, Tooltip("中吉結果文字 I2 Localization Key（可使用 {[Score]} 參數顯示總分）")] private LocalizedString zhongJiResultText;
        [SerializeField, Tooltip("小吉結果文字 I2 Localization Key（可使用 {[Score]} 參數顯示總分）")] private LocalizedString xiaoJiResultText;

        /// <summary>
        /// Converted to milliseconds in CalculateJiaoResult, so 2 s becomes a 2000 ms delay. The
        /// delay runs after both jiao report stopped and before their faces are read.
        /// </summary>
        [SerializeField, Tooltip("記錄結果後觀察延遲時間（秒），讓玩家有時間觀察筊的結果")]
        private float resultObservationDelay = 2f;
        /// <summary>
        /// Pause in TransitionToTeleporting before the teleport. A further fixed 500 ms follows
        /// before Introduction, so the defaults take about 1.5 s in all.
        /// </summary>
        [Tooltip("傳送延遲時間（毫秒）")]
        [SerializeField] int waitToTeleportMilliseconds = 1000;
        /// <summary>
        /// Also used as the duration of MoveJiaoToIdlePosition.
        /// </summary>
        [SerializeField, Tooltip("移動到顯示結果位置的時間")] private float moveToShowResultDuration = 1f;
        /// <summary>
        /// Duration of MoveJiaoToHand's smoothstep. Zero or less skips the loop and puts the jiao
        /// on the hand pose at once.
        /// </summary>
        [SerializeField, Tooltip("筊移動到手的動畫時間")] private float jiaoMoveDuration = 1f;
        
        /// <summary>
        /// Offsets are in the attachment point's local frame (handPos + handRot * offset). The
        /// default (-0.1, 0, 0) places jiao1 0.1 units along the point's negative local X at any
        /// hand rotation. Position offsets apply on both platforms; only the rotation offsets have
        /// Windows variants.
        /// </summary>
        [Tooltip("左邊筊（jiao1）的位置偏移（相對於 handAttachmentPoint）")]
        [SerializeField] private Vector3 leftJiaoPositionOffset = new Vector3(-0.1f, 0f, 0f);
        [Tooltip("右邊筊（jiao2）的位置偏移（相對於 handAttachmentPoint）")]
        [SerializeField] private Vector3 rightJiaoPositionOffset = new Vector3(0.1f, 0f, 0f);
        [Tooltip("左邊筊（jiao1）的旋轉偏移（歐拉角，相對於 handAttachmentPoint）")]
        [SerializeField] private Vector3 leftJiaoRotationOffset = Vector3.zero;
        [Tooltip("右邊筊（jiao2）的旋轉偏移（歐拉角，相對於 handAttachmentPoint）")]
        [SerializeField] private Vector3 rightJiaoRotationOffset = Vector3.zero;
        /// <summary>
        /// When this and disableCameraTracking are both on, IsUsingWindowsAttachPoint and
        /// ResolveAttachmentPoint choose the Windows point and rotation offsets whatever the
        /// platform.
        /// </summary>
        [Tooltip("當 disableCameraTracking=true 時，VR 也使用 Windows 附件點（例如 WindowHandAttachMenuPoint）。")]
        [SerializeField] private bool useWindowsAttachPointWhenCameraTrackingDisabled = true;
        [Tooltip("筊1（左）相對 windowsHandAttachmentPoint 的旋轉偏移（歐拉角）")]
        [SerializeField] private Vector3 windowsLeftJiaoRotationOffset = Vector3.zero;
        [Tooltip("筊2（右）相對 windowsHandAttachmentPoint 的旋轉偏移（歐拉角）")]
        [SerializeField] private Vector3 windowsRightJiaoRotationOffset = Vector3.zero;

        /// <summary>
        /// This value, the three detection fields after it, velocityThreshold and debugMode are
        /// pushed into each JiaoController by SetJiaoControllerSettings on every pickup. Changes
        /// therefore take effect from the next pickup.
        /// </summary>
        [SerializeField, Tooltip("檢測方式：Y軸方向檢測（true，推薦）或使用 Raycast 檢測（false）")]
        private bool useYAxisDetection = true;
        [SerializeField, Tooltip("Y軸閾值：只有當 transform.up.y >= 此值時才視為凸面向上（ConvexSideUp，Y 向上），其他所有情況都是平面向上（FlatSideUp，Y 不是向上）。建議值：0.8-0.95（值越大要求越嚴格）"), Range(0.1f, 0.99f)]
        private float yAxisThreshold = 0.85f;
        [Tooltip("射線檢測距離（僅在使用 Raycast 檢測時有效）")]
        [SerializeField] private float raycastDistance = 0.1f;
        [SerializeField, Tooltip("旋轉角度閾值（已棄用，保留僅為向後兼容。現在使用 yAxisThreshold 進行檢測）")] private float flatSideUpThreshold = 0.5f;
        [SerializeField, HideInInspector] private bool useHVRInputManager = true;
        [Tooltip("禁用玩家移動時，是否同時禁用相機追蹤（VR 頭部追蹤 / Windows 滑鼠視角）。")]
        [FormerlySerializedAs("disableVRCameraTracking")]
        [SerializeField] private bool disableCameraTracking = true;
        [SerializeField, Tooltip("速度閾值，判斷筊是否停止 - 此設定會應用到 JiaoController")]
        private float velocityThreshold = 0.1f;

        [SerializeField, Tooltip("拋物線類型預設：Normal=正常, HighAndClose=高但不遠, LowAndFar=低但遠, Custom=自定義")]
        ThrowTrajectoryPreset trajectoryPreset = ThrowTrajectoryPreset.HighAndClose;
        /// <summary>
        /// A separate value in this range is drawn for each jiao on every throw, so the two jiao
        /// usually leave with different strengths.
        /// </summary>
        [Tooltip("總拋出力範圍（隨機在此範圍內選擇）")]
        [SerializeField] Vector2 throwForceRange = new Vector2(5f, 15f);
        /// <summary>
        /// When false, each jiao gets its own random upper-hemisphere direction and
        /// GetThrowDirection is not called. The spread angles and the direction source then have no
        /// effect.
        /// </summary>
        [SerializeField, Tooltip("拋出方向：玩家前方（true）或隨機方向（false）")] private bool throwTowardsPlayerForward = true;
        /// <summary>
        /// Each direction is turned about world up by a random angle within plus or minus this
        /// value. With 15, the two jiao headings can differ by up to 30 degrees.
        /// </summary>
        [SerializeField, Tooltip("水平方向隨機偏移角度（度）")] private float horizontalSpreadAngle = 15f;
        [SerializeField, Tooltip("垂直方向隨機偏移角度（度，向下為負）")] private Vector2 verticalSpreadAngle = new Vector2(-10f, 10f);
        [Tooltip("垂直角度倍數（值越大拋得越高，建議 1.0-2.0）")]
        [SerializeField] private float verticalAngleMultiplier = 1f;
        /// <summary>
        /// Combined with verticalForceRatio into the launch direction in ThrowJiao. Only their
        /// ratio matters because the sum is normalized: 0.5 and 0.7 give a launch about 54 degrees
        /// above horizontal.
        /// </summary>
        [SerializeField, Tooltip("水平力度比例（相對於總力度，值越小拋得越近，建議 0.3-0.7）")] private float horizontalForceRatio = 0.5f;
        [SerializeField, Tooltip("垂直力度比例（相對於總力度，值越大拋得越高，建議 0.5-1.0）")] private float verticalForceRatio = 0.7f;

        [Tooltip("拋出方向來源：相機（Camera）或玩家控制器（PlayerController）")]
        [SerializeField] private ThrowDirectionSource throwDirectionSource = ThrowDirectionSource.Camera;

        [SerializeField, Tooltip("啟用除錯模式")] private bool debugMode;
        /// <summary>
        /// One-shot: CheckButtonPressed clears it the first time it reads it, so ticking it in the
        /// inspector counts as exactly one press.
        /// </summary>
        [SerializeField, Tooltip("測試模式：模擬 VR 手柄按鈕按下")] private bool simulateButtonPress;

        /// <summary>
        /// Measured from entering WaitingForResult. Once exceeded, CheckJiaoStopped force-stops
        /// both jiao and moves on. A 5 s timeout entered at Time.time 12.0 forces the stop on the
        /// first frame at or after 17.0.
        /// </summary>
        [Tooltip("等待筊停止的最大時間（秒），超過此時間將強制停止筊並結算結果")]
        [SerializeField, Range(1f, 30f)]
        private float waitingForResultTimeout = 5f;

        /// <summary>
        /// Converted to milliseconds in ShowFinalResult. During this wait the restart and exit
        /// buttons, cursor and pointer stay off, because the ShowingResult enter handler disabled
        /// them.
        /// </summary>
        [Tooltip("顯示最終結果後，等待多少秒才允許玩家按下按鈕退出遊戲（秒）")]
        [SerializeField, Range(0f, 10f)]
        private float finalResultDisplayDelay = 2f;

        [SerializeField, Tooltip("狀態測試按鈕（僅用於開發測試）"), HideInInspector]
        private bool stateTestingFoldout = true;

        /// <summary>
        /// Written only by the CurrentState setter. Its default value is Idle.
        /// </summary>
        private DivinationGameState currentState;
        /// <summary>
        /// Number of recorded rounds. RecordResult increments it after each result,
        /// CheckRoundComplete compares it with TotalRounds, and only ResetGame sets it back to 0.
        /// </summary>
        private int currentRound;
        /// <summary>
        /// One entry per recorded round, in throw order. The last entry supplies the final panel's
        /// last-throw label, and the sum of all values is the total score.
        /// </summary>
        private List<JiaoResult> results = new List<JiaoResult>();
        /// <summary>
        /// Latest round result. ShowRoundResultUI reads this field instead of taking a parameter,
        /// so RecordResult assigns it before the panel is shown.
        /// </summary>
        private JiaoResult roundResult;
        
        // 結果計數
        private int shengJiaoCount = 0;
        private int xiaoJiaoCount = 0;
        private int yinJiaoCount = 0;
        
        // 流程控制標記
        private bool isWaitingForButtonPress = false; // 是否正在等待按鈕按下
        private bool bothJiaoStopped = false; // 兩個筊是否都已停止（避免重複處理）
        private bool isRecordingResult = false; // 是否正在記錄結果（正在處理中）
        private float waitingForResultStartTime = 0f; // 開始等待結果的時間（用於安全逾時機制）
        private bool isExitTransitionRunning = false; // 防止玩家在退出淡出期間重複點擊

        // ==================== Public Properties ====================

        public bool DisableCameraTracking => disableCameraTracking;

        public bool UseForcedCameraView => useForcedCameraView;

        public Transform ForcedCameraTransform => forcedCameraTransform;

        public Vector3 ForcedCameraPosition => forcedCameraPosition;

        public Vector3 ForcedCameraRotation => forcedCameraRotation;

        // ==================== Lifecycle ====================

        private void Start()
        {
            Initialize();
        }

        private void Update()
        {
            // State updates run before input each frame. A press that changes the state is
            // therefore seen by UpdateState only on the following frame.
            UpdateState();
            HandleInput();
        }

        // ==================== Initialization ====================

        private void Initialize()
        {
            // 初始化輸入提供者
            inputProvider = PlatformManager.Instance?.InputProvider;
            // Without a provider, CheckButtonPressed reports only simulated presses. The
            // attachment point and offset choice then treat the platform as Windows.
            if (inputProvider == null)
            {
                Debug.LogError("[DivinationSystem] InputProvider not found! Make sure PlatformManager exists in the scene.");
            }

            // 訂閱開始遊戲按鈕事件
            if (startButton != null)
            {
                // Each click calls OnGameStartButtonPressed, which only starts a game if the state
                // is still Idle one second later.
                startButton.onClick.AddListener(OnGameStartButtonPressed);
                Debug.Log("[DivinationSystem] startButton added listener");
            }

            // 找到全局玩家控制器
            if (globalPlayerController == null)
            {
                globalPlayerController = FindObjectOfType<PlayerController>();
                if (globalPlayerController == null)
                {
                    Debug.LogError("[DivinationSystem] Global PlayerController not found!");
                }
             }

            // 檢查傳送目標
            if (teleportTarget == null)
            {
                Debug.LogError("[DivinationSystem] Teleport target not assigned!");
            }

            // 檢查筊物件
            if (jiao1Object == null || jiao2Object == null)
            {
                Debug.LogError("[DivinationSystem] Jiao objects not assigned!");
            }
            else
            {
                jiao1InitialPosition = jiao1Object.transform.position;
                jiao2InitialPosition = jiao2Object.transform.position;
                jiao1InitialRotation = jiao1Object.transform.rotation;
                jiao2InitialRotation = jiao2Object.transform.rotation;
            }

            // 訂閱重來和退出按鈕事件
            if (restartButton != null)
            {
                restartButton.onClick.AddListener(OnRestartButtonPressed);
            }
            if (exitButton != null)
            {
                exitButton.onClick.AddListener(OnExitButtonPressed);
            }

            // 初始化狀態
            CurrentState = DivinationGameState.Idle;
            // The field starts as Idle, so the setter runs no enter handler: Idle's reset (blocks
            // at their idle pose, no leftover UI) is done here, without pausing the robot guide.
            ResetGame();
            HideResultCountUI();
        }

        // ==================== Input Handling ====================

        private void HandleInput()
        {
            // 統一輸入檢測（所有按鈕都用同一個）
            bool buttonPressed = CheckButtonPressed();
            // A press that arrives while busy is not queued. Only Introduction and HoldingJiao act
            // on a press here; the round-result wait reads the button itself in
            // WaitForControllerButtonPress.
            if (!buttonPressed)
            {
                return;
            }

            // 如果正在等待按鈕按下，忽略額外輸入
            if (isWaitingForButtonPress)
            {
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Button press ignored - already processing");
                }
                return;
            }

            // 根據當前狀態處理輸入
            switch (CurrentState)
            {
                case DivinationGameState.Introduction:
                    // 遊戲介紹狀態下，按按鈕關閉介紹
                    OnIntroductionButtonPressed();
                    break;

                case DivinationGameState.HoldingJiao:
                    // 手上持有筊時，按按鈕拋出
                    OnThrowButtonPressed();
                    break;

                case DivinationGameState.WaitingForResult:
                    if (debugMode)
                    {
                        Debug.Log("[DivinationSystem] Button press ignored - waiting for result");
                    }
                    break;

                case DivinationGameState.RecordingResult:
                    if (debugMode)
                    {
                        Debug.Log("[DivinationSystem] Button press ignored - recording result");
                    }
                    break;

                case DivinationGameState.GameOver:
                    // 遊戲結束，玩家應該透過 resultUI 上的按鈕來選擇（重來或離開）
                    if (debugMode)
                    {
                        Debug.Log("[DivinationSystem] Button press ignored - use result buttons");
                    }
                    break;
                default:
                    if (debugMode)
                    {
                        Debug.Log($"[DivinationSystem] Button press ignored - not applicable in {CurrentState} state");
                    }
                    break;
            }
        }

        /// <summary>
        /// 檢查按鈕是否被按下（支持 VR 和 Windows）
        /// </summary>
        private bool CheckButtonPressed()
        {
            // 模擬按鈕按下（測試用）
            if (simulateButtonPress)
            {
                simulateButtonPress = false;
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Simulated button press detected");
                }
                return true;
            }

            // With no input provider this returns false, so only the simulated press can register.
            return inputProvider != null && inputProvider.IsButtonPressed();
        }

        /// <summary>
        /// 檢查 VR 按鈕是否被按下（保留向後兼容）
        /// </summary>
        private bool CheckVRButtonPressed()
        {
            return CheckButtonPressed();
        }

        // ==================== Jiao Management ====================

        private async UniTask SpawnJiaoToHand()
        {
            // Runs on entering WaitingForJiaoPickup. Controllers are fetched on every pickup
            // because ResetGame nulls them, and a missing JiaoController is added at runtime. With
            // either jiao object unassigned nothing happens here, and the state stays
            // WaitingForJiaoPickup.
            if (jiao1Object != null && jiao2Object != null)
            {
                // 獲取或添加 JiaoController 組件
                jiao1Controller = jiao1Object.GetComponent<JiaoController>();
                jiao2Controller = jiao2Object.GetComponent<JiaoController>();

                if (jiao1Controller == null)
                {
                    jiao1Controller = jiao1Object.AddComponent<JiaoController>();
                    if (debugMode)
                    {
                        Debug.Log("[DivinationSystem] Added JiaoController to jiao1");
                    }
                }
                if (jiao2Controller == null)
                {
                    jiao2Controller = jiao2Object.AddComponent<JiaoController>();
                    if (debugMode)
                    {
                        Debug.Log("[DivinationSystem] Added JiaoController to jiao2");
                    }
                }

                // 設置 JiaoController 的檢測參數
                SetJiaoControllerSettings(jiao1Controller);
                SetJiaoControllerSettings(jiao2Controller);

                // 訂閱筊停止事件（先移除上一回合的訂閱，避免重複）
                jiao1Controller.OnStopped -= OnJiaoStopped;
                jiao2Controller.OnStopped -= OnJiaoStopped;
                // Removing the handler first keeps exactly one subscription per controller,
                // because the same controllers stay referenced from one round to the next.
                // Removing a handler that is not attached does nothing.
                jiao1Controller.OnStopped += OnJiaoStopped;
                jiao2Controller.OnStopped += OnJiaoStopped;

                // 先標記為正在移動到手
                jiao1Controller.SetMovingToHand();
                jiao2Controller.SetMovingToHand();

                // 移動筊到手上
                await MoveJiaoToHand();

                // 移動完成後標記為手持狀態
                jiao1Controller.SetInHand();
                // The flag is cleared only after the state is HoldingJiao, so presses during the
                // move to the hand are dropped. The HoldingJiao enter handler does not clear it
                // itself.
                jiao2Controller.SetInHand();

                // 重置兩個筊都停止的標記
                bothJiaoStopped = false;

                // 進入等待手柄按下狀態
                CurrentState = DivinationGameState.HoldingJiao;
                isWaitingForButtonPress = false;
            }
        }

        /// <summary>
        /// 設置 JiaoController 的檢測參數
        /// </summary>
        private void SetJiaoControllerSettings(JiaoController controller)
        {
            if (controller == null) return;

            // 使用 JiaoController 的公共方法設置參數
            controller.SetDetectionSettings(
                useYAxisDetection,
                yAxisThreshold,
                raycastDistance,
                flatSideUpThreshold,
                velocityThreshold,
                debugMode
            );
        }

        /// <summary>
        /// 筊停止事件處理（事件驅動）
        /// </summary>
        private void OnJiaoStopped(JiaoController controller)
        {
            // Fires once per jiao stop. Because both controllers' IsStopped are checked, whichever
            // of the two events comes second makes the transition.
            if (debugMode)
            {
                float stopTime = Time.time;
                Debug.Log($"[DivinationSystem] OnJiaoStopped - {controller.gameObject.name} at {stopTime:F3}, " +
                          $"State: {CurrentState}, Recording: {isRecordingResult}, " +
                          $"Jiao1.Stopped: {jiao1Controller?.IsStopped}, Jiao2.Stopped: {jiao2Controller?.IsStopped}");
            }

            // 防禦：如果我們已經不在 WaitingForResult（例如安全逾時或其他流程已推進），忽略延遲回調
            if (CurrentState != DivinationGameState.WaitingForResult || isRecordingResult)
            {
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] OnJiaoStopped ignored - Wrong state or already recording");
                }
                return;
            }

            if (jiao1Controller == null || jiao2Controller == null)
            {
                if (debugMode)
                {
                    Debug.LogWarning("[DivinationSystem] OnJiaoStopped - Controller is null!");
                }
                return;
            }
            
            // 檢查兩個筊是否都已停止（不依賴當前事件的控制器參數，直接檢查狀態）
            if (jiao1Controller.IsStopped && jiao2Controller.IsStopped && !bothJiaoStopped)
            {
                // This flag is shared with CheckJiaoStopped, which polls the same condition each
                // frame. Whichever sees both jiao stopped first makes the only transition to
                // RecordingResult, and ThrowJiao clears the flag for the next round.
                bothJiaoStopped = true; // 標記已處理，避免重複觸發
                    
                if (debugMode)
                {
                    Debug.Log($"[DivinationSystem] ✅ Both Jiao confirmed stopped at {Time.time:F3}, " +
                              $"transitioning to RecordingResult");
                }
                
                CurrentState = DivinationGameState.RecordingResult;
                 // RecordResult 會在其中等待所有觀察條件滿足後，手動存放結果並推進狀態。
            }
        }

        /// <summary>
        /// Animates from wherever the jiao are to the hand pose sampled once at the start.
        /// UpdateJiaoFollowHand then keeps them on the current pose each HoldingJiao frame. A
        /// missing attachment point or jiao object logs and returns, and SpawnJiaoToHand still
        /// continues to HoldingJiao.
        /// </summary>
        private async UniTask MoveJiaoToHand()
        {
            // 檢查必要的引用
            Transform attachPoint = ResolveAttachmentPoint();
            if (attachPoint == null)
            {
                Debug.LogError("[DivinationSystem] Hand attachment point not assigned!");
                return;
            }

            if (jiao1Object == null || jiao2Object == null)
            {
                Debug.LogError("[DivinationSystem] Jiao objects are null!");
                return;
            }

            // 筊移動到手上的動畫
            float duration = jiaoMoveDuration;
            float elapsed = 0f;
            Vector3 startPos1 = jiao1Object.transform.position;
            Vector3 startPos2 = jiao2Object.transform.position;
            Quaternion startRot1 = jiao1Object.transform.rotation;
            Quaternion startRot2 = jiao2Object.transform.rotation;

            Vector3 handPos = attachPoint.position;
            Quaternion handRot = attachPoint.rotation;
            ResolveJiaoRotationOffsets(out Vector3 leftRotOffset, out Vector3 rightRotOffset);

            // 目標位置使用偏移值
            Vector3 leftTargetPos = handPos + handRot * leftJiaoPositionOffset;
            Vector3 rightTargetPos = handPos + handRot * rightJiaoPositionOffset;
            Quaternion leftTargetRot = handRot * Quaternion.Euler(leftRotOffset);
            Quaternion rightTargetRot = handRot * Quaternion.Euler(rightRotOffset);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // Smoothstep easing maps t = 0.25 to 0.156, 0.5 to 0.5 and 0.75 to 0.844. Whatever
                // t the last frame reaches, the assignments after the loop put the jiao exactly on
                // target.
                float t = elapsed / duration;
                // 使用 smoothstep 曲線讓移動更自然
                float easedT = t * t * (3f - 2f * t);

                jiao1Object.transform.position = Vector3.Lerp(startPos1, leftTargetPos, easedT);
                jiao2Object.transform.position = Vector3.Lerp(startPos2, rightTargetPos, easedT);
                jiao1Object.transform.rotation = Quaternion.Lerp(startRot1, leftTargetRot, easedT);
                jiao2Object.transform.rotation = Quaternion.Lerp(startRot2, rightTargetRot, easedT);

                await UniTask.Yield();
            }

            // 確保最終位置準確
            jiao1Object.transform.position = leftTargetPos;
            jiao2Object.transform.position = rightTargetPos;
            jiao1Object.transform.rotation = leftTargetRot;
            jiao2Object.transform.rotation = rightTargetRot;
        }

        /// <summary>
        /// 將筊移動到結果顯示位置（jiaoShowResultPOS）
        /// </summary>
        private async UniTask MoveJiaoToShowResult()
        {
            // Started together with RecordResult on entering RecordingResult and not awaited, so
            // it runs alongside the result wait. It relies on the controllers set by
            // SpawnJiaoToHand.
            if (jiaoShowResultPOS == null)
            {
                Debug.LogError("[DivinationSystem] jiaoShowResultPOS not assigned!");
                return;
            }

            if (jiao1Object == null || jiao2Object == null)
            {
                Debug.LogError("[DivinationSystem] Jiao objects are null!");
                return;
            }

            // 標記為正在移動到顯示位置
            jiao1Controller.SetShowingResult();
            jiao2Controller.SetShowingResult();

            // 筊移動到顯示位置的動畫
            float duration = moveToShowResultDuration;
            float elapsed = 0f;
            Vector3 startPos1 = jiao1Object.transform.position;
            Vector3 startPos2 = jiao2Object.transform.position;
            Quaternion startRot1 = jiao1Object.transform.rotation;
            Quaternion startRot2 = jiao2Object.transform.rotation;

            Vector3 showResultPos = jiaoShowResultPOS.position;
            Quaternion showResultRot = jiaoShowResultPOS.rotation;

            // 目標位置使用偏移值
            Vector3 targetPos1 = showResultPos + showResultRot * jiao1ShowResultPositionOffset;
            Vector3 targetPos2 = showResultPos + showResultRot * jiao2ShowResultPositionOffset;

            // 如果正面朝上，加上額外的 Y 軸偏移
            if (jiao1Controller != null && jiao1Controller.IsFlatSideUp)
            {
                targetPos1 += Vector3.up * showResultFlatSideUpYOffset;
            }
            if (jiao2Controller != null && jiao2Controller.IsFlatSideUp)
            {
                targetPos2 += Vector3.up * showResultFlatSideUpYOffset;
            }

            // 目標旋轉：使用初始旋轉的 X 和 Z，只設置 Y 軸
            Vector3 startEuler1 = jiao1Object.transform.rotation.eulerAngles;
            Vector3 startEuler2 = jiao2Object.transform.rotation.eulerAngles;
            // Only the Y Euler angle changes. Quaternion.Euler applies Y last, about world up, so
            // the rebuilt rotation is the old one turned about world up, and the same face stays
            // on top through the move. The Y values are absolute world angles.
            Quaternion targetRot1 = Quaternion.Euler(startEuler1.x, jiao1ShowResultRotationY, startEuler1.z);
            Quaternion targetRot2 = Quaternion.Euler(startEuler2.x, jiao2ShowResultRotationY, startEuler2.z);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                // 使用 smoothstep 曲線讓移動更自然
                float easedT = t * t * (3f - 2f * t);

                jiao1Object.transform.position = Vector3.Lerp(startPos1, targetPos1, easedT);
                jiao2Object.transform.position = Vector3.Lerp(startPos2, targetPos2, easedT);
                jiao1Object.transform.rotation = Quaternion.Lerp(startRot1, targetRot1, easedT);
                jiao2Object.transform.rotation = Quaternion.Lerp(startRot2, targetRot2, easedT);

                await UniTask.Yield();
            }

            // 確保最終位置準確
            jiao1Object.transform.position = targetPos1;
            jiao2Object.transform.position = targetPos2;
            jiao1Object.transform.rotation = targetRot1;
            jiao2Object.transform.rotation = targetRot2;
        }

        /// <summary>
        /// Instant version of MoveJiaoToIdlePosition with the same targets. ResetGame uses it, so
        /// any reset leaves the jiao at the idle pose at once.
        /// </summary>
        private void SnapJiaoToIdlePosition()
        {
            if (jiaoIdlePOS == null || jiao1Object == null || jiao2Object == null)
            {
                return; // 如果沒有設置 Idle Position，跳過
            }


            Vector3 idlePos = jiaoIdlePOS.position;
            Quaternion idleRot = jiaoIdlePOS.rotation;

            jiao1Object.transform.position = idlePos + idleRot * jiao1IdlePositionOffset;
            jiao1Object.transform.rotation = idleRot * Quaternion.Euler(jiao1IdleRotationOffset);

            jiao2Object.transform.position = idlePos + idleRot * jiao2IdlePositionOffset;
            jiao2Object.transform.rotation = idleRot * Quaternion.Euler(jiao2IdleRotationOffset);
        }

        /// <summary>
        /// 將筊移動到 Idle Position（帶動畫）
        /// </summary>
        private async UniTask MoveJiaoToIdlePosition()
        {
            // Started from ShowingResult and not awaited. A restart or exit during it snaps the
            // jiao through ResetGame while this loop keeps easing toward the same idle targets
            // until its duration ends.
            if (jiaoIdlePOS == null || jiao1Object == null || jiao2Object == null)
            {
                return; // 如果沒有設置 Idle Position，跳過
            }

            // 筊回到 Idle Position 的動畫
            float duration = moveToShowResultDuration; 
            float elapsed = 0f;
            Vector3 startPos1 = jiao1Object.transform.position;
            Vector3 startPos2 = jiao2Object.transform.position;
            Quaternion startRot1 = jiao1Object.transform.rotation;
            Quaternion startRot2 = jiao2Object.transform.rotation;

            Vector3 idlePos = jiaoIdlePOS.position;
            Quaternion idleRot = jiaoIdlePOS.rotation;

            // 目標位置使用偏移值
            Vector3 targetPos1 = idlePos + idleRot * jiao1IdlePositionOffset;
            Vector3 targetPos2 = idlePos + idleRot * jiao2IdlePositionOffset;
            Quaternion targetRot1 = idleRot * Quaternion.Euler(jiao1IdleRotationOffset);
            Quaternion targetRot2 = idleRot * Quaternion.Euler(jiao2IdleRotationOffset);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                // 使用 smoothstep 曲線讓移動更自然
                float easedT = t * t * (3f - 2f * t);

                jiao1Object.transform.position = Vector3.Lerp(startPos1, targetPos1, easedT);
                jiao2Object.transform.position = Vector3.Lerp(startPos2, targetPos2, easedT);
                jiao1Object.transform.rotation = Quaternion.Lerp(startRot1, targetRot1, easedT);
                jiao2Object.transform.rotation = Quaternion.Lerp(startRot2, targetRot2, easedT);

                await UniTask.Yield();
            }

            // 確保最終位置準確
            jiao1Object.transform.position = targetPos1;
            jiao2Object.transform.position = targetPos2;
            jiao1Object.transform.rotation = targetRot1;
            jiao2Object.transform.rotation = targetRot2;
        }

        /// <summary>
        /// 將筊跟隨手的附件點（HoldingJiao 狀態下）
        /// </summary>
        private void UpdateJiaoFollowHand()
        {
            // Runs each HoldingJiao frame from UpdateState and sets the transforms directly, using
            // the same offsets MoveJiaoToHand aimed at. The jiao stay locked to the current
            // attachment point until thrown.
            Transform attachPoint = ResolveAttachmentPoint();
            if (attachPoint == null || jiao1Object == null || jiao2Object == null)
            {
                return;
            }

            // 讓筊跟隨手的附件點
            Vector3 handPos = attachPoint.position;
            Quaternion handRot = attachPoint.rotation;
            ResolveJiaoRotationOffsets(out Vector3 leftRotOffset, out Vector3 rightRotOffset);
            
            // 使用偏移值
            Vector3 leftPos = handPos + handRot * leftJiaoPositionOffset;
            Quaternion leftRot = handRot * Quaternion.Euler(leftRotOffset);
            Vector3 rightPos = handPos + handRot * rightJiaoPositionOffset;
            Quaternion rightRot = handRot * Quaternion.Euler(rightRotOffset);

            jiao1Object.transform.position = leftPos;
            jiao2Object.transform.position = rightPos;
            jiao1Object.transform.rotation = leftRot;
            jiao2Object.transform.rotation = rightRot;
        }

        /// <summary>
        /// Decides which rotation offsets apply, and an absent input provider counts as Windows.
        /// For example, on VR with disableCameraTracking and
        /// useWindowsAttachPointWhenCameraTrackingDisabled both on, this returns true and the
        /// Windows rotation offsets are used.
        /// </summary>
        private bool IsUsingWindowsAttachPoint()
        {
            if (disableCameraTracking && useWindowsAttachPointWhenCameraTrackingDisabled)
            {
                return true;
            }

            PlatformType currentPlatform = inputProvider != null
                ? inputProvider.GetPlatformType()
                : PlatformType.Windows;
            return currentPlatform == PlatformType.Windows;
        }

        private void ResolveJiaoRotationOffsets(out Vector3 leftRotOffset, out Vector3 rightRotOffset)
        {
            bool useWindowsOffsets = IsUsingWindowsAttachPoint();
            leftRotOffset = useWindowsOffsets ? windowsLeftJiaoRotationOffset : leftJiaoRotationOffset;
            rightRotOffset = useWindowsOffsets ? windowsRightJiaoRotationOffset : rightJiaoRotationOffset;
        }

        /// <summary>
        /// Makes the same platform choice as IsUsingWindowsAttachPoint, plus a fallback: if the
        /// preferred point is empty, the other is returned. On VR with tracking on and no
        /// handAttachmentPoint, this yields windowsHandAttachmentPoint. It returns null only when
        /// both are empty.
        /// </summary>
        private Transform ResolveAttachmentPoint()
        {
            Transform preferred;
            if (disableCameraTracking && useWindowsAttachPointWhenCameraTrackingDisabled)
            {
                preferred = windowsHandAttachmentPoint;
            }
            else
            {
                PlatformType currentPlatform = inputProvider != null
                    ? inputProvider.GetPlatformType()
                    : PlatformType.Windows;
                preferred = currentPlatform == PlatformType.Windows
                    ? windowsHandAttachmentPoint
                    : handAttachmentPoint;
            }

            if (preferred != null)
            {
                return preferred;
            }

            // fallback：若首選點沒有配置，改用另一個可用點
            if (preferred == windowsHandAttachmentPoint)
            {
                return handAttachmentPoint;
            }
            return windowsHandAttachmentPoint;
        }

        /// <summary>
        /// Called from OnThrowButtonPressed while the state is Throwing, and contains no await, so
        /// the whole throw happens within that call. With a controller missing it logs and still
        /// moves to WaitingForResult without throwing anything.
        /// </summary>
        private async UniTask ThrowJiao()
        {

            // 檢查筊控制器是否存在
            if (jiao1Controller == null || jiao2Controller == null)
            {
                Debug.LogError("[DivinationSystem] Cannot throw jiao - controllers are null!");
                
                // 設置為等待結果狀態
                CurrentState = DivinationGameState.WaitingForResult;
                isWaitingForButtonPress = false;
                return;
            }

            // Done first, so the ratios used below come from the preset. With any preset except
            // Custom, the serialized fields are overwritten here.
            ApplyTrajectoryPreset();

            // 重置筊的標記（新一輪開始，允許再次記錄結果）
            bothJiaoStopped = false;
            isRecordingResult = false; // 重置結果記錄標記

            // 拋出時設置為等待結果狀態
            CurrentState = DivinationGameState.WaitingForResult;
            // The state changes before the controllers are told to throw, so the timeout clock set
            // on entering WaitingForResult starts at the throw. That enter handler set the busy
            // flag; clearing it leaves presses to HandleInput's WaitingForResult case, which
            // ignores them.
            isWaitingForButtonPress = false;
            if (debugMode)
            {
                Debug.Log($"[DivinationSystem] State changed to WaitingForResult at {Time.time:F3}");
            }

            float totalForce1 = UnityEngine.Random.Range(throwForceRange.x, throwForceRange.y);
            float totalForce2 = UnityEngine.Random.Range(throwForceRange.x, throwForceRange.y);

            // 獲取拋出方向
            Vector3 direction1, direction2;

            // Either branch yields a unit direction per jiao. Only its x and z are used below, so
            // the launch height comes from the force ratios alone. A direction with no horizontal
            // part normalizes to zero, and that jiao goes straight up.
            if (throwTowardsPlayerForward)
            {
                // 獲取基礎方向（可選：相機 forward 或玩家控制器 forward）
                direction1 = GetThrowDirection();
                direction2 = GetThrowDirection();
            }
            else
            {
                // 隨機方向
                direction1 = UnityEngine.Random.onUnitSphere;
                direction2 = UnityEngine.Random.onUnitSphere;
                direction1.y = Mathf.Abs(direction1.y); // 確保向上
                direction2.y = Mathf.Abs(direction2.y);
                direction1.Normalize();
                direction2.Normalize();
            }


            // 只取水平方向分量
            Vector3 fixedHorizontalDir1 = new Vector3(direction1.x, 0, direction1.z).normalized;
            Vector3 fixedHorizontalDir2 = new Vector3(direction2.x, 0, direction2.z).normalized;
            
            // 使用可調整的水平和垂直力度比例，形成適當的拋物線
            Vector3 throwDirection1 = (fixedHorizontalDir1 * horizontalForceRatio + Vector3.up * verticalForceRatio).normalized;
            Vector3 throwDirection2 = (fixedHorizontalDir2 * horizontalForceRatio + Vector3.up * verticalForceRatio).normalized;

            // 隨機角速度
            Vector3 torque1 = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(5f, 15f);
            // The spin axis is drawn uniformly over the sphere and its magnitude from 5 to 15,
            // separately for each jiao.
            Vector3 torque2 = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(5f, 15f);

            // The force goes to JiaoController.Throw as Vector3.one times the drawn total. A draw
            // of 9.2 is passed as (9.2, 9.2, 9.2).
            jiao1Controller.Throw(Vector3.one * totalForce1, throwDirection1, torque1);
            jiao2Controller.Throw(Vector3.one * totalForce2, throwDirection2, torque2);

            if (debugMode)
            {
                Debug.Log($"[DivinationSystem] Threw jiao with totalForce1: {totalForce1}, totalForce2: {totalForce2}, " +
                          $"horizontalRatio: {horizontalForceRatio}, verticalRatio: {verticalForceRatio}, " +
                          $"originalDirection1: {direction1}, originalDirection2: {direction2}, " +
                          $"adjustedDirection1: {throwDirection1}, adjustedDirection2: {throwDirection2}");
            }
        }

        /// <summary>
        /// With HighAndClose, the ratios 0.3 and 0.8 normalize in ThrowJiao to about 0.35
        /// horizontal and 0.94 up, roughly 69 degrees above horizontal. Normal gives 45 degrees and
        /// LowAndFar about 23. Values written here persist in the serialized fields, so switching
        /// to Custom at runtime keeps the last preset's numbers.
        /// </summary>
        private void ApplyTrajectoryPreset()
        {
            switch (trajectoryPreset)
            {
                case ThrowTrajectoryPreset.Normal:
                    horizontalForceRatio = 0.5f;
                    verticalForceRatio = 0.5f;
                    verticalAngleMultiplier = 1.0f;
                    verticalSpreadAngle = new Vector2(-10f, 10f);
                    break;
                case ThrowTrajectoryPreset.HighAndClose:
                    horizontalForceRatio = 0.3f;
                    verticalForceRatio = 0.8f;
                    verticalAngleMultiplier = 1.5f;
                    verticalSpreadAngle = new Vector2(5f, 25f);
                    break;
                case ThrowTrajectoryPreset.LowAndFar:
                    horizontalForceRatio = 0.7f;
                    verticalForceRatio = 0.3f;
                    verticalAngleMultiplier = 0.8f;
                    verticalSpreadAngle = new Vector2(-15f, 5f);
                    break;
                case ThrowTrajectoryPreset.Custom:
                default:
                    // Custom：保留 inspector 中使用者手動調整的值
                    break;
            }
        }

        /// <summary>
        /// 獲取拋出方向（玩家前方）
        /// </summary>
        private Vector3 GetThrowDirection()
        {
            // 默認朝向玩家前方
            Vector3 baseDirection = Vector3.forward;
            // 根據配置選擇拋出方向來源
            if (disableCameraTracking && windowsHandAttachmentPoint != null)
            {
                // This branch takes priority over throwDirectionSource: with camera tracking
                // disabled and the Windows point assigned, its forward is the base on every
                // platform. If no source applies, world forward stays as the base.
                baseDirection = windowsHandAttachmentPoint.forward;
            }
            else if (throwDirectionSource == ThrowDirectionSource.Camera)
            {
                PlatformManager pm = PlatformManager.Instance;
                if (pm != null && pm.ActiveCamera != null)
                {
                    baseDirection = pm.ActiveCamera.transform.forward;
                }
                else if (disableCameraTracking && windowsHandAttachmentPoint == null && debugMode)
                {
                    Debug.LogWarning("[DivinationSystem] disableCameraTracking=true but windowsHandAttachmentPoint is null, throw direction fallback to camera/player source.");
                }
            }
            else if (throwDirectionSource == ThrowDirectionSource.PlayerController)
            {
                // 使用玩家控制器的 forward 方向
                baseDirection = PlatformManager.Instance.GetCurrentRig().forward;
            }

            // 添加水平方向隨機偏移（圍繞 Y 軸旋轉）
            float horizontalAngle = UnityEngine.Random.Range(-horizontalSpreadAngle, horizontalSpreadAngle);
            // With horizontalSpreadAngle 15 and a draw of 10, a base of world forward becomes
            // about (0.17, 0, 0.98).
            baseDirection = Quaternion.AngleAxis(horizontalAngle, Vector3.up) * baseDirection;

            // 添加垂直方向隨機偏移與倍數
            float verticalAngleRaw = UnityEngine.Random.Range(verticalSpreadAngle.x, verticalSpreadAngle.y) * verticalAngleMultiplier;

            // 獲取垂直旋轉軸（與當前方向垂直的水平軸）
            Vector3 verticalAxis = Vector3.Cross(baseDirection, Vector3.up).normalized;
            // The cross product is zero only when the direction is parallel to world up, such as a
            // camera looking straight down. Crossing with world right then gives a usable axis.
            if (verticalAxis == Vector3.zero)
            {
                // 如果當前方向是垂直的，使用其他軸
                verticalAxis = Vector3.Cross(baseDirection, Vector3.right).normalized;
            }

            // 應用垂直角度偏移
            baseDirection = Quaternion.AngleAxis(verticalAngleRaw, verticalAxis) * baseDirection;

            // 根據倍數限制最終方向的 Y 分量上限
            float yClamp = verticalAngleMultiplier > 1f ? 0.7f : 0.3f;
            // The cap is 0.7 when verticalAngleMultiplier exceeds 1 (HighAndClose sets 1.5) and
            // 0.3 otherwise. Clamping before normalizing lowers the elevation: (0, 0.8, 0.6)
            // becomes (0, 0.3, 0.6), then about (0, 0.45, 0.89).
            if (baseDirection.y > yClamp)
            {
                baseDirection.y = yClamp;
            }

            baseDirection.Normalize();
            return baseDirection;
        }

        /// <summary>
        /// Per-frame counterpart to OnJiaoStopped, polled from UpdateState during WaitingForResult.
        /// The flow advances even without a stop event, and this method also owns the safety
        /// timeout.
        /// </summary>
        private void CheckJiaoStopped()
        {
            // 如果不在等待結果狀態，直接返回
            if (CurrentState != DivinationGameState.WaitingForResult || isRecordingResult)
                return;

            if (jiao1Controller == null || jiao2Controller == null)
                return;

            // **安全機制：如果等待時間過長，強制停止並記錄結果**
            float elapsedWaitingTime = Time.time - waitingForResultStartTime;
            if (elapsedWaitingTime >= waitingForResultTimeout)
            {
                if (!bothJiaoStopped)
                {
                    bothJiaoStopped = true;
                    Debug.LogWarning($"[DivinationSystem] ⏱️ Safety timeout ({waitingForResultTimeout}s) reached! " +
                                   $"Force stopping both Jiao. Elapsed: {elapsedWaitingTime:F2}s");
                    
                    // 強制停止兩個筊
                    jiao1Controller.ForceStop();
                    jiao2Controller.ForceStop();
                    
                    // 立即開始記錄結果
                    CurrentState = DivinationGameState.RecordingResult;
                }
                return;
            }

            // 檢查兩個筊是否都已停止
            if (jiao1Controller.IsStopped && jiao2Controller.IsStopped && !bothJiaoStopped)
            {
                bothJiaoStopped = true;
                
                if (debugMode)
                {
                    Debug.Log($"[DivinationSystem] ✅ Both Jiao stopped normally at {elapsedWaitingTime:F2}s, " +
                              $"transitioning to RecordingResult");
                }
                
                CurrentState = DivinationGameState.RecordingResult;
            }
        }

        /// <summary>
        /// 記錄回合結果
        /// </summary>
        private async UniTask RecordResult()
        {
            // 防止重複進入
            if (isRecordingResult)
            {
                if (debugMode)
                {
                    Debug.LogWarning("[DivinationSystem] RecordResult already in progress, skipping duplicate call");
                }
                return;
            }
            
            isRecordingResult = true; // 標記開始記錄結果（提前標記，確保 OnJiaoStopped 能攔截）
            

            if (debugMode)
            {
                Debug.Log("[DivinationSystem] Starting result calculation (will wait for full stabilization)...");
            }

            // 等待然後判斷結果（CalculateJiaoResult 內部已經包含完整的檢查邏輯，會等待直到兩個筊都停穩）
            roundResult = await CalculateJiaoResult();
            
            // 記錄結果
            results.Add(roundResult);
            // currentRound counts completed rounds, so after the third recording it is 3 and
            // CheckRoundComplete ends a ThreeRounds game.
            currentRound++;
            currentRoundDisplay = currentRound;
            
            // 更新結果計數
            UpdateResultCount(roundResult);
            UpdateResultCountUI();
            
            if (debugMode)
            {
                Debug.Log($"[DivinationSystem] Round {currentRound}: {roundResult}");
            }
            

            // 停留等待玩家按下手柄按鈕，準備下一個回合
            if (debugMode)
            {
                Debug.Log("[DivinationSystem] Waiting for player to press controller button to continue...");
            }
            // The round does not advance until a press, and the round-result panel stays up
            // meanwhile. HandleInput drops presses during this wait because the RecordingResult
            // enter handler set isWaitingForButtonPress.
            await WaitForControllerButtonPress();
            
            // 隱藏每回合結果UI
            HideRoundResultUI();
            
            // 重置標記
            isRecordingResult = false;
            // isRecordingResult is cleared before the transition so the next round's stop handling
            // is not blocked. ThrowJiao also clears it on every throw.
            CurrentState = DivinationGameState.CheckingRound;
        }

        /// <summary>
        /// 等待玩家按下任意button，準備下一個回合
        /// </summary>
        private async UniTask WaitForControllerButtonPress()
        {
            // 顯示每回合結果UI
            ShowRoundResultUI();

            // Polls CheckButtonPressed once per frame with no timeout, so the task lasts until a
            // real or simulated press.
            await UniTask.WaitUntil(() => CheckButtonPressed());

            if (debugMode)
            {
                Debug.Log("[DivinationSystem] Button pressed, continuing to next round");
            }
        }
        /// <summary>
        /// 更新結果計數
        /// </summary>
        private void UpdateResultCount(JiaoResult result)
        {
            // A value outside the three members changes no counter.
            switch (result)
            {
                case JiaoResult.ShengJiao:
                    shengJiaoCount++;
                    break;
                case JiaoResult.XiaoJiao:
                    xiaoJiaoCount++;
                    break;
                case JiaoResult.YinJiao:
                    yinJiaoCount++;
                    break;
            }
        }

        /// <summary>
        /// 計算筊的結果（等待兩個筊都完全停穩後再判斷）
        /// </summary>
        private async UniTask<JiaoResult> CalculateJiaoResult()
        {
            // Waits in three stages. It first waits up to 2 s for both controllers to report
            // stopped, force-stopping any that have not. It then waits resultObservationDelay and
            // reads IsFlatSideUp once per jiao, so with defaults the faces are read at most about
            // 4 s after entry.
            if (jiao1Controller == null || jiao2Controller == null)
            {
                Debug.LogError("[DivinationSystem] Cannot calculate result - controllers are null!");
                return JiaoResult.YinJiao; // 默認返回陰筊
            }

            // 第一步：等待兩個筊都停止（最多等待 2 秒，防止卡死）
            float waitStart = Time.time;
            if (debugMode)
            {
                Debug.Log("[DivinationSystem] Waiting for both Jiao to be fully stopped...");
            }
            await UniTask.WaitUntil(() => 
            {
                return (Time.time - waitStart >= 2f) || 
                       (jiao1Controller != null && jiao2Controller != null && 
                        jiao1Controller.IsStopped && jiao2Controller.IsStopped);
            });

            if (jiao1Controller == null || jiao2Controller == null || 
                !jiao1Controller.IsStopped || !jiao2Controller.IsStopped)
            {
                Debug.LogWarning("[DivinationSystem] ⏱️ CalculateJiaoResult timed out, force stopping remaining Jiao");
                if (jiao1Controller != null && !jiao1Controller.IsStopped)
                {
                    jiao1Controller.ForceStop();
                }
                if (jiao2Controller != null && !jiao2Controller.IsStopped)
                {
                    jiao2Controller.ForceStop();
                }
            }
            else if (debugMode)
            {
                Debug.Log("[DivinationSystem] Both Jiao confirmed stopped, checking velocities...");
            }

            // 第二步：額外延遲確保物理模擬穩定
            await UniTask.Delay((int)(resultObservationDelay * 1000));

            // 第三步：檢測是否為平面向上（確保此時筊完全穩定）
            bool jiao1FlatUp = jiao1Controller.IsFlatSideUp;
            bool jiao2FlatUp = jiao2Controller.IsFlatSideUp;

            // Maps the number of flat sides up to a result: none gives YinJiao (1 point), exactly
            // one gives ShengJiao (3), and both give XiaoJiao (2).
            if (debugMode)
            {
                Debug.Log($"[DivinationSystem] Final result - Jiao1 FlatUp: {jiao1FlatUp}, Jiao2 FlatUp: {jiao2FlatUp}");
            }


            // 根據結果判斷卦象（參考實際擲筊規則）
            if (!jiao1FlatUp && !jiao2FlatUp)
            {
                // 兩個筊都不是平面向上   陰筊
                return JiaoResult.YinJiao;
            }
            else if ((jiao1FlatUp && !jiao2FlatUp) || (!jiao1FlatUp && jiao2FlatUp))
            {
                // 一個平面向上，一個凸面向上   聖筊：互為一正一反
                return JiaoResult.ShengJiao;
            }
            else
            {
                // 兩個筊都平面向上   笑筊
                return JiaoResult.XiaoJiao;
            }
        }

        // ==================== Final Result ====================

        private int CalculateTotalScore()
        {
            // Sums the enum values of every recorded round: ShengJiao, ShengJiao, XiaoJiao gives 3
            // + 3 + 2 = 8. With no results it is 0.
            int total = 0;
            foreach (var result in results)
            {
                total += (int)result;
            }
            return total;
        }

        private FinalResult GetFinalResult(int score)
        {
            // Compares the average per round with fixed cut-offs. 8 over ThreeRounds is 2.67,
            // which gives ZhongJi, and a single YinJiao round averages 1 and gives XiaoJi. Since
            // no round scores above 3, reaching DaJi with TotalRounds results needs every one of
            // them to be ShengJiao.
            float average = (float)score / TotalRounds;
            if (average >= 3f)
                return FinalResult.DaJi;
            else if (average >= 2f)
                return FinalResult.ZhongJi;
            else
                return FinalResult.XiaoJi;
        }

        private string GetJiaoResultName(JiaoResult result)
        {
            // Looks up an I2 term named after the member. A non-empty translation has trailing
            // full-width or ASCII colons removed, then surrounding whitespace, so "Sheng Jiao:"
            // becomes "Sheng Jiao". A translation ending in ": " keeps its colon, because the
            // space is only trimmed after the colons. A null or empty translation falls back to
            // the built-in names below.
            string termKey = result switch
            {
                JiaoResult.ShengJiao => "ShengJiao",
                JiaoResult.XiaoJiao => "XiaoJiao",
                JiaoResult.YinJiao => "YinJiao",
                _ => ""
            };

            if (string.IsNullOrEmpty(termKey))
                return "";

            string translated = LocalizationManager.GetTranslation(termKey);
            if (!string.IsNullOrEmpty(translated))
            {
                // 去除結尾的冒號，取出純名稱
                return translated.TrimEnd('：', ':').Trim();
            }

            // 若找不到 term，退回到直接的漢字輸出
            return result switch
            {
                JiaoResult.ShengJiao => "聖筊",
                JiaoResult.XiaoJiao => "笑筊",
                JiaoResult.YinJiao => "陰筊",
                _ => ""
            };
        }

        private string GetResultText(FinalResult result, int score)
        {
            LocalizedString locStr;
            switch (result)
            {
                case FinalResult.DaJi:
                    locStr = daJiResultText;
                    break;
                case FinalResult.ZhongJi:
                    locStr = zhongJiResultText;
                    break;
                case FinalResult.XiaoJi:
                    locStr = xiaoJiResultText;
                    break;
                default:
                    return "";
            }

            // mTerm is the I2 term key set in the inspector. With none set, a built-in text with
            // the score appended is returned and no lookup happens.
            string locKey = locStr.mTerm;
            if (string.IsNullOrEmpty(locKey))
            {
                // Fallback
                switch (result)
                {
                    case FinalResult.DaJi:
                        return $"在這次模擬擲筊體驗中，你的願望很有可能得到了神明的允諾！恭喜！\n總分：{score}";
                    case FinalResult.ZhongJi:
                        return $"在這次模擬擲筊體驗中，神明覺得還需要考慮一下的願望是否得到允諾。\n（這只是模擬體驗，請別太在意結果。）\n總分：{score}";
                    case FinalResult.XiaoJi:
                        return $"在這次模擬擲筊體驗中，神明也許不太允諾你的願望。\n（這只是模擬體驗，請別太在意結果。）\n總分：{score}";
                    default:
                        return "";
                }
            }

            // I2 Localization: [Score] 參數
            string translation = LocalizationManager.GetTranslation(locKey);
            
            // 傳入 Score 參數並替換
            Dictionary<string, object> paramsDict = new Dictionary<string, object>();
            paramsDict.Add("Score", score);
            // Replaces the Score parameter, written {[Score]} per the field tooltips, with the
            // total. A total of 8 is inserted as 8.
            LocalizationManager.ApplyLocalizationParams(ref translation, paramsDict);

            return translation;
        }

        // ==================== Player Movement Control ====================

        private void DisablePlayerMovement()
        {
            // Hands the camera flags and forced-view settings to
            // PlayerController.ApplyDivinationStateMovementPolicy. EnablePlayerMovement calls
            // ClearStateMovementPolicy instead.
            if (globalPlayerController != null)
            {
                globalPlayerController.ApplyDivinationStateMovementPolicy(
                    disableCameraTracking,
                    useForcedCameraView,
                    forcedCameraTransform,
                    forcedCameraPosition,
                    forcedCameraRotation);
                if (debugMode)
                {
                    Debug.Log($"[DivinationSystem] Player entered divination mode via PlayerController (disableCameraTracking={disableCameraTracking}, useForcedCameraView={useForcedCameraView})");
                }
            }
            else
            {
                Debug.LogError("[DivinationSystem] Cannot disable player movement - globalPlayerController is null");
            }
        }

        private void EnablePlayerMovement()
        {
            if (globalPlayerController != null)
            {
                globalPlayerController.ClearStateMovementPolicy();
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Player exited divination mode via PlayerController");
                }
            }
            else
            {
                Debug.LogError("[DivinationSystem] Cannot enable player movement - globalPlayerController is null");
            }
        }

        private void TeleportPlayer()
        {
            // Makes the same teleport call as TransitionToTeleporting, but logs each missing
            // reference separately.
            if (globalPlayerController != null && teleportTarget != null)
            {
                globalPlayerController.TeleportToPositionSystem(teleportTarget, true);
                if (debugMode)
                {
                    Debug.Log($"[DivinationSystem] Player teleported to {teleportTarget.position}");
                }
            }
            else
            {
                if (globalPlayerController == null)
                {
                    Debug.LogError("[DivinationSystem] Cannot teleport - globalPlayerController is null");
                }
                if (teleportTarget == null)
                {
                    Debug.LogError("[DivinationSystem] Cannot teleport - teleportTarget is null");
                }
            }
        }

        [System.Obsolete("建議使用 PlayerController 的統一接口來控制視角")]
        private void ApplyForcedCameraView()
        {
            if (debugMode)
            {
                Debug.LogWarning("[DivinationSystem] ApplyForcedCameraView is deprecated - consider using PlayerController interface");
            }
        }

        // ==================== State Management ====================

        private void UpdateState()
        {
            // This runs every frame. StartGame moves at once to Teleporting in the async call, so
            // it is dispatched only once. CheckingRound starts a task on each frame until the first
            // leaves the state after its 500 ms wait (or at once after the last round).
            switch (CurrentState)
            {
                case DivinationGameState.StartGame:
                    TransitionToTeleporting().Forget();
                    break;

                case DivinationGameState.HoldingJiao:
                    // 手上持有筊時，讓筊跟隨手的位置
                    UpdateJiaoFollowHand();
                    break;

                case DivinationGameState.WaitingForResult:
                    // 持續檢查筊是否停止
                    CheckJiaoStopped();
                    break;

                case DivinationGameState.CheckingRound:
                    // 檢查是否完成回合
                    CheckRoundComplete().Forget();
                    break;
            }
        }

        /// <summary>
        /// Tasks started here with Forget run concurrently. For WaitingForJiaoPickup,
        /// RecordingResult and ShowingResult, the started task performs the next transition itself.
        /// Most states pause the robot guide again, and only ExitGameRoutine resumes it.
        /// </summary>
        private void OnStateEnter(DivinationGameState state)
        {
            if (debugMode)
            {
                Debug.Log($"[DivinationSystem] Entering state: {state}");
            }

            switch (state)
            {
                case DivinationGameState.StartGame:
                    PauseRobotGuide();
                    break;

                case DivinationGameState.Idle:
                    ResetGame();
                    HideResultCountUI();
                    PauseRobotGuide();
                    isWaitingForButtonPress = false;
                    break;

                case DivinationGameState.Introduction:
                    ShowIntroductionUI();
                    ShowResultCountUI();
                    HideFinalResultUI(); // 第二輪之後第一次顯示 UI 時，關掉上次遺留的結果 UI（含停留在其上的 VR 指標）
                    PauseRobotGuide();
                    isWaitingForButtonPress = false;
                    break;

                case DivinationGameState.WaitingForJiaoPickup:
                    SpawnJiaoToHand().Forget();
                    PauseRobotGuide();
                    break;

                case DivinationGameState.HoldingJiao:
                    ShowThrowHintUI();
                    PauseRobotGuide();
                    break;

                case DivinationGameState.Throwing:
                    // Throwing and the later busy states set this so HandleInput drops presses
                    // until a state that clears it.
                    isWaitingForButtonPress = true;
                    break;

                case DivinationGameState.WaitingForResult:
                    isWaitingForButtonPress = true;
                    waitingForResultStartTime = Time.time; // 記錄開始等待的時間
                    break;

                case DivinationGameState.RecordingResult:
                    // 移動筊到顯示結果位置
                    MoveJiaoToShowResult().Forget();
                    // 記錄結果（RecordResult 內部會負責等待玩家按下手柄按鈕後再前往下一個回合）
                    RecordResult().Forget();
                    PauseRobotGuide();
                    isWaitingForButtonPress = true;
                    break;

                case DivinationGameState.CheckingRound:
                    isWaitingForButtonPress = true;
                    break;

                case DivinationGameState.ShowingResult:
                    // Choice input stays off through ShowFinalResult's delay. The GameOver enter
                    // handler turns it on, and its exit handler turns it off again.
                    SetFinalResultChoiceInputActive(false);
                    HideRoundResultUI(); // 進入 ShowingResult 時確保 roundResultUI 關閉
                    MoveJiaoToIdlePosition().Forget(); // 讓筊回到 Idle 位置
                    ShowFinalResult().Forget();
                    HideResultCountUI(); // 隱藏結果計數 UI
                    PauseRobotGuide();
                    isWaitingForButtonPress = true;
                    break;

                case DivinationGameState.GameOver:
                    SetFinalResultChoiceInputActive(true);
                    isWaitingForButtonPress = false;
                    break;
            }
        }

        private void OnStateExit(DivinationGameState state)
        {
            if (debugMode)
            {
                Debug.Log($"[DivinationSystem] Exiting state: {state}");
            }

            // Exit handlers undo UI that the matching enter handler showed. They run before the
            // field changes, so CurrentState still reads the old state inside them.
            switch (state)
            {
                case DivinationGameState.Introduction:
                    HideIntroductionUI();
                    break;

                case DivinationGameState.HoldingJiao:
                    HideThrowHintUI();
                    break;

                case DivinationGameState.GameOver:
                    SetFinalResultChoiceInputActive(false);
                    break;
            }
        }

        // ==================== Public Methods ====================

        public void OnGameStartButtonPressed()
        {
            // The start event fires at once, while the state change waits a second in
            // PrepareToStartGame. A second press in that window raises the event again, but its
            // delayed check finds the state already past Idle.
            GameEventManager.Invoke(GameEvent.StartDivinationSystem);

            // 等待 1 秒過場後再開始遊戲
            PrepareToStartGame().Forget();
        }

        private async UniTask PrepareToStartGame()
        {
            await UniTask.Delay(1000);

            if (CurrentState == DivinationGameState.Idle)
            {
                CurrentState = DivinationGameState.StartGame;
            }
        }

        private async UniTask TransitionToTeleporting()
        {
            // The teleport is skipped without logging if the player controller or target is
            // missing, but Introduction still follows after the 500 ms wait.
            CurrentState = DivinationGameState.Teleporting;

            // 等待一段時間讓玩家看到即將傳送的提示
            await UniTask.Delay(waitToTeleportMilliseconds);

            // 傳送玩家到擲筊區域
            if (globalPlayerController != null && teleportTarget != null)
            {
                globalPlayerController.TeleportToPositionSystem(teleportTarget, true);
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Player teleported to divination area");
                }
            }

            await UniTask.Delay(500);

            // 傳送完成後，進入介紹狀態
            CurrentState = DivinationGameState.Introduction;
        }

        /// <summary>
        /// 處理介紹狀態下的按鈕按下（按 button 準備筊）
        /// </summary>
        private void OnIntroductionButtonPressed()
        {
            isWaitingForButtonPress = true;

            // 在介紹狀態下按 button，準備筊
            CurrentState = DivinationGameState.WaitingForJiaoPickup;
        }

        /// <summary>
        /// 處理手持筊狀態下的按鈕按下（按 button 拋出筊）
        /// </summary>
        private void OnThrowButtonPressed()
        {
            // Throwing is entered first; ThrowJiao then runs without awaiting and moves straight
            // to WaitingForResult. Throwing therefore lasts only within this call.
            isWaitingForButtonPress = true;

            // 按 button 拋出，進入拋出狀態
            CurrentState = DivinationGameState.Throwing;

            // 執行實際的拋出動作
            ThrowJiao().Forget();
        }

        private async UniTask CheckRoundComplete()
        {
            // currentRound already includes the round just recorded, so with ThreeRounds the third
            // recording ends the game here. Otherwise the next round starts from
            // WaitingForJiaoPickup, reusing the same jiao controllers.
            if (currentRound >= TotalRounds)
            {
                CurrentState = DivinationGameState.ShowingResult;
            }
            else
            {
                // 準備下一輪筊
                await ResetJiaoForNextRound();
                // Update starts this task on every frame of the wait, so only the first to finish
                // moves on while the state is still CheckingRound.
                if (CurrentState == DivinationGameState.CheckingRound)
                {
                    CurrentState = DivinationGameState.WaitingForJiaoPickup;
                }
            }
        }

        /// <summary>
        /// Only a 500 ms pause. The jiao are not moved here; on the next pickup they animate from
        /// the show-result spot into the hand.
        /// </summary>
        private async UniTask ResetJiaoForNextRound()
        {
            // 下一輪開始前的短暫等待
            await UniTask.Delay(500);
        }

        private async UniTask ShowFinalResult()
        {
            // Runs on entering ShowingResult, fills the result panel from results, and moves to
            // GameOver after finalResultDisplayDelay. For example, Yin, Sheng, Sheng give 7, an
            // average of 2.33 and ZhongJi, and the last-throw label shows the ShengJiao name.
            int totalScore = CalculateTotalScore();
            totalScoreDisplay = totalScore;
            FinalResult finalResult = GetFinalResult(totalScore);

            if (resultUI != null)
            {
                resultUI.SetActive(true);
            }

            // 顯示最後一次擲筊結果名稱（聖筊／笑筊／陰筊），在 Result Description 上方
            if (lastRoundResultNameText != null)
            {
                lastRoundResultNameText.text = results.Count > 0
                    ? GetJiaoResultName(results[results.Count - 1])
                    : "";
            }

            // 設置結果文字
            if (resultText != null)
            {
                resultText.text = GetResultText(finalResult, totalScore);
            }

            // 等待指定的延遲時間後再允許玩家按下按鈕
            if (debugMode)
            {
                Debug.Log($"[DivinationSystem] Showing final result, waiting {finalResultDisplayDelay} seconds before enabling result choices...");
            }
            await UniTask.Delay((int)(finalResultDisplayDelay * 1000));

            // 延遲結束，允許玩家選擇重來或離開
            if (debugMode)
            {
                Debug.Log("[DivinationSystem] Final result display complete, player can now choose restart or exit");
            }
            CurrentState = DivinationGameState.GameOver;
        }

        public void OnRestartButtonPressed()
        {
            // The reset runs before the state change, so the Introduction enter handler refreshes
            // the count texts from zeroed counters. The GameOver exit handler then disables the
            // choice input a second time.
            SetFinalResultChoiceInputActive(false);
            ResetGame();
            // 重來時直接到 Introduction，不需要重新傳送（玩家已經在擲筊區域）
            CurrentState = DivinationGameState.Introduction;
        }

        public void OnExitButtonPressed()
        {
            if (isExitTransitionRunning)
            {
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Exit ignored - transition already running");
                }
                return;
            }

            // Choice input is turned off before the routine starts, so the result buttons cannot
            // be clicked again during the fade.
            SetFinalResultChoiceInputActive(false);
            ExitGameRoutine().Forget();
        }

        private async UniTask ExitGameRoutine()
        {
            // The Idle transition runs ResetGame and pauses the guide through OnStateEnter.
            // ResumeRobotGuide comes after it, so the guide ends up following again, and the extra
            // ResetGame runs once more after the teleport. The finally block clears the re-entry
            // flag even if a fade throws.
            isExitTransitionRunning = true;
            isWaitingForButtonPress = true;

            try
            {
                await FadeCanvasController.FadeInAllAsync(0f);
                await UniTask.NextFrame();

                // EndDivinationSystem is raised before the state returns to Idle, so its listeners
                // run while the previous state is still current.
                GameEventManager.Invoke(GameEvent.EndDivinationSystem);
                CurrentState = DivinationGameState.Idle;

                if (globalPlayerController != null && returnPosition != null)
                {
                    globalPlayerController.TeleportToPositionSystem(returnPosition, true);
                    if (debugMode)
                    {
                        Debug.Log("[DivinationSystem] Player teleported back to return position");
                    }
                }

                ResumeRobotGuide();
                ResetGame();

                await UniTask.Delay(100);
                await FadeCanvasController.FadeOutAllAsync(0f);
            }
            finally
            {
                isExitTransitionRunning = false;
            }
        }

        private void SetFinalResultChoiceInputActive(bool active)
        {
            // The buttons toggle on every platform. The cursor toggles only on Windows and the
            // right-hand pointer only on VR, both judged by PlatformManager.CurrentPlatform rather
            // than the input provider.
            SetFinalResultButtonsInteractable(active);
            SetFinalResultCursorVisible(active);
            SetFinalResultPointerActive(active);
        }

        private void SetFinalResultButtonsInteractable(bool active)
        {
            if (restartButton != null)
            {
                restartButton.interactable = active;
            }

            if (exitButton != null)
            {
                exitButton.interactable = active;
            }
        }

        private void SetFinalResultCursorVisible(bool active)
        {
            if (!IsCurrentPlatform(PlatformType.Windows) || globalPlayerController == null)
            {
                return;
            }

            if (active)
            {
                globalPlayerController.ShowCursorOnly();
            }
            else
            {
                globalPlayerController.HideCursorOnly();
            }
        }

        private void SetFinalResultPointerActive(bool active)
        {
            if (!IsCurrentPlatform(PlatformType.VR) || resultPointerActivator == null)
            {
                return;
            }

            if (active)
            {
                resultPointerActivator.Activate(HVRHandSide.Right);
            }
            else
            {
                resultPointerActivator.Deactivate(HVRHandSide.Right);
            }
        }

        private static bool IsCurrentPlatform(PlatformType platformType)
        {
            // False when there is no PlatformManager, so neither the cursor nor the pointer is
            // touched in that case.
            return PlatformManager.Instance != null && PlatformManager.Instance.CurrentPlatform == platformType;
        }

        /// <summary>
        /// 重置遊戲所有數據
        /// </summary>
        private void ResetGame()
        {
            // 清除結果列表
            results.Clear();

            // 重置計數
            currentRound = 0;
            currentRoundDisplay = 0;
            totalScoreDisplay = 0;

            // 重置狀態標記
            isWaitingForButtonPress = false;
            // Clearing all three flags here lets Idle, restart and exit begin from the same
            // starting conditions.
            bothJiaoStopped = false;
            isRecordingResult = false;

            // 重置結果計數
            shengJiaoCount = 0;
            xiaoJiaoCount = 0;
            yinJiaoCount = 0;
            UpdateResultCountUI(); // 更新UI顯示
            
            // 隱藏拋出提示 UI
            HideThrowHintUI();

            // 取消事件訂閱（防止重複訂閱導致多次觸發）
            if (jiao1Controller != null)
            {
                // SpawnJiaoToHand subscribes again on every pickup, so each reset unsubscribes.
                // Otherwise the idle blocks would still report their stops to the system.
                jiao1Controller.OnStopped -= OnJiaoStopped;
            }
            if (jiao2Controller != null)
            {
                jiao2Controller.OnStopped -= OnJiaoStopped;
            }

            // 將筊移動到 Idle 位置
            SnapJiaoToIdlePosition();

            // 清空 JiaoController 引用，避免在下一次開始前使用 stale 引用
            jiao1Controller = null;
            // Nulling these makes the next pickup fetch the controllers again. It happens after
            // the unsubscribe above, which needs the references.
            jiao2Controller = null;

            // 隱藏遊戲結束UI
            if (resultUI != null)
            {
                resultUI.SetActive(false);
            }

            // 清除最後一次擲筊結果名稱文字
            if (lastRoundResultNameText != null)
            {
                lastRoundResultNameText.text = "";
            }

            // 關閉遊戲介紹UI
            if (introductionUI != null)
            {
                introductionUI.SetActive(false);
            }
        }

        // ==================== UI Management ====================

        private void ShowIntroductionUI()
        {
            if (introductionUI != null)
            {
                introductionUI.SetActive(true);
            }
        }

        private void HideIntroductionUI()
        {
            if (introductionUI != null)
            {
                introductionUI.SetActive(false);
            }
        }

        /// <summary>
        /// 顯示拋出提示 UI
        /// </summary>
        private void ShowThrowHintUI()
        {
            if (throwHintUI != null)
            {
                throwHintUI.SetActive(true);
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Show throw hint UI");
                }
            }
        }

        /// <summary>
        /// 隱藏拋出提示 UI
        /// </summary>
        private void HideThrowHintUI()
        {
            if (throwHintUI != null)
            {
                throwHintUI.SetActive(false);
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Hide throw hint UI");
                }
            }
        }

        /// <summary>
        /// 顯示結果計數 UI
        /// </summary>
        private void ShowResultCountUI()
        {
            if(showResultCountUI && resultCountUI != null)
            {
                resultCountUI.SetActive(true);
            }
            UpdateResultCountUI();
        }

        /// <summary>
        /// 隱藏結果計數 UI
        /// </summary>
        private void HideResultCountUI()
        {
            if (resultCountUI != null)
            {
                resultCountUI.SetActive(false);
            }
        }

        /// <summary>
        /// 更新結果計數 UI
        /// </summary>
        private void UpdateResultCountUI()
        {
            // Refreshes every Text in the three lists from the counters. ResetGame,
            // ShowResultCountUI and each recorded round call it.
            shengJiaoCountTexts.ForEach(text => text.text = shengJiaoCount.ToString());
            xiaoJiaoCountTexts.ForEach(text => text.text = xiaoJiaoCount.ToString());
            yinJiaoCountTexts.ForEach(text => text.text = yinJiaoCount.ToString());
        }

        /// <summary>
        /// 顯示每回合結果UI
        /// </summary>
        private void ShowRoundResultUI()
        {
            if (roundResultUI != null)
            {
                roundResultUI.SetActive(true);

                // This local string hides the resultText field, which is the final panel's Text.
                // Each LocalizedString is assigned through its implicit conversion to string.
                string resultText = "";
                switch (roundResult)
                {
                    case JiaoResult.ShengJiao:
                        resultText = shengJiaoResultText;
                        break;
                    case JiaoResult.XiaoJiao:
                        resultText = xiaoJiaoResultText;
                        break;
                    case JiaoResult.YinJiao:
                        resultText = yinJiaoResultText;
                        break;
                }

                roundResultText.text = resultText;
                Debug.Log("[DivinationSystem] Show Round Result UI "+ resultText);
            }
        }

        /// <summary>
        /// 隱藏每回合結果UI
        /// </summary>
        private void HideRoundResultUI()
        {
            if (roundResultUI != null)
            {
                roundResultUI.SetActive(false);
                Debug.Log("[DivinationSystem] Hide Round Result UI.");
            }
        }

        /// <summary>
        /// 顯示最終結果UI（大吉/中吉/小吉）
        /// </summary>
        private void ShowFinalResultUI()
        {
            if (resultUI != null)
            {
                resultUI.SetActive(true);
            }
        }

        /// <summary>
        /// 隱藏最終結果UI（避免停留到下一輪）
        /// </summary>
        private void HideFinalResultUI()
        {
            // Does the same to resultUI as ResetGame. The Introduction enter handler calls it so a
            // restart starts without the previous final panel.
            if (resultUI != null)
            {
                resultUI.SetActive(false);
            }
        }

        // ==================== Robot Guide Control ====================
        /// <summary>
        /// 暫停機器人導覽系統跟隨
        /// </summary>
        private void PauseRobotGuide()
        {
            // Does nothing when no RobotGuideSystem instance exists, so the minigame also runs
            // without a guide in the scene.
            var robotGuide = RobotGuideSystem.RobotGuideSystem.Instance;
            if (robotGuide != null)
            {
                robotGuide.PauseFollowing();
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Paused Robot Guide following");
                }
            }

        }

        /// <summary>
        /// 恢復機器人導覽系統跟隨
        /// </summary>
        private void ResumeRobotGuide()
        {
            var robotGuide = RobotGuideSystem.RobotGuideSystem.Instance;
            if (robotGuide != null)
            {
                robotGuide.ResumeFollowing();
                if (debugMode)
                {
                    Debug.Log("[DivinationSystem] Resumed Robot Guide following");
                }
            }

        }

    }
    }
