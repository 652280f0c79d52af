// Stand-in for UniTask's AsyncUniTaskVoidMethodBuilder (the builder of `async UniTaskVoid` methods):
// a plain stand-in written from this program's callers. An exception that ends such a method is
// logged through Debug.LogException; a cancellation is not.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action _moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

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
            if (!(exception is OperationCanceledException))
            {
                UnityEngine.Debug.LogException(exception);
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(_moveNext ?? StateMachineBox<TStateMachine>.Box(ref stateMachine, ref _moveNext));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(_moveNext ?? StateMachineBox<TStateMachine>.Box(ref stateMachine, ref _moveNext));
        }
    }
}
