/*
 * Builds report groups for instrumental research from the check-up tree under the action's first
 * trigger. Each top-level node becomes a titled group, and each of its children becomes a row
 * graded by GetInstrumentalAnswerStatus against the user's passed answers. Check-ups listed in the
 * case options as preset are handled apart: in Study mode they are left out, and otherwise they
 * show only when the user answered them, as Overappointed rows that also raise the evaluation's
 * overappointed count. A group is added to the evaluation only after it is filled, and only when
 * it got at least one row.
 */
using System;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Data.CheckTable;
using Core.Diagnostic.Data.Report;
using JetBrains.Annotations;

namespace Core.Diagnostic.Report
{
  [PublicAPI]
    public static class ReportModelBuilderInstrumentalResearch
    {
        public static void AddAssessmentItems(
            ActionEvaluation actionEvaluation,
            PreprocessPayload p,
            TrackedCheckTableAction trackedCheckTableAction)
        {
            // In Study mode, preset check-ups are skipped row by row.
            var addMissedResearches = p.CaseMode == CaseMode.Study;
            // Any null link in the chain from the action to the trigger's check-up children ends
            // the method with nothing added.
            if (trackedCheckTableAction?.Triggers?.FirstOrDefault()?.CheckUpTrigger?.Children is not { } topLevelGroups) return;

            foreach (var researchGroup in topLevelGroups)
            {
                // A group whose children are all preset and unanswered is skipped at once. A group
                // with no children passes All and is skipped too.
                if (researchGroup.Children.All(x => p.RuntimeData.CaseOptionsCheckUps.Contains(x.Id) && GetInstrumentalAnswerStatus(p, x) == InstrumentalAnswerStatus.None)) continue;
                var assessmentGroup = new AssessmentGroup($"{researchGroup.Name}:");
                foreach (var researchCheckUp in researchGroup.Children)
                {
                    if (addMissedResearches && p.RuntimeData.CaseOptionsCheckUps.Contains(researchCheckUp.Id)) continue;
                    var status = GetInstrumentalAnswerStatus(p, researchCheckUp);
                    if (status == InstrumentalAnswerStatus.None) continue;
                    var resultType = status switch
                    {
                        InstrumentalAnswerStatus.DoneAndCorrect => AssessmentItemType.Correct,
                        InstrumentalAnswerStatus.NotDone => AssessmentItemType.Missed,
                        InstrumentalAnswerStatus.DoneWithError => AssessmentItemType.Overappointed,
                        InstrumentalAnswerStatus.Overappointed => AssessmentItemType.Overappointed,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                    // Environment.NewLine is replaced before a bare \n, so a two-character line
                    // break becomes one space.
                    var detailsString = researchCheckUp.Name.Replace(Environment.NewLine, " ").Replace("\n", " ");
                    // Non-preset rows get the first child's name as the result, or text 308 when
                    // the check-up has no children. Preset rows show the name alone.
                    if (!p.RuntimeData.CaseOptionsCheckUps.Contains(researchCheckUp.Id))
                    {
                        var resultName = researchCheckUp.Children.Any() ? researchCheckUp.Children.First().Name.Replace(Environment.NewLine, " ").Replace("\n", " ") : TextData.Get(308);
                        detailsString = $"{detailsString}: {resultName}";
                    }
                    // Only preset check-ups get this status, so this branch and its count are
                    // reached only outside Study mode.
                    if (status == InstrumentalAnswerStatus.Overappointed)
                    {
                        detailsString = $"{detailsString} - {TextData.Get(427)}";
                        actionEvaluation.AddOverappointed(1);
                    }
                    
                    assessmentGroup.AddAssessmentItem(new AssessmentItem(detailsString, resultType));
                }
                
                // Если пользователь ничего не поставил - просто не выводим отчет
                if (!assessmentGroup.HasEntries) continue;
                actionEvaluation.AddAssessmentElement(assessmentGroup);
            }
        }

        /// <summary>
        /// Derives a check-up's status from the answer map, whose keys are check-up ids. Preset
        /// check-ups are Overappointed when answered and None otherwise. A leaf is NotDone when
        /// unanswered, DoneWithError when its stored value is not its own id, and DoneAndCorrect
        /// otherwise.
        /// </summary>
        private static InstrumentalAnswerStatus GetInstrumentalAnswerStatus(PreprocessPayload p, CheckUpRef researchCheckUp)
        {
            var instrumentalAnswers = p.InstrumentalSelectorControllerPassedAnswers;
            var isSingleLevelTree = researchCheckUp.Children.Count == 0;
            var researchContainsBranch = researchCheckUp.Children.Any();
            var researchAnswered = instrumentalAnswers.ContainsKey(researchCheckUp.Id);
            // Looks for the first child's id among all stored values, not only the value under
            // this check-up's key.
            var branchAnswered = researchContainsBranch && instrumentalAnswers.ContainsValue(researchCheckUp.Children.First().Id);
            var researchHasMedia = researchContainsBranch && researchCheckUp.Children.First().MediaFile.IsSome(out _);
            var researchIsPreset = p.RuntimeData.CaseOptionsCheckUps.Contains(researchCheckUp.Id);

            if (!researchContainsBranch)
            {
                 researchHasMedia = researchCheckUp.MediaFile.IsSome(out _);
            }       
            if (researchIsPreset)
            {
                if (instrumentalAnswers.ContainsKey(researchCheckUp.Id))
                {
                    return InstrumentalAnswerStatus.Overappointed;
                }
                if (!instrumentalAnswers.ContainsKey(researchCheckUp.Id))
                {
                    return InstrumentalAnswerStatus.None;
                }
            }

            if (isSingleLevelTree)
            {
                if (!instrumentalAnswers.ContainsKey(researchCheckUp.Id)) return InstrumentalAnswerStatus.NotDone;
                if (instrumentalAnswers.TryGetValue(researchCheckUp.Id, out var value))
                {
                    if (value != researchCheckUp.Id) return InstrumentalAnswerStatus.DoneWithError;
                    return InstrumentalAnswerStatus.DoneAndCorrect;
                }
            }

            // For a branched check-up, unanswered is NotDone. If its first child has no media, any
            // answer is DoneAndCorrect. With media, it is DoneWithError unless that child's id is
            // among the stored values.
            if (!researchAnswered)
            {
                return InstrumentalAnswerStatus.NotDone;
            }

            if (!researchContainsBranch)
            {
                return InstrumentalAnswerStatus.DoneAndCorrect;
            }

            if (!researchHasMedia)
            {
                return InstrumentalAnswerStatus.DoneAndCorrect;
            }

            if (!branchAnswered)
            {
                return InstrumentalAnswerStatus.DoneWithError;
            }

            return InstrumentalAnswerStatus.DoneAndCorrect;
        }
    }
}
