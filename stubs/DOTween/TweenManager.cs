// Stand-in for DOTween's tween manager (DG.Tweening): advances every playing tween once per frame on Engine.TweenPhase.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.TweenPhase += Tick;
            Engine.Resetting += tweens.Clear;
        }

        public static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        /// <summary>Kills the top-level tweens whose target is the given object; returns how many.</summary>
        public static int KillTarget(object target, bool complete)
        {
            int killed = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.active && tween.parent == null && ReferenceEquals(tween.target, target))
                {
                    tween.Kill(complete);
                    killed++;
                }
            }

            return killed;
        }

        /// <summary>
        /// Tweens made during this tick wait for the next one. A tween whose linked GameObject or
        /// target object was destroyed is killed instead of advanced.
        /// </summary>
        private static void Tick()
        {
            int count = tweens.Count;
            for (int i = 0; i < count && i < tweens.Count; i++)
            {
                Tween tween = tweens[i];
                if (!tween.active || tween.parent != null)
                {
                    continue;
                }

                if ((tween.linked && tween.link == null)
                    || (tween.target is UnityEngine.Object targetObject && targetObject == null))
                {
                    tween.MarkKilled();
                    continue;
                }

                try
                {
                    tween.Advance(tween.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception.ToString());
                    tween.MarkKilled();
                }
            }

            tweens.RemoveAll(tween => !tween.active || tween.parent != null);
        }
    }
}
