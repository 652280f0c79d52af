/*
 * Contract for elements that accept an array of indices.
 */
namespace Core.Diagnostic.Data.Report
{
    public interface IAssessmentElement
    {
        public void SetIndices(int[] indices);
    }
}
