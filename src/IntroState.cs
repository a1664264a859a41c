/*
 * Runs the start-up sequence inside one state as three phases. First comes a timed credit screen
 * that a double press can skip, then a wait for the language-selected event, then an intro screen
 * that a button press ends after a short delay. Enter locks movement, first starting an unawaited
 * teleport when a spawn point is set, and subscribes to the language event. UpdateState advances
 * phases by elapsed time and input. Exit unsubscribes, hides the cursor and frees movement, and
 * cursor display is deferred through a flag to the next UpdateState call.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// 遊戲開始時的兩階段啟動序列。
/// Phase 1: Credit 頁面顯示（2 秒）— 進入時光標開啟（讓玩家可自由看物件）
/// Phase 2: 語言選擇等待 — onTriggered → 光標開啟；語言選定 → 光標關閉，按鈕輸入恢復
/// </summary>
public class IntroState : IPlayerState
{
    /// <summary>
    /// UpdateState polls only Credit and Intro; LanguageSelection advances solely through the
    /// IntroLanguageSelected event.
    /// </summary>
    private enum Phase { Credit, LanguageSelection, Intro }

    [SerializeField]
    [Tooltip("是否啟用 Credit 頁面。關閉時直接從語言選擇開始。")]
    private bool enableCreditPhase = true;

    [SerializeField, Min(0f)]
    [Tooltip("Credit 頁面顯示時間（秒）")]
    private float creditDurationSeconds = 2f;

    [Tooltip("Credit 階段雙擊跳過的判定時間窗（秒）")]
    [SerializeField, Min(0.05f)]
    private float creditSkipDoubleClickWindowSeconds = 0.35f;

    [SerializeField, Min(0f)]
    private float exitInputDelaySeconds = 1f;

    [Tooltip("VR 模式下的傳送目標點（位置 + 旋轉決定面向方向）。若為空則使用當前位置。")]
    [SerializeField]
    private Transform vrSpawnPoint;

    [Tooltip("傳送前等待 VR 系統初始化的時間（毫秒）")]
    [SerializeField, Min(0)]
    private int waitBeforeTeleportMs = 1000;

    [Tooltip("是否凍結鏡頭（禁用頭部追蹤）。移動必定鎖定。")]
    [SerializeField]
    private bool disableCameraTracking = true;

    private float creditPhaseEnterTime = 0f;
    private float introPhaseEnterTime = 0f;
    private Phase currentPhase = Phase.Credit;
    /// <summary>
    /// Set when LanguageSelection begins and consumed on the next UpdateState call, so the cursor
    /// is shown from the per-frame update and not from Enter or the timing check.
    /// </summary>
    private bool pendingCursorUnlock = false;
    /// <summary>
    /// Either 0 or 1, meaning whether a first skip press is waiting for a second one inside the
    /// window.
    /// </summary>
    private int creditSkipClickCount = 0;
    private float creditFirstClickTime = 0f;

    public override void Enter(PlayerController player)
    {
        base.Enter(player);
        player.ChangeCameraLayer(player.introLayer);
        // Cleared so that a press left over from an earlier visit to this state cannot pair with a
        // new one.
        creditSkipClickCount = 0;
        creditFirstClickTime = 0f;

        // 立即鎖移動於 Credit 階段
        if (vrSpawnPoint != null)
        {
            // 有指定傳送點：延遲後傳送（VR 系統初始化），並鎖定移動
            player.TeleportToAndLockMovement(vrSpawnPoint, waitBeforeTeleportMs, disableCameraTracking).Forget();
        }
        else
        {
            // 無傳送點：直接鎖移動
            player.ApplyMovementLockPolicy(disableCameraTracking);
        }

        // Subscribed before any phase starts and removed in Exit, so the handler runs only while
        // this state is current.
        GameEventManager.AddListener(GameEvent.IntroLanguageSelected, OnIntroLanguageSelected);

        if (enableCreditPhase)
        {
            // Phase 1：Credit 顯示
            currentPhase = Phase.Credit;
            creditPhaseEnterTime = Time.time;

            GameEventManager.Invoke(GameEvent.PlayerStateEnteredIntro);
            Debug.Log($"{Time.frameCount} [IntroState] Entered IntroState – Credit phase (duration: {creditDurationSeconds:0.##}s)");
            return;
        }

        // Credit 停用：直接進入語言選擇，並首幀解鎖光標
        currentPhase = Phase.LanguageSelection;
        pendingCursorUnlock = true;

        GameEventManager.Invoke(GameEvent.PlayerStateEnteredIntro);
        GameEventManager.Invoke(GameEvent.IntroAdvancedToLanguageSelection);
        Debug.Log($"{Time.frameCount} [IntroState] Entered IntroState – skipped Credit, starting at LanguageSelection phase");
    }

    public override void UpdateState()
    {
        if (pendingCursorUnlock)
        {
            pendingCursorUnlock = false;
            ShowCursorOnly();
        }

        if (currentPhase == Phase.Credit)
        {
            if (player != null && player.CheckButtonPressed())
            {
                HandleCreditSkipClick();
            }

            // 檢查是否已超過 Credit 顯示時間
            if ((Time.time - creditPhaseEnterTime) >= creditDurationSeconds)
            {
                // Measured from the stamp taken in Enter. With the default 2 s, entering at t=5.0
                // advances on the first frame at or after t=7.0.
                AdvanceToLanguageSelection();
            }
        }
        else if (currentPhase == Phase.Intro)
        {
            // Presses are ignored until exitInputDelaySeconds (default 1 s) have passed since
            // AdvanceToIntro stamped introPhaseEnterTime.
            if ((Time.time - introPhaseEnterTime) < exitInputDelaySeconds)
            {
                return;
            }

            if (player != null && player.CheckButtonPressed())
            {
                // CompleteIntro only raises IntroCompleted; leaving this state is left to whatever
                // handles that event.
                CompleteIntro();
            }
        }
    }

    public override void Exit(PlayerController player)
    {
        GameEventManager.RemoveListener(GameEvent.IntroLanguageSelected, OnIntroLanguageSelected);
        HideCursorOnly();
        EnablePlayerMovement();

        GameEventManager.Invoke(GameEvent.PlayerStateExitedIntro);
        Debug.Log($"{Time.frameCount} [IntroState] Exited IntroState");
    }

    private void OnIntroLanguageSelected(GameEventData _)
    {
        // The event is ignored during Credit and Intro, so a selection that arrives early, or a
        // repeated one, does not restart the intro phase.
        if (currentPhase != Phase.LanguageSelection)
            return;

        AdvanceToIntro();
    }

    /// <summary>
    /// 從 Credit 推進到語言選擇（內部使用）
    /// </summary>
    private void AdvanceToLanguageSelection()
    {
        // Cleared here as well because this method is reached both by the timeout and by a
        // double-press skip.
        creditSkipClickCount = 0;
        creditFirstClickTime = 0f;

        currentPhase = Phase.LanguageSelection;
        pendingCursorUnlock = true;  // 設置標誌，下一幀由 UpdateState() 解鎖光標

        GameEventManager.Invoke(GameEvent.IntroAdvancedToLanguageSelection);

        Debug.Log($"{Time.frameCount} [IntroState] Advanced to LanguageSelection phase");
    }

    /// <summary>
    /// Credit 階段的跳過判定：在時間窗內第二次點擊才跳過。
    /// </summary>
    private void HandleCreditSkipClick()
    {
        float now = Time.time;

        if (creditSkipClickCount == 0)
        {
            creditSkipClickCount = 1;
            creditFirstClickTime = now;
            return;
        }

        // With the default 0.35 s window, a first press at t=1.00 and a second at t=1.20 give 0.20
        // ≤ 0.35, and the credits are skipped. A second press at t=1.50 gives 0.50, so it becomes
        // the new first press instead.
        if ((now - creditFirstClickTime) <= creditSkipDoubleClickWindowSeconds)
        {
            creditSkipClickCount = 0;
            AdvanceToLanguageSelection();
            Debug.Log($"{Time.frameCount} [IntroState] Credit skipped by double click");
        }
        else
        {
            creditSkipClickCount = 1;
            creditFirstClickTime = now;
        }
    }

    /// <summary>
    /// 從語言選擇推進到 Intro（內部使用）
    /// </summary>
    private void AdvanceToIntro()
    {
        currentPhase = Phase.Intro;
        introPhaseEnterTime = Time.time;
        HideCursorOnly();  // 語言選定後關閉光標，按鈕輸入恢復

        Debug.Log($"{Time.frameCount} [IntroState] Advanced to Intro phase (exit input delay: {exitInputDelaySeconds:0.##}s)");
    }

    /// <summary>
    /// 流程：onTriggered 開啟光標。
    /// </summary>
    private void ShowCursorOnly()
    {
        if (player != null)
        {
            player.ShowCursorOnly();
        }
    }

    /// <summary>
    /// 隱藏光標
    /// </summary>
    private void HideCursorOnly()
    {
        if (player != null)
        {
            player.HideCursorOnly();
        }
    }

    /// <summary>
    /// 玩家按下按鈕時派發 IntroCompleted 事件。
    /// </summary>
    private void CompleteIntro()
    {
        GameEventManager.Invoke(GameEvent.IntroCompleted);
        Debug.Log($"{Time.frameCount} [IntroState] Intro completed");
    }
}
