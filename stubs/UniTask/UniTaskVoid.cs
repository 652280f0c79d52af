// Stand-in for UniTask's UniTaskVoid (fire-and-forget async methods): a plain stand-in written from
// this program's callers. Exceptions of such methods are logged by its method builder.
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
