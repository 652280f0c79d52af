/*
 * Implemented by PlaceTreatmentRaw, PlaceTreatmentTalvetecRaw and TalvetecRaw as a hash key plus
 * display text.
 */
namespace Core.Books.V2.Source
{
    public interface ITreatmentSingleAnswer
    {
        string Hash { get; }
        string DisplayText { get; }
    }
}
