// Stand-in for UniTask's UniTaskCompletionSource<T>: a plain, working stand-in written from this
// program's callers. Its Task may be awaited any number of times.
using System;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource<T>
    {
        private readonly Promise<T> _promise = new Promise<T>();

        public UniTask<T> Task => new UniTask<T>(_promise);
    }
}
