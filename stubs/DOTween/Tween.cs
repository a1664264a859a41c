// Stand-in for DOTween's tween types (DG.Tweening): tweens interpolate over game time with ease, loops and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only four eases are defined here and Evaluate has a formula for just these four; DOTween's
    /// Ease has many more, such as the In, Out and InOut forms of each curve.
    /// </summary>
    public enum Ease
    {
        Linear,
        InOutSine,
        OutQuad,
        OutCubic
    }

    /// <summary>
    /// DOTween also offers LoopType.Incremental, which this stub does not define.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        private const float TimeTolerance = 1e-4f;

        internal object target;
        internal bool active = true;
        internal bool started;
        internal bool completed;
        internal Sequence parent;
        internal bool independentUpdate;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;
        internal bool linked;
        internal GameObject link;

        /// <summary>Position inside a Sequence; -1 until the Sequence first applies it.</summary>
        internal float nestedPosition = -1f;

        private int completedLoops;
        private float loopPosition;

        internal Tween(Ease ease)
        {
            this.ease = ease;
            TweenManager.Add(this);
        }

        /// <summary>Length of one loop, in seconds.</summary>
        internal abstract float Duration { get; }

        /// <summary>Length of all loops when nested in a Sequence (endless loops count once).</summary>
        internal float NestedDuration => Duration * Math.Max(loops, 1);

        /// <summary>Reads the start values; called once, when the tween first plays.</summary>
        internal abstract void Startup();

        /// <summary>Applies the tween at a time inside one loop (0 to Duration).</summary>
        internal abstract void Goto(float time);

        /// <summary>Advances a top-level tween by one frame's delta; completes it at the end.</summary>
        internal void Advance(float deltaTime)
        {
            if (!started)
            {
                started = true;
                Startup();
            }

            float duration = Duration;
            if (duration <= 0f)
            {
                Goto(duration);
                Finish();
                return;
            }

            loopPosition += deltaTime;
            while (loopPosition >= duration - TimeTolerance)
            {
                Goto(LoopTime(completedLoops, duration));
                completedLoops++;
                if (loops >= 0 && completedLoops >= Math.Max(loops, 1))
                {
                    Finish();
                    return;
                }

                loopPosition = Math.Max(0f, loopPosition - duration);
            }

            Goto(LoopTime(completedLoops, loopPosition));
        }

        /// <summary>Applies a position inside the parent Sequence, looping as set.</summary>
        internal void ApplyNested(float position)
        {
            float duration = Duration;
            if (duration <= 0f)
            {
                Goto(duration);
                return;
            }

            int loop = Math.Min((int)(position / duration), Math.Max(loops, 1) - 1);
            float local = Math.Min(position - loop * duration, duration);
            Goto(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - local : local);
        }

        internal void Kill(bool complete)
        {
            if (!active || parent != null)
            {
                return;
            }

            if (complete && loops >= 0)
            {
                if (!started)
                {
                    started = true;
                    Startup();
                }

                int lastLoop = Math.Max(loops, 1) - 1;
                float duration = Duration;
                Goto(loopType == LoopType.Yoyo && lastLoop % 2 == 1 ? 0f : duration);
                Finish();
                return;
            }

            MarkKilled();
        }

        /// <summary>Fires OnComplete once, then kills the tween unless the callback already did.</summary>
        private void Finish()
        {
            if (completed)
            {
                return;
            }

            completed = true;
            Invoke(onComplete);
            if (active)
            {
                MarkKilled();
            }
        }

        internal virtual void MarkKilled()
        {
            if (!active)
            {
                return;
            }

            active = false;
            Invoke(onKill);
        }

        /// <summary>Forward time within the loop, or backward on the odd loops of a Yoyo.</summary>
        private float LoopTime(int loop, float time)
        {
            float duration = Duration;
            if (time > duration)
            {
                time = duration;
            }

            return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - time : time;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            t = Mathf.Clamp01(t);
            switch (ease)
            {
                case Ease.InOutSine:
                    return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                default:
                    return t;
            }
        }

        private static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            try
            {
                callback();
            }
            catch (Exception exception)
            {
                Debug.LogError(exception.ToString());
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() : base(Ease.OutQuad)
        {
        }
    }

    /// <summary>Tweens one value from what the getter reads at start to the end value.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly Core.DOGetter<T> getter;
        private readonly Core.DOSetter<T> setter;
        private readonly T endValue;
        private readonly float duration;
        private readonly Func<T, T, float, T> lerp;
        private T startValue;

        public TweenerCore(object target, Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue,
            float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.lerp = lerp;
        }

        internal override float Duration => duration;

        internal override void Startup()
        {
            startValue = getter();
        }

        internal override void Goto(float time)
        {
            float progress = duration > 0f ? Evaluate(ease, time / duration) : 1f;
            setter(lerp(startValue, endValue, progress));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> children = new List<Tween>();
        private readonly List<float> starts = new List<float>();
        private float duration;

        internal Sequence() : base(Ease.Linear)
        {
        }

        internal override float Duration => duration;

        internal void Append(Tween tween)
        {
            if (tween == null || !tween.active || tween.parent != null || tween.started)
            {
                return;
            }

            tween.parent = this;
            children.Add(tween);
            starts.Add(duration);
            duration += tween.NestedDuration;
        }

        internal void AppendInterval(float interval)
        {
            duration += Math.Max(0f, interval);
        }

        internal override void Startup()
        {
        }

        /// <summary>
        /// Children not reached yet are rewound, last first; then the reached ones are applied in
        /// order, so the latest child wins where two tween the same value. A child reads its start
        /// value when the Sequence first reaches it.
        /// </summary>
        internal override void Goto(float time)
        {
            if (duration > 0f)
            {
                time = Evaluate(ease, time / duration) * duration;
            }

            for (int i = children.Count - 1; i >= 0; i--)
            {
                Tween child = children[i];
                if (time < starts[i] && child.started && child.nestedPosition != 0f)
                {
                    child.nestedPosition = 0f;
                    child.ApplyNested(0f);
                }
            }

            for (int i = 0; i < children.Count; i++)
            {
                Tween child = children[i];
                if (time < starts[i])
                {
                    continue;
                }

                if (!child.started)
                {
                    child.started = true;
                    child.Startup();
                }

                float position = Math.Min(time - starts[i], child.NestedDuration);
                if (position != child.nestedPosition)
                {
                    child.nestedPosition = position;
                    child.ApplyNested(position);
                }
            }
        }

        internal override void MarkKilled()
        {
            if (!active)
            {
                return;
            }

            foreach (Tween child in children)
            {
                child.active = false;
            }

            base.MarkKilled();
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
