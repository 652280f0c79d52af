/*
 * Adds conversation items for one check-up tree named by the trigger ID's suffix. The tree is
 * walked breadth-first, alternating question and answer levels. Each answer becomes an item marked
 * Done when its parent question's ID is among the dialog's completed questions.
 */
using Core.Communication.UI;
using Core.Diagnostic.Data.Report;
using System.Collections.Generic;
using Core.Books.V2;

namespace Core.Communication.Report
{
    public static class ReportModelBuilderConversation
    {
        public static void AddAssessmentItems(
            string actionTriggerId,
            ActionEvaluation actionEvaluation,
            DialogConversation dialogConversation,
            Dictionary<string, CheckUpRef> checkUpByIds)
        {
            if (dialogConversation.CheckUpRoot.IsNone()) return;

            string checkUpTreeId = actionTriggerId.Remove(0, "SelectConversation".Length);

            // For example, "SelectConversation12" gives "12". The suffix must parse as an integer,
            // but the parsed value is discarded and the lookup uses the string.
            if (!int.TryParse(checkUpTreeId, out var _)) return;
            if (!checkUpByIds.TryGetValue(checkUpTreeId, out var checkUpRoot)) return;

            Queue<CheckUpRef> conversationQueue = new();

            conversationQueue.Enqueue(checkUpRoot);
            while (conversationQueue.Count > 0)
            {
                var question = conversationQueue.Dequeue();
                foreach (var answer in question.Children)
                {
                    actionEvaluation.AddAssessmentElement(new AssessmentItem(
                        answer.Name, dialogConversation.CompleteQuestionsIds.Contains(question.Id)
                            ? AssessmentItemType.Done
                            : AssessmentItemType.Missed));

                    // An answer's children are the next questions to visit.
                    answer.Children.ForEach(conversationQueue.Enqueue);
                }
            }
        }
    }
}
