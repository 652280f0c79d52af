// Stand-in for UniTask's AsyncUniTaskMethodBuilder<T> (the builder of `async UniTask<T>` methods): a
// plain stand-in written from this program's callers.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder<T>
    {
        private Promise<T> _promise;
        private Action _moveNext;
        private Exception _syncException;
        private bool _syncDone;
        private T _syncResult;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task
        {
            get
            {
                if (_promise != null)
                {
                    return new UniTask<T>(_promise);
                }
                if (_syncException != null)
                {
                    return UniTask.FromException<T>(_syncException);
                }
                if (_syncDone)
                {
                    return new UniTask<T>(_syncResult);
                }
                // Read before the method finishes or awaits, this gives a pending task that
                // SetResult later completes, unlike UniTask, which returns the default result at
                // once.
                _promise = new Promise<T>();
                return new UniTask<T>(_promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise != null)
            {
                _promise.TrySetResult(result);
            }
            else
            {
                _syncResult = result;
                _syncDone = true;
            }
        }

        public void SetException(Exception exception)
        {
            if (_promise != null)
            {
                _promise.TrySetException(exception);
            }
            else
            {
                _syncException = exception;
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(Prepare(ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(Prepare(ref stateMachine));
        }

        private Action Prepare<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (_moveNext != null)
            {
                return _moveNext;
            }
            _promise ??= new Promise<T>();
            // Each call that suspends at an await allocates a new box, unlike UniTask, which takes
            // its runner objects from a pool.
            return StateMachineBox<TStateMachine>.Box(ref stateMachine, ref _moveNext);
        }
    }
}
