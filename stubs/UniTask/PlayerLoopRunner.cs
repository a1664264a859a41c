// Stand-in for UniTask's player-loop runner (Cysharp.Threading.Tasks): waits polled on Engine.TaskPhase.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class PlayerLoopRunner
    {
        /// <summary>Waits added since the last tick; they are first polled on the next tick.</summary>
        private static readonly List<Func<bool>> added = new List<Func<bool>>();
        private static readonly List<Func<bool>> running = new List<Func<bool>>();
        private static readonly Dictionary<MonoBehaviour, CancellationTokenSource> destroyTokens =
            new Dictionary<MonoBehaviour, CancellationTokenSource>(ReferenceEqualityComparer.Instance);

        static PlayerLoopRunner()
        {
            Engine.TaskPhase += Tick;
            Engine.Resetting += Clear;
        }

        /// <summary>Polls the wait on every TaskPhase, from the next one on, until it returns true.</summary>
        public static void Add(Func<bool> wait)
        {
            added.Add(wait);
        }

        public static CancellationToken GetDestroyToken(MonoBehaviour component)
        {
            if (component == null)
            {
                return new CancellationToken(true);
            }

            if (!destroyTokens.TryGetValue(component, out CancellationTokenSource source))
            {
                source = new CancellationTokenSource();
                destroyTokens.Add(component, source);
            }

            return source.Token;
        }

        private static void Tick()
        {
            CancelDestroyed();

            running.AddRange(added);
            added.Clear();
            Func<bool>[] batch = running.ToArray();
            running.Clear();
            foreach (Func<bool> wait in batch)
            {
                bool done;
                try
                {
                    done = wait();
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception.ToString());
                    done = true;
                }

                if (!done)
                {
                    running.Add(wait);
                }
            }
        }

        /// <summary>
        /// Unlike UniTask, which cancels this token from the component's OnDestroy, this stub
        /// cancels it only at the next TaskPhase, once the destroyed component compares equal to
        /// null.
        /// </summary>
        private static void CancelDestroyed()
        {
            if (destroyTokens.Count == 0)
            {
                return;
            }

            var destroyed = new List<MonoBehaviour>();
            foreach (KeyValuePair<MonoBehaviour, CancellationTokenSource> pair in destroyTokens)
            {
                if (pair.Key == null)
                {
                    destroyed.Add(pair.Key);
                }
            }

            foreach (MonoBehaviour component in destroyed)
            {
                CancellationTokenSource source = destroyTokens[component];
                destroyTokens.Remove(component);
                source.Cancel();
            }
        }

        private static void Clear()
        {
            added.Clear();
            running.Clear();
            destroyTokens.Clear();
        }
    }
}
