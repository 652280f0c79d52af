/*
 * Holds the branches of an estimate: a simple branch keeps a list of groups, and an alternative
 * branch keeps several simple sub-branches. Both lists start empty and are filled by callers.
 */
using System.Collections.Generic;
using Core.Books;
using Modules.Type3.Common;

namespace Modules.Type3.Estimate
{
    public abstract class Branch
    {
        public string Name;

        protected Branch(string name)
        {
            Name = name;
        }
    }

    public class BranchSimple : Branch
    {
        public readonly List<Group> Groups;

        public BranchSimple(string name) : base(name)
        {
            Groups = new List<Group>();
        }
    }

    public class BranchAlternative : Branch
    {
        public readonly List<BranchSimple> SubBranches;

        public BranchAlternative(string name) : base(name)
        {
            SubBranches = new List<BranchSimple>();
        }
    }
}
