/*
 * Each frame, a ray is cast from the active camera along its view direction, and a target hit
 * continuously for the dwell time is shown; losing the hit or switching target hides it. This
 * per-frame work runs only while at least one trigger zone is registered: the first zone
 * subscribes OnUpdateHandler to GameManager.OnUpdate, and the last one leaving clears targets and
 * unsubscribes. The hit handlers share one gaze timer and at most one current target, either a
 * group or a single point, and ClearCurrentTargets resets all three together.
 */
using ELSALIA.Platform;
using UnityEngine;
namespace ELSALIA.InfoPopupSystem
{
    /// <summary>
    /// InfoPopup 偵測器（單例）
    /// 掛在場景 root，每幀偵測玩家視線，觸發 InfoPoint / InfoPointGroup 的 Show/Hide
    /// 
    /// Update 訂閱機制：
    /// - TriggerZone 進入時 → 訂閱 GameManager.OnUpdate
    /// - 最後一個 TriggerZone 離開時 → 取消訂閱（TargetZones 清空時代表不需要檢測）
    /// 
    /// 架構：
    /// - InfoPointGroup （群組）
    ///   └── 配合 Collider 或 Trigger Zone
    /// - InfoPoint  （單獨資訊點）
    ///   └── 配合 Collider + Dwell Time
    /// 
    /// 用法：
    /// 1. 場景中建立空 GameObject 掛本 script
    /// 2. 建立 InfoPopupTriggerZone 子物件（group 用回收區、單獨範圍用 Collider）
    /// 3. InfoPoint / InfoPointGroup 自行掛 Collider（建議掛在 TriggerZone 子物件上）
    /// 4. 建議建立專屬 Layer（如 "InfoPoint"）減少 raycast 範圍
    /// </summary>
    public class InfoPopupDetector : MonoBehaviour
    {
        /// <summary>
        /// Awake sets this on every detector, so the last one to wake wins; OnDestroy clears it
        /// only while it still points at this instance.
        /// </summary>
        public static InfoPopupDetector Instance { get; private set; }
        [Tooltip("最大偵測距離")]
        [SerializeField] private float maxDistance = 15f;

        [Tooltip("注視多久後才觸發顯示 (秒)")]
        [SerializeField] private float dwellTime = 0.5f;

        [Tooltip("偵測 Layer（建議專門建立一個 InfoPoint Layer）")]
        [SerializeField] private LayerMask detectionLayer = ~0;

        [SerializeField] private bool debugMode = false;

        private InfoPoint      currentSingleTarget;
        private InfoPointGroup currentGroupTarget;
        /// <summary>
        /// Seconds of unbroken gaze on the current target. The first frame on a new target sets it
        /// to 0 instead of adding, so with dwellTime 0.5 at 60 fps the popup shows about 30 frames
        /// after that first frame.
        /// </summary>
        private float gazeTimer;

        /// <summary>
        /// A zone registered twice counts once, and the set's count alone decides whether updates
        /// are subscribed.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<InfoPopupTriggerZone> activeZones = new System.Collections.Generic.HashSet<InfoPopupTriggerZone>();
        private bool isSubscribed = false;

        private Camera cam;
        private int ActiveZoneCount => activeZones.Count;

        #region Unity Methods

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            if (PlatformManager.Instance != null)
            {
                // The camera is read only here; while it stays null, OnUpdateHandler returns at
                // once every frame.
                cam  = PlatformManager.Instance.ActiveCamera;
            }
            
        }

        private void OnEnable()
        {
            // A detector enabled again while zones are still registered resumes its detection.
            if (activeZones.Count > 0)
            {
                SubscribeToUpdate();
            }
        }

