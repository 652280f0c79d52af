/*
 * Turns a finished lesson's recorded answers into a score and publishes it three ways: the report
 * viewer panels, a statistics entry saved through StatisticsManager, and an HTML file at the path
 * the statistics manager builds. The questions are the distinct headings of non-narrative steps
 * whose heading passes IsCorrect, and answeredQs sorts each into correct, wrong or not answered.
 * The viewer is reset first, the statistics save is awaited before the file is written, and the
 * score is returned to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.ReportViewer;
using Core.ReportViewer.Document;
using Core.Statistics;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace CoreNonVr.RensaVo
{
    /// <summary>
    /// Builds the report of a finished lesson: the score is the share of the lesson's questions
    /// answered correctly (100 for a lesson without questions). It fills the report viewer, saves
    /// the statistics entry and writes the HTML document.
    /// </summary>
    public class CourseReportGenerator : MonoBehaviour
    {
        [Inject] private ReportController _reportController;
        [Inject] private StatisticsManager _statisticsManager;
        [Inject] private DbRef _dbRef;

        public async UniTask<double> CreateReport(DCourseModel.ReportInfo reportInfo, LessonSelectorData lesson, string userName)
        {
            // Clears the previous report before any panel is filled.
            _reportController.TotalReset();

            // Distinct, so a heading shared by several steps counts once.
            var questions = reportInfo.complexActions
                .Where(action => !action.IsNarrative && action.Heading.IsCorrect())
                .Select(action => action.Heading)
                .Distinct()
                .ToList();
            // Example: 4 questions with two answered true and one false give correct 2, wrong 1,
            // notAnswered 1 and score 50; answers to headings outside the list are ignored.
            var correct = questions.Count(q => reportInfo.answeredQs.TryGetValue(q, out var right) && right);
            var wrong = questions.Count(q => reportInfo.answeredQs.TryGetValue(q, out var right) && !right);
            var notAnswered = questions.Count - correct - wrong;
            // A lesson without questions scores 100 instead of dividing by zero.
            var score = questions.Count == 0 ? 100d : correct * 100d / questions.Count;

            var statData = new StatisticsData.Item(reportInfo.sTime)
            {
                score = score,
                mode = (int)CaseMode.Learning
            };
            statData.SetTotals(correct, wrong, notAnswered, 0);

            var title = TextData.Get(289);
            var specialization = _dbRef.GetFullLocalizedSpecializationsHeading(reportInfo.specializationIds ?? new string[0]);
            var modeTitle = CaseMode.Learning.GetFullLocalizedTitle();

            _reportController.FillTopHeader(title, lesson.name);
            _reportController.FillUserStatusPanel(userName, statData, specialization, modeTitle, string.Empty);
            // The panels and HTML show the score truncated by the int cast, so 66.67 shows as 66,
            // while the full value is saved and returned.
            _reportController.FillBottomScorePanel(userName, statData, (int)score);
            _reportController.SetScore(correct, wrong, notAnswered, 0);

            // Awaited, so the HTML is written only after the entry is added; if this throws, no
            // file is written.
            await _statisticsManager.AddReport(lesson.id, reportInfo.specializationIds, statData, true);

            var path = _statisticsManager.GeneratePath(statData, true, lesson);
            // Unanswered questions get the Skipped icon; answered ones get Pass or Wrong.
            var rows = questions.Select(q => (IDocumentRow)new DocumentRowText
            {
                Description = q,
                IconType = !reportInfo.answeredQs.TryGetValue(q, out var right) ? IconType.Skipped
                    : right ? IconType.Pass : IconType.Wrong
            }).ToList();

            var htmlCreator = new HtmlCreator(_reportController.HtmlResources.GetCopy());
            htmlCreator.GenerateMainTitle(title, lesson.name);
            htmlCreator.GenerateCurrentUser(userName, $"{statData.date} {statData.startTime} | {modeTitle} | {specialization}", string.Empty);
            htmlCreator.GenerateTotalScore(correct, wrong, notAnswered, 0, ((int)score).ToString());
            htmlCreator.GenerateRowsDetailedReport(rows);
            // The file gets ".html" while the viewer keeps the path without the extension.
            htmlCreator.Finish(path + ".html");
            _reportController.SetLastFilePath(path);

            Debug.Log($"[CourseReportGenerator] Lesson {lesson.id} report: {correct}/{questions.Count} correct, score {score:0.#}");
            return score;
        }
    }
}
