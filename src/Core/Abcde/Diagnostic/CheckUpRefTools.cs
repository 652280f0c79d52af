/*
 * Extension methods that tell whether a check-up, or any ancestor reached by walking ParentId
 * through the database lookup, has a given id or one of several ids. The string and int forms
 * share two private walkers. These differ only in whether ids are compared as text or parsed to
 * integers.
 */
using Core.Books.V2;

namespace Core.Abcde.Diagnostic
{
    public static class CheckUpRefTools
    {
        public static bool IsDescendantOf(this CheckUpRef checkUp, string targetParentId, DbRef dbRef)
        {
            return IsDescendantOf(checkUp, parentId => parentId == targetParentId, dbRef);
        }

        /// <summary>
        /// Example: for a chain 5 → 3 → 1 and target "1", it tests 5, then parent 3, looks 3 up,
        /// then tests 1 and returns true. A parent id is tested before lookup, so it can match even
        /// when it is absent from the database. The walk ends at a missing parent or one with no
        /// ParentId.
        /// </summary>
        private static bool IsDescendantOf(this CheckUpRef checkUp, System.Func<string, bool> predicate, DbRef dbRef)
        {
            if (predicate(checkUp.Id))
            {
                return true;
            }

            while (checkUp.ParentId.IsSome(out var parentId))
            {
                if (predicate(parentId))
                {
                    return true;
                }
                
                if (!dbRef.CheckUpsRef.CheckUpsById.TryGetValue(parentId, out checkUp))
                {
                    break;
                }
            }

            return false;
        }

        private static bool IsDescendantOf(this CheckUpRef checkUp, System.Func<int, bool> predicate, DbRef dbRef)
        {
            if (predicate(checkUp.IdInt))
            {
                return true;
            }

            while (checkUp.ParentId.IsSome(out var parentId))
            {
                // A parent id that is not an integer ends the search with false.
                if (!int.TryParse(parentId, out var result))
                {
                    return false;
                }

                if (predicate(result))
                {
                    return true;
                }

                if (!dbRef.CheckUpsRef.CheckUpsById.TryGetValue(parentId, out checkUp))
                {
                    break;
                }
            }

            return false;
        }

        public static bool IsDescendantOf(this CheckUpRef checkUp, int targetParentId, DbRef dbRef)
        {
            return IsDescendantOf(checkUp, parentId => parentId == targetParentId, dbRef);
        }

        /// <summary>
        /// True when the check-up or any ancestor has one of the given ids.
        /// </summary>
        public static bool IsDescendantOf(this CheckUpRef checkUp, int[] targetParentIds, DbRef dbRef)
        {
            return IsDescendantOf(checkUp, (int parentId) => System.Array.IndexOf(targetParentIds, parentId) >= 0, dbRef);
        }

        public static bool IsDescendantOf(this CheckUpRef checkUp, string[] targetParentIds, DbRef dbRef)
        {
            return IsDescendantOf(checkUp, (string parentId) => System.Array.IndexOf(targetParentIds, parentId) >= 0, dbRef);
        }
    }
}
