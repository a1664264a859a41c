// Stand-in for DOTween's entry points (DG.Tweening): DOTween.To, DOTween.Sequence and DOVirtual.DelayedCall.
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back once the delay has passed (unscaled time by default).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence sequence = new Sequence();
            sequence.AppendInterval(delay);
            sequence.onComplete = callback;
            sequence.independentUpdate = ignoreTimeScale;
            return sequence;
        }
    }
}
