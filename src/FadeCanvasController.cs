/*
 * Fades a CanvasGroup's alpha with DOTween, offering fire-and-forget calls with completion
 * callbacks, awaitable calls, and static calls that fade every registered controller together. All
 * paths meet in RunFadeAsync, which kills this controller's running tweens before starting, so a
 * newer fade replaces an older one and the older one reports not completed. Enabled controllers
 * register in a shared static list, and SyncStaticConfig recomputes static summary properties from
 * it whenever one is enabled, disabled or edited. Events start a fade-in, pause, fade-out sequence
 * or a single His360 fade whose length may come from the event payload.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine.UI;

public class FadeCanvasController : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances; entries are added in OnEnable, removed in OnDisable, and pruned of
    /// destroyed or inactive ones before each use.
    /// </summary>
    private static readonly List<FadeCanvasController> ActiveControllers = new();

    public CanvasGroup canvasGroup;
    public float fadeInDuration = 1f;
    public float fadeOutDuration = 1f;
    public float pauseBetweenFades = 0.5f;
    [SerializeField, Header("HIS 360")] private bool enableHis360Fade = true;

    private Tween fadeTween;
    /// <summary>
    /// Pending timer between fade-in and fade-out in the divination sequence, kept so
    /// KillFadeTweens can cancel the queued fade-out.
    /// </summary>
    private Tween delayedFadeTween;

    /// <summary>
    /// True while at least one registered, active controller has enableHis360Fade set; the two
    /// durations below hold the largest such values, or 0 when none qualify.
    /// </summary>
    public static bool IsHis360FadeEnabled
    {
        get;
        private set;
    }

    public static float CurrentFadeInDuration
    {
        get;
        private set;
    }

    public static float CurrentFadeOutDuration
    {
        get;
        private set;
    }

    private void OnEnable()
    {
        if (!ActiveControllers.Contains(this))
        {
            ActiveControllers.Add(this);
        }

        GameEventManager.AddListener(GameEvent.StartDivinationSystem, OnStartDivinationSystem);
        GameEventManager.AddListener(GameEvent.His360FadeInRequested, OnHis360FadeInRequested);
        GameEventManager.AddListener(GameEvent.His360FadeOutRequested, OnHis360FadeOutRequested);
        // Called after registering so this controller is counted.
        SyncStaticConfig();
    }

    private void OnDisable()
    {
        ActiveControllers.Remove(this);
        GameEventManager.RemoveListener(GameEvent.StartDivinationSystem, OnStartDivinationSystem);
        GameEventManager.RemoveListener(GameEvent.His360FadeInRequested, OnHis360FadeInRequested);
        GameEventManager.RemoveListener(GameEvent.His360FadeOutRequested, OnHis360FadeOutRequested);
        KillFadeTweens();
        // Runs after removal so this controller no longer contributes.
        SyncStaticConfig();
    }

    private void OnValidate()
    {
        SyncStaticConfig();
    }

    private void OnStartDivinationSystem(GameEventData data)
    {
        // The fade-out is queued only if the fade-in completes; a fade-in killed by another fade
        // skips the callback, so no fade-out follows.
        FadeIn(() =>
        {
            delayedFadeTween = DOVirtual.DelayedCall(Mathf.Max(0f, pauseBetweenFades), () =>
            {
                // Cleared before FadeOut so the field no longer points at the timer that is
                // already firing.
                delayedFadeTween = null;
                FadeOut();
            });
        });
    }

    private void OnHis360FadeInRequested(GameEventData data)
    {
        if (!enableHis360Fade)
        {
            return;
        }

        float duration = fadeInDuration;
        // Payload slot 0 overrides the length only when it is a positive float; a missing, zero or
        // negative value keeps fadeInDuration.
        if (data != null && data.TryGet(0, out float requestedDuration) && requestedDuration > 0f)
        {
            duration = requestedDuration;
        }

        FadeIn(duration: duration);
    }

    private void OnHis360FadeOutRequested(GameEventData data)
    {
        if (!enableHis360Fade)
        {
            return;
        }

        float duration = fadeOutDuration;
        if (data != null && data.TryGet(0, out float requestedDuration) && requestedDuration > 0f)
        {
            duration = requestedDuration;
        }

        FadeOut(duration: duration);
    }

    /// <summary>
    /// Duration 0 means use the configured length; onComplete runs only if this fade finishes
    /// rather than being replaced.
    /// </summary>
    public void FadeIn(Action onComplete = null, float duration = 0f)
    {
        FadeInCallbackAsync(onComplete, duration).Forget();
    }

    public void FadeOut(Action onComplete = null, float duration = 0f)
    {
        FadeOutCallbackAsync(onComplete, duration).Forget();
    }

    /// <summary>
    /// Resolves when the fade ends either way, without saying whether it completed.
    /// </summary>
    public async UniTask FadeInAsync(float duration = 0f)
    {
        await RunFadeAsync(
            targetAlpha: 1f,
            configuredDuration: fadeInDuration,
            requestedDuration: duration,
            blocksRaycastsDuringFade: true,
            blocksRaycastsAfterFade: true);
    }

    public async UniTask FadeOutAsync(float duration = 0f)
    {
        await RunFadeAsync(
            targetAlpha: 0f,
            configuredDuration: fadeOutDuration,
            requestedDuration: duration,
            blocksRaycastsDuringFade: false,
            blocksRaycastsAfterFade: false);
    }

    public static async UniTask FadeInAllAsync(float duration = 0f)
    {
        // Pruning first keeps destroyed or disabled controllers out of the task array.
        CleanupActiveControllers();
        if (ActiveControllers.Count == 0)
        {
            return;
        }

        var tasks = new UniTask[ActiveControllers.Count];
        for (int i = 0; i < ActiveControllers.Count; i++)
        {
            tasks[i] = ActiveControllers[i].FadeInAsync(duration);
        }

        await UniTask.WhenAll(tasks);
    }

    public static async UniTask FadeOutAllAsync(float duration = 0f)
    {
        CleanupActiveControllers();
        if (ActiveControllers.Count == 0)
        {
            return;
        }

        var tasks = new UniTask[ActiveControllers.Count];
        for (int i = 0; i < ActiveControllers.Count; i++)
        {
            tasks[i] = ActiveControllers[i].FadeOutAsync(duration);
        }

        await UniTask.WhenAll(tasks);
    }

    private async UniTask FadeInCallbackAsync(Action onComplete, float duration)
    {
        bool completed = await RunFadeAsync(
            targetAlpha: 1f,
            configuredDuration: fadeInDuration,
            requestedDuration: duration,
            blocksRaycastsDuringFade: true,
            blocksRaycastsAfterFade: true);

        if (completed)
        {
            onComplete?.Invoke();
        }
    }

    private async UniTask FadeOutCallbackAsync(Action onComplete, float duration)
    {
        bool completed = await RunFadeAsync(
            targetAlpha: 0f,
            configuredDuration: fadeOutDuration,
            requestedDuration: duration,
            blocksRaycastsDuringFade: false,
            blocksRaycastsAfterFade: false);

        if (completed)
        {
            onComplete?.Invoke();
        }
    }

    /// <summary>
    /// Returns true when the alpha reached its target, at once or via the tween, and false when the
    /// tween was killed first; a missing canvasGroup also returns true so callers' callbacks still
    /// run.
    /// </summary>
    private async UniTask<bool> RunFadeAsync(
        float targetAlpha,
        float configuredDuration,
        float requestedDuration,
        bool blocksRaycastsDuringFade,
        bool blocksRaycastsAfterFade)
    {
        if (canvasGroup == null)
        {
            Debug.LogWarning("[FadeCanvasController] Fade skipped because canvasGroup is null.", this);
            return true;
        }

        // Killing first fires the old tween's OnKill, which resolves its awaiter with completed
        // still false.
        KillFadeTweens();

        // Interaction is switched off for both directions and is not switched back on here.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = blocksRaycastsDuringFade;

        // A positive request wins; otherwise the configured value is used with negatives treated
        // as 0. Example: request 0, configured 1.5 → 1.5 s; configured -1 → 0, so the alpha is set
        // at once.
        float duration = requestedDuration > 0f ? requestedDuration : Mathf.Max(0f, configuredDuration);
        if (duration <= 0f)
        {
            canvasGroup.alpha = targetAlpha;
            canvasGroup.blocksRaycasts = blocksRaycastsAfterFade;
            return true;
        }

        var completion = new UniTaskCompletionSource();
        bool completed = false;

        var tween = canvasGroup.DOFade(targetAlpha, duration);
        fadeTween = tween;
        tween.OnComplete(() =>
        {
            completed = true;
            completion.TrySetResult();
        });
        // Both OnComplete and OnKill can fire for one tween; TrySetResult makes the second call do
        // nothing.
        tween.OnKill(() => completion.TrySetResult());

        await completion.Task;

        // Only clear the field if a newer fade has not already replaced it.
        if (ReferenceEquals(fadeTween, tween))
        {
            fadeTween = null;
        }

        // A superseded fade leaves blocksRaycasts to the fade that replaced it.
        if (completed)
        {
            canvasGroup.blocksRaycasts = blocksRaycastsAfterFade;
        }

        return completed;
    }

    private void KillFadeTweens()
    {
        if (delayedFadeTween != null && delayedFadeTween.IsActive())
        {
            delayedFadeTween.Kill();
        }
        delayedFadeTween = null;

        if (fadeTween != null && fadeTween.IsActive())
        {
            fadeTween.Kill();
        }
        fadeTween = null;

        if (canvasGroup != null)
        {
            // Also kills any other tween targeting the CanvasGroup, not only the two tracked here.
            canvasGroup.DOKill();
        }
    }

    private void SyncStaticConfig()
    {
        CleanupActiveControllers();

        IsHis360FadeEnabled = false;
        CurrentFadeInDuration = 0f;
        CurrentFadeOutDuration = 0f;

        foreach (var controller in ActiveControllers)
        {
            // Example: two qualifying controllers with fade-in 1 s and 2.5 s give
            // CurrentFadeInDuration 2.5.
            if (controller == null || !controller.isActiveAndEnabled || !controller.enableHis360Fade)
            {
                continue;
            }

            IsHis360FadeEnabled = true;
            CurrentFadeInDuration = Mathf.Max(CurrentFadeInDuration, Mathf.Max(0f, controller.fadeInDuration));
            CurrentFadeOutDuration = Mathf.Max(CurrentFadeOutDuration, Mathf.Max(0f, controller.fadeOutDuration));
        }
    }

    private static void CleanupActiveControllers()
    {
        // Unity's == null also matches destroyed objects.
        ActiveControllers.RemoveAll(controller => controller == null || !controller.isActiveAndEnabled);
    }
}
