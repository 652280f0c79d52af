/*
 * Holds a titled set of report items and numbers them below the group: SetIndices gives each item
 * the group's indices plus its 1-based position, so a group at [2, 3] labels its items 2.3.1,
 * 2.3.2, and groups and items both format names through WithIndices.
 */
using System.Collections.Generic;

namespace Core.Diagnostic.Data.Report
{
    /// <summary>
    /// A titled group of report items; its items are numbered below the group's own number.
    /// </summary>
    public class AssessmentGroup : IAssessmentElement
    {
        public readonly string Name;
        public readonly List<AssessmentItem> AssessmentItems = new List<AssessmentItem>();
        public int OverappointedCount { get; private set; }
        public int[] Indices { get; private set; } = new int[0];

        public bool HasEntries => AssessmentItems.Count > 0;

        public AssessmentGroup(string name)
        {
            Name = name;
        }

        public void AddAssessmentItem(AssessmentItem item)
        {
            AssessmentItems.Add(item);
        }

        public void AddOverappointed(int count)
        {
            OverappointedCount += count;
        }

        public void SetIndices(int[] indices)
        {
            Indices = indices ?? new int[0];
            for (int i = 0; i < AssessmentItems.Count; i++)
            {
                // An item added after this call keeps its empty indices until SetIndices runs
                // again.
                var itemIndices = new int[Indices.Length + 1];
                Indices.CopyTo(itemIndices, 0);
                itemIndices[Indices.Length] = i + 1;
                AssessmentItems[i].SetIndices(itemIndices);
            }
        }

        public string DisplayName() => WithIndices(Indices, Name);

        internal static string WithIndices(int[] indices, string name)
        {
            // Null or empty indices yield the bare name; [2, 3] yields "2.3. Name".
            return indices == null || indices.Length == 0 ? name : $"{string.Join(".", indices)}. {name}";
        }
    }
}
