// Stand-in for UniTask's completion core (Cysharp.Threading.Tasks): a one-shot result, continuations run at once.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    internal enum PromiseStatus
    {
        Pending,
        Succeeded,
        Faulted,
        Canceled
    }

    /// <summary>
    /// The source behind a pending UniTask. Completing it runs every registered continuation at
    /// once, on the caller's stack; a continuation added after completion runs immediately.
    /// </summary>
    internal class Promise
    {
        private List<Action> continuations;
        private ExceptionDispatchInfo error;

        public PromiseStatus Status { get; private set; }

        public bool IsDone => Status != PromiseStatus.Pending;

        public Exception Error => error?.SourceException;

        public static Promise FromException(Exception exception)
        {
            var promise = new Promise();
            promise.TrySetException(exception);
            return promise;
        }

        public bool TrySetResult()
        {
            return Finish(PromiseStatus.Succeeded, null);
        }

        /// <summary>An OperationCanceledException makes the promise cancelled rather than faulted.</summary>
        public bool TrySetException(Exception exception)
        {
            PromiseStatus status = exception is OperationCanceledException
                ? PromiseStatus.Canceled
                : PromiseStatus.Faulted;
            return Finish(status, ExceptionDispatchInfo.Capture(exception));
        }

        public bool TrySetCanceled(CancellationToken cancellationToken)
        {
            return TrySetException(new OperationCanceledException(cancellationToken));
        }

        public void OnCompleted(Action continuation)
        {
            if (IsDone)
            {
                continuation();
                return;
            }

            continuations ??= new List<Action>();
            // Each registered continuation is kept and later run in turn, so one Promise can be
            // awaited several times in this stub; UniTask's completion source core holds only one
            // continuation and throws InvalidOperationException when a second is registered.
            continuations.Add(continuation);
        }

        /// <summary>Throws the stored exception when faulted or cancelled.</summary>
        public void ThrowIfFailed()
        {
            if (Status == PromiseStatus.Pending)
            {
                throw new InvalidOperationException("UniTask is not completed yet.");
            }

            error?.Throw();
        }

        private bool Finish(PromiseStatus status, ExceptionDispatchInfo exception)
        {
            if (IsDone)
            {
                return false;
            }

            Status = status;
            error = exception;
            List<Action> toRun = continuations;
            continuations = null;
            if (toRun != null)
            {
                foreach (Action continuation in toRun)
                {
                    continuation();
                }
            }

            return true;
        }
    }

    internal sealed class Promise<T> : Promise
    {
        private T result;

        public bool TrySetResult(T value)
        {
            if (IsDone)
            {
                return false;
            }

            result = value;
            return TrySetResult();
        }

        public T GetResult()
        {
            ThrowIfFailed();
            return result;
        }
    }
}
