namespace Core.Diagnostic.Data.Report
{
    /// <summary>
    /// One graded line of a report: a name and its outcome, numbered by its place in the report.
    /// </summary>
    public class AssessmentItem : IAssessmentElement
    {
        public readonly string Name;
        public readonly AssessmentItemType Type;
        public int[] Indices { get; private set; } = new int[0];

        public AssessmentItem(string name, AssessmentItemType type)
        {
            Name = name;
            Type = type;
        }

        public void SetIndices(int[] indices)
        {
            Indices = indices ?? new int[0];
        }

        public string DisplayName() => AssessmentGroup.WithIndices(Indices, Name);
    }
}
