// Stand-in for DOTween's extension methods (DG.Tweening): Transform/CanvasGroup shortcuts, settings and control.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillTarget(target, complete);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration,
            bool snapping = false)
        {
            return new TweenerCore<Vector3>(target, () => target.localPosition, value => target.localPosition = value,
                endValue, duration, (a, b, t) => Snap(a + (b - a) * t, snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float>(target, () => target.localPosition.x, value =>
                {
                    Vector3 position = target.localPosition;
                    position.x = value;
                    target.localPosition = position;
                },
                endValue, duration, (a, b, t) => snapping ? MathF.Round(a + (b - a) * t) : a + (b - a) * t);
        }

        /// <summary>
        /// Only the Vector3 overload is given here; DOTween also has DOScale with a single float
        /// for a uniform scale.
        /// </summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(target, () => target.localScale, value => target.localScale = value,
                endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        private static Vector3 Snap(Vector3 value, bool snapping)
        {
            return snapping ? new Vector3(MathF.Round(value.x), MathF.Round(value.y), MathF.Round(value.z)) : value;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new TweenerCore<float>(target, () => target.alpha, value => target.alpha = value,
                endValue, duration, (a, b, t) => a + (b - a) * t);
        }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        /// <summary>With complete, jumps to the end and fires OnComplete first (not for endless loops).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            t?.Kill(complete);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Append(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AppendInterval(interval);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Fires when the tween is killed, by Kill or after it completes.</summary>
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>The tween is killed once the GameObject is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            t.linked = true;
            t.link = gameObject;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // The loop count and type are set even on a tween that has already started; DOTween
            // ignores SetLoops once a tween has started.
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>True plays on unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }
    }
}
