// Stand-in for UniTask's state machine runner: a plain stand-in written from this program's callers.
// Holds the async method's state machine on the heap after its first real await.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public readonly Action MoveNextAction;

        public StateMachineBox()
        {
            MoveNextAction = Run;
        }

        private void Run()
        {
            StateMachine.MoveNext();
        }

        // Called on the first await: the builder keeps the returned action, then the state machine
        // (with that builder inside) is copied into the box.
        public static Action Box(ref TStateMachine stateMachine, ref Action moveNext)
        {
            var box = new StateMachineBox<TStateMachine>();
            moveNext = box.MoveNextAction;
            box.StateMachine = stateMachine;
            return moveNext;
        }
    }
}
