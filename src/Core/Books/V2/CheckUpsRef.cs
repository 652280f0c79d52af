/*
 * Rebuilds the full set of check-up findings from the loader's data and indexes them by string id.
 * The public UpdateRef only unpacks the loader's lists. The private one clears the index and
 * creates every node, then links each node to its parent, sorts each node's children, and finally
 * stamps root and level from each parentless node downward.
 */
using System.Collections.Generic;
using Core.Books.V2.Source;
using V2 = Core.Books.V2;

namespace Core.Books.V2
{
    public class CheckUpsRef
    {
        public readonly Dictionary<string, CheckUpRef> CheckUpsById = new Dictionary<string, CheckUpRef>();

        public void UpdateRef(IDbSourceLoader sourceLoader, Dictionary<int, string> contactPointNamesById, int currentUnitTypeId)
        {
            UpdateRef(
                sourceLoader.Data.CuStateList,
                sourceLoader.Data.CuList,
                sourceLoader.Data.CpgList,
                sourceLoader.Data.Units,
                currentUnitTypeId,
                contactPointNamesById
            );
        }

        private void UpdateRef(
            List<CuState> states,
            List<Cu> cus,
            List<Cpg> cpgList,
            List<Unit> units,
            int currentUnitTypeId,
            Dictionary<int, string> contactPointNamesById
        )
        {
            // Clearing first means findings that are absent from the new data drop out of the
            // index.
            CheckUpsById.Clear();
            foreach (var cu in cus)
            {
                var id = cu.Id.ToString();
                var cuRef = CheckUpRef.From(cu, states, contactPointNamesById, cpgList, currentUnitTypeId, units);
                CheckUpsById[id] = cuRef;
            }

            var rootNoParent = new List<V2.CheckUpRef>();
            // Linking runs in a second pass so that a parent is already indexed even when it comes
            // after its child in cus. A ParentId with no matching row makes the dictionary indexer
            // throw KeyNotFoundException.
            foreach (var cu in cus)
            {
                var cuRef = CheckUpsById[cu.Id.ToString()];
                
                if (cu.ParentId == null)
                {
                    rootNoParent.Add(cuRef);
                    continue;
                }

                var parent = CheckUpsById[cu.ParentId.Value.ToString()];
                parent.AddChild(cuRef);
            }

            foreach (var cu in CheckUpsById.Values)
            {
                cu.SortChildren();
            }

            foreach (var root in rootNoParent)
            {
                root.SetRootAndLevelRecursive(root.Id);
            }
        }
    }
}
