using System.Threading;
using Core.Books;
using Core.Common;
using Cysharp.Threading.Tasks;

namespace Core.Prefetch
{
    /// <summary>A scenario controller that can download a case's content ahead of its launch.</summary>
    public interface IPrefetchableCaseController
    {
        bool Matches(Case @case);
        UniTask<Res> FetchAsync(Case @case, CancellationToken cancellationToken);
    }
}
