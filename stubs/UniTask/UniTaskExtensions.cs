// Stand-in for UniTask's extensions (Cysharp.Threading.Tasks): Forget and the destroy token.
using System;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        /// <summary>Lets the task run on; a failure is logged when it happens (cancellation is not).</summary>
        public static void Forget(this UniTask task)
        {
            Promise promise = task.promise;
            promise?.OnCompleted(() =>
            {
                if (promise.Status == PromiseStatus.Faulted)
                {
                    LogUnobserved(promise.Error);
                }
            });
        }

        internal static void LogUnobserved(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                return;
            }

            Debug.LogError(exception.ToString());
        }
    }

    public static class UniTaskCancellationExtensions
    {
        /// <summary>
        /// A token cancelled on the first TaskPhase after the component is destroyed (already
        /// cancelled when it is destroyed now).
        /// </summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour)
        {
            return PlayerLoopRunner.GetDestroyToken(monoBehaviour);
        }
    }
}
