/*
 * Report entry for a manipulation: heading, animation end time, mannequin flag, action label and
 * its correct answer.
 */
namespace Core.Books
{
	public interface IManipulationReportInfoItem
	{
        string Heading { get; }
        float AnimationEndTime { get; }
        bool IsCanUseMannequin { get; }
        string ActionLabel { get; }
        string GetCorrectAnswer();
    }
}