        private void OnDisable()
        {
            // Registered zones are kept on disable, which lets OnEnable resume detection.
            UnsubscribeFromUpdate();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        #endregion

        #region TriggerZone 管理

        /// <summary>
        /// TriggerZone 進入時呼叫，訂閱 Update（避免遞迴註冊）
        /// </summary>
        public void RegisterZone(InfoPopupTriggerZone zone)
        {
            // Subscription happens only when the set goes from empty to non-empty; re-adding a
            // present zone changes nothing.
            bool wasEmpty = activeZones.Count == 0;
            activeZones.Add(zone);

            if (debugMode) Debug.Log($"[InfoPopupDetector] Zone registered: {zone.name} (active: {activeZones.Count})");

            if (wasEmpty && activeZones.Count > 0)
            {
                SubscribeToUpdate();
            }
        }

        /// <summary>
        /// TriggerZone 離開時呼叫
        /// </summary>
        public void UnregisterZone(InfoPopupTriggerZone zone)
        {
            activeZones.Remove(zone);

            if (debugMode) Debug.Log($"[InfoPopupDetector] Zone unregistered: {zone.name} (active: {activeZones.Count})");

            if (activeZones.Count == 0)
            {
                // Shown popups are hidden before updates stop, because no later frame would run to
                // hide them.
                ClearCurrentTargets();
                UnsubscribeFromUpdate();
            }
        }

        private void SubscribeToUpdate()
        {
            // The flag becomes true only when GameManager exists, so a call made without one can
            // be retried later; unsubscribing likewise leaves the flag set if GameManager is gone.
            if (isSubscribed) return;
            if (GameManager.Instance != null)
            {
                GameManager.Instance.OnUpdate += OnUpdateHandler;
                isSubscribed = true;
                if (debugMode) Debug.Log("[InfoPopupDetector] Subscribed to GameManager.OnUpdate");
            }
        }

        private void UnsubscribeFromUpdate()
        {
            if (!isSubscribed) return;
            if (GameManager.Instance != null)
            {
                GameManager.Instance.OnUpdate -= OnUpdateHandler;
                isSubscribed = false;
                if (debugMode) Debug.Log("[InfoPopupDetector] Unsubscribed from GameManager.OnUpdate");
            }
        }

        #endregion

        #region 偵測邏輯

        private void OnUpdateHandler()
        {
            if (cam == null) return;

            Ray ray = new Ray(cam.transform.position, cam.transform.forward);

            // Only the nearest hit within maxDistance on detectionLayer counts, so a closer
            // collider on that layer hides points behind it.
            if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, detectionLayer))
            {
                TryHandleHit(hit);
            }
            else
            {
                ClearCurrentTargets();
            }
        }

        private void TryHandleHit(RaycastHit hit)
        {
            // The group lookup searches parents and runs first, so a collider under a group counts
            // as that group even if it carries an InfoPoint; the single lookup checks only the hit
            // collider itself.
            var group = hit.collider.GetComponentInParent<InfoPointGroup>();
            if (group != null)
            {
                HandleGroupHit(group);
                return;
            }

            var single = hit.collider.GetComponent<InfoPoint>();
            if (single != null)
            {
                HandleSingleHit(single);
                return;
            }

            ClearCurrentTargets();
        }

        private void HandleGroupHit(InfoPointGroup group)
        {
            if (group == currentGroupTarget)
            {
                gazeTimer += Time.deltaTime;
                if (debugMode) Debug.Log($"{Time.frameCount} [InfoPopupDetector] Gazing at group {group.name}: {gazeTimer:F2}s / {dwellTime:F2}s (IsShowing: {group.IsShowing})");

                // IsShowing gates ShowAll, so staying on the group after it is shown only keeps
                // growing the timer.
                if (gazeTimer >= dwellTime && !group.IsShowing)
                {
                    group.ShowAll();
                    if (debugMode) Debug.Log($"[InfoPopupDetector] Show group: {group.name}");

                }
            }
            else
            {
                if (debugMode) Debug.Log($"{Time.frameCount} [InfoPopupDetector] New group target: {group.name} (clearing previous)");
                // Switching target hides the old one and restarts the count from this frame.
                ClearCurrentTargets();
                currentGroupTarget = group;
                gazeTimer = 0f;
            }
        }

        private void HandleSingleHit(InfoPoint single)
        {
            if (single == currentSingleTarget)
            {
                gazeTimer += Time.deltaTime;
                if (debugMode) Debug.Log($"{Time.frameCount} [InfoPopupDetector] Gazing at {single.name}: {gazeTimer:F2}s / {dwellTime:F2}s (IsVisible: {single.IsVisible})");

                // Showing happens once per gaze; the timer keeps growing afterwards until the
                // target changes or is lost.
                if (gazeTimer >= dwellTime && !single.IsVisible)
                {
                    single.Show();
                    if (debugMode) Debug.Log($"[InfoPopupDetector] Show single: {single.name}");
                }
            }
            else
            {
                if (debugMode) Debug.Log($"{Time.frameCount} [InfoPopupDetector] New target: {single.name} (clearing previous)");
                ClearCurrentTargets();
                currentSingleTarget = single;
                gazeTimer = 0f;
            }
        }

        private void ClearCurrentTargets()
        {
            if (debugMode) Debug.Log($"{Time.frameCount} [InfoPopupDetector] ClearCurrentTargets");
            if (currentGroupTarget != null)
            {
                currentGroupTarget.HideAll();
                currentGroupTarget = null;
            }

            if (currentSingleTarget != null)
            {
                currentSingleTarget.Hide();
                currentSingleTarget = null;
            }

            // Resetting here as well means every loss or change of target starts the next gaze
            // from zero.
            gazeTimer = 0f;
        }

        #endregion
    }
}
