// Stand-in for UniTask's async method builders (Cysharp.Threading.Tasks.CompilerServices).
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>Holds the state machine on the heap once the method first waits.</summary>
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;

        public void MoveNext()
        {
            StateMachine.MoveNext();
        }

        /// <summary>
        /// The builder lives inside the state machine, so the continuation is stored in it before
        /// the state machine is copied into the box.
        /// </summary>
        public static Action Create(ref Action moveNext, ref TStateMachine stateMachine)
        {
            var box = new StateMachineBox<TStateMachine>();
            moveNext = box.MoveNext;
            box.StateMachine = stateMachine;
            return moveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private Promise promise;
        private Action moveNext;
        private Exception syncException;

        public static AsyncUniTaskMethodBuilder Create()
        {
            return default;
        }

        public UniTask Task
        {
            get
            {
                if (promise != null)
                {
                    return new UniTask(promise);
                }

                return syncException != null ? new UniTask(Promise.FromException(syncException)) : default;
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            promise?.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            if (promise != null)
            {
                promise.TrySetException(exception);
            }
            else
            {
                syncException = exception;
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(GetMoveNext(ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter,
            ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(GetMoveNext(ref stateMachine));
        }

        private Action GetMoveNext<TStateMachine>(ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (moveNext != null)
            {
                return moveNext;
            }

            promise = new Promise();
            return StateMachineBox<TStateMachine>.Create(ref moveNext, ref stateMachine);
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> promise;
        private Action moveNext;
        private Exception syncException;
        private T result;

        public static AsyncUniTaskMethodBuilder<T> Create()
        {
            return default;
        }

        public UniTask<T> Task
        {
            get
            {
                if (promise != null)
                {
                    return new UniTask<T>(promise);
                }

                if (syncException != null)
                {
                    var failed = new Promise<T>();
                    failed.TrySetException(syncException);
                    return new UniTask<T>(failed);
                }

                return new UniTask<T>(result);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T value)
        {
            if (promise != null)
            {
                promise.TrySetResult(value);
            }
            else
            {
                result = value;
            }
        }

        public void SetException(Exception exception)
        {
            if (promise != null)
            {
                promise.TrySetException(exception);
            }
            else
            {
                syncException = exception;
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(GetMoveNext(ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter,
            ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(GetMoveNext(ref stateMachine));
        }

        private Action GetMoveNext<TStateMachine>(ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (moveNext != null)
            {
                return moveNext;
            }

            promise = new Promise<T>();
            return StateMachineBox<TStateMachine>.Create(ref moveNext, ref stateMachine);
        }
    }

    /// <summary>Runs a fire-and-forget method; an exception it throws is logged, not lost.</summary>
    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create()
        {
            return default;
        }

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception)
        {
            UniTaskExtensions.LogUnobserved(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            Action next = moveNext ?? StateMachineBox<TStateMachine>.Create(ref moveNext, ref stateMachine);
            awaiter.OnCompleted(next);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter,
            ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            Action next = moveNext ?? StateMachineBox<TStateMachine>.Create(ref moveNext, ref stateMachine);
            awaiter.UnsafeOnCompleted(next);
        }
    }
}
