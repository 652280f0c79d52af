// Stands in for ModestTree.LinqExtensions (shipped with Zenject): a plain stand-in written from this
// program's callers.
using System.Collections.Generic;
using System.Linq;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.Any();
        }
    }
}
