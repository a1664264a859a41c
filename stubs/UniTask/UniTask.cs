// Stand-in for UniTask (Cysharp.Threading.Tasks): tasks whose waits run on the player loop in game time.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Accepted for the real API's shape; every wait is polled on Engine.TaskPhase.</summary>
    public enum PlayerLoopTiming
    {
        Update
    }

    /// <summary>A task with no result; the default value is already completed.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private const float TimeTolerance = 1e-4f;

        internal readonly Promise promise;

        internal UniTask(Promise promise)
        {
            this.promise = promise;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(promise);
        }

        /// <summary>Completes on the first TaskPhase at which game time has advanced by the delay.</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming,
                cancellationToken, cancelImmediately);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (delayTimeSpan < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(delayTimeSpan), "Delay must not be negative.");
            }

            float seconds = (float)delayTimeSpan.TotalSeconds;
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            return Wait(cancellationToken, cancelImmediately, () =>
            {
                float now = ignoreTimeScale ? Time.unscaledTime : Time.time;
                return now - start >= seconds - TimeTolerance;
            });
        }

        /// <summary>Completes on the first TaskPhase at least delayFrameCount frames later.</summary>
        public static UniTask DelayFrame(int delayFrameCount,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (delayFrameCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(delayFrameCount), "Frame count must not be negative.");
            }

            int startFrame = Time.frameCount;
            return Wait(cancellationToken, cancelImmediately,
                () => Time.frameCount - startFrame >= delayFrameCount);
        }

        /// <summary>Completes on the first TaskPhase of a later frame.</summary>
        public static UniTask NextFrame()
        {
            // Unlike UniTask's NextFrame, this stub takes no timing or cancellation token, so this
            // wait can never be cancelled.
            int startFrame = Time.frameCount;
            return Wait(default, false, () => Time.frameCount > startFrame);
        }

        /// <summary>Checks the predicate on each TaskPhase, from the next one on.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return Wait(cancellationToken, cancelImmediately, predicate);
        }

        /// <summary>Completes on the next TaskPhase.</summary>
        public static YieldAwaitable Yield()
        {
            return default;
        }

        public static UniTask Yield(CancellationToken cancellationToken, bool cancelImmediately = false)
        {
            return Wait(cancellationToken, cancelImmediately, () => true);
        }

        /// <summary>Completes when every task has; faults with the first exception raised.</summary>
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            var promise = new Promise();
            int remaining = tasks.Length;
            if (remaining == 0)
            {
                return default;
            }

            foreach (UniTask task in tasks)
            {
                if (task.promise == null)
                {
                    remaining--;
                    continue;
                }

                Promise source = task.promise;
                source.OnCompleted(() =>
                {
                    if (source.Status != PromiseStatus.Succeeded)
                    {
                        promise.TrySetException(source.Error);
                    }
                    else if (--remaining == 0)
                    {
                        promise.TrySetResult();
                    }
                });
            }

            if (remaining == 0)
            {
                promise.TrySetResult();
            }

            return new UniTask(promise);
        }

        private static UniTask Wait(CancellationToken cancellationToken, bool cancelImmediately, Func<bool> isDone)
        {
            var promise = new Promise();
            if (cancellationToken.IsCancellationRequested)
            {
                promise.TrySetCanceled(cancellationToken);
                return new UniTask(promise);
            }

            CancellationTokenRegistration registration = default;
            if (cancelImmediately && cancellationToken.CanBeCanceled)
            {
                registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            }

            PlayerLoopRunner.Add(() =>
            {
                if (promise.IsDone)
                {
                    registration.Dispose();
                    return true;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    registration.Dispose();
                    promise.TrySetCanceled(cancellationToken);
                    return true;
                }

                bool done;
                try
                {
                    done = isDone();
                }
                catch (Exception exception)
                {
                    registration.Dispose();
                    promise.TrySetException(exception);
                    return true;
                }

                if (done)
                {
                    registration.Dispose();
                    promise.TrySetResult();
                }

                return done;
            });
            return new UniTask(promise);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise promise;

            internal Awaiter(Promise promise)
            {
                this.promise = promise;
            }

            public bool IsCompleted => promise == null || promise.IsDone;

            public void GetResult()
            {
                promise?.ThrowIfFailed();
            }

            public void OnCompleted(Action continuation)
            {
                if (promise == null)
                {
                    continuation();
                }
                else
                {
                    promise.OnCompleted(continuation);
                }
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }

    /// <summary>A task with a result of type T.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Promise<T> promise;
        private readonly T result;

        internal UniTask(Promise<T> promise)
        {
            this.promise = promise;
            result = default;
        }

        internal UniTask(T result)
        {
            promise = null;
            this.result = result;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(promise, result);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Promise<T> promise;
            private readonly T result;

            internal Awaiter(Promise<T> promise, T result)
            {
                this.promise = promise;
                this.result = result;
            }

            public bool IsCompleted => promise == null || promise.IsDone;

            public T GetResult()
            {
                return promise == null ? result : promise.GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                if (promise == null)
                {
                    continuation();
                }
                else
                {
                    promise.OnCompleted(continuation);
                }
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }

    /// <summary>The result of an async method that is only fired and forgotten.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>Nothing to do: the method already runs, and its exceptions are logged.</summary>
        public void Forget()
        {
        }
    }

    /// <summary>What UniTask.Yield() returns: resumes the awaiting method on the next TaskPhase.</summary>
    public readonly struct YieldAwaitable
    {
        public Awaiter GetAwaiter()
        {
            return default;
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                PlayerLoopRunner.Add(() =>
                {
                    continuation();
                    return true;
                });
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }
}
