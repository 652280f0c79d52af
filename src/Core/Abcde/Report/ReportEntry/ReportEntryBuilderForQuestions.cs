/*
 * Builds report rows for a question in two styles. InitQuestion shows the title and then the
 * selected answer, with a tick or cross according to correctness. When nothing was selected it
 * shows an exclamation row naming the correct answer in blue rich-text markup instead.
 * InitQuestionAlgo shows only the title and the correct answer as black text. Both add the
 * responders, joined with ", ", when there are any, and end with an optional blank line.
 */
#region

using System.Linq;
using Core.Abcde.Models.Questions;
using Core.Books;
using Core.Physiology.Internal.Models.Questions;
using QuestionModel = Core.Abcde.Models.Questions.QuestionModel;
using Core.Physiology.Internal.Report;
using UnityEngine;

#endregion

namespace Core.Abcde.Report.ReportEntry
{
    public static class ReportEntryBuilderForQuestions
    {
        public static void InitQuestion(this ReportEntryViewController vc, QuestionModel question, int index,
                                        bool                          addEmptyLine = false) {
            var  responderString = string.Empty;
            // Responders are joined only when present, so [P, Q] gives "P, Q". With none, the text
            // leaves out the completed-by part entirely.
            bool responded      = question.Responders.Any();
            if (responded)
            {
                responderString = string.Join(", ", question.Responders);
            }

            vc.CreateRowAndEmptyLine().InitEmpty(new[] {index}, question.Title);

            // Takes the first answer flagged Selected and ignores any later ones that are flagged
            // too.
            AnswerModel chosenAnswer = question.Answers.FirstOrDefault(a => a.Selected);
            // With no selection, responders are not shown. First(a => a.Correct) throws if no
            // answer is marked correct.
            if (chosenAnswer == null) {
                vc.CreateRowAndEmptyLine().InitDetailIcon(new[] {index, 1},
                                                          TextData.Get(Text.ScenarioReport_QuestionResponse) + ". <color=#0000FF>" +
                                                          TextData.Get(Text.ScenarioReport_QuestionResponse_CorrectAnswer) + ": " +
                                                          question.Answers.First(a => a.Correct).Title + "</color>",
                                                          ReportAttributeLineViewController.DetailIconType.Exclamation);
            } else {
                // The icon depends only on chosenAnswer.Correct, not on whether anyone responded.
                vc.CreateRowAndEmptyLine().InitDetailIcon(new[] {index, 1},
                                                          responded
                                                              ? chosenAnswer.Title + ". " + chosenAnswer.Description + ". " +
                                                                TextData.Get(Text.CompletedByUsers) + " " +
                                                                responderString
                                                              : chosenAnswer.Title + ". " + chosenAnswer.Description,
                                                          chosenAnswer.Correct
                                                              ? ReportAttributeLineViewController.DetailIconType.Tick
                                                              : ReportAttributeLineViewController.DetailIconType.Cross);
            }

            if (!addEmptyLine) return;
            vc.CreateEmptyLine();
        }

        public static void InitQuestionAlgo(this ReportEntryViewController vc, QuestionModel question, int index,
                                            bool                          addEmptyLine = false) {
            var  responderString = string.Empty;
            bool responded      = question.Responders.Any();
            if (responded)
            {
                responderString = string.Join(", ", question.Responders);
            }

            vc.CreateRowAndEmptyLine().InitDetailText(new[] {index}, question.Title, "", Color.black);
            // Shows the correct answer whatever was selected, and First throws when no answer is
            // marked correct.
            vc.CreateRowAndEmptyLine().InitDetailText(new[] {index, 1},
                                                      responded
                                                          ? question.Answers.First(a => a.Correct).Title + ". " +
                                                            TextData.Get(Text.CompletedByUsers) + " " +
                                                            responderString
                                                          : question.Answers.First(a => a.Correct).Title, "",
                                                      Color.black);

            if (!addEmptyLine) return;
            vc.CreateEmptyLine();
        }
    }
}
