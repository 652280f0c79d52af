/*
 * Shows a disease-history panel that listens for three Supyrb signals: single actions, research
 * results and physical-exam selections. Each signal updates the panel's content. Plain text is
 * appended through AddContent. Exam and research results go into moving groups stored in the
 * inherited MovingGroups dictionary, keyed by exam or research id, so later signals update the
 * same group rather than adding a new one. Most changes end with a fire-and-forget Rebuild call.
 * Check-up names and parent check-ups are looked up through the injected DbRef.
 */
using System;
using System.Linq;
using static Core.Abcde.AbcdeSignals;
using Core.Abcde.Diagnostic;
using Core.Abcde.Grading;
using Core.Abcde.Models.Grades;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.UI.DiseaseHistoryTablet;
using Core.UI.DiseaseHistoryTablet.MovingGroup;
using Cysharp.Threading.Tasks;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Abcde.DiseaseHistory
{
    public class AbcdeDiseaseHistoryPanelViewController : DiseaseHistoryPanelViewController
    {
        [Inject] private DbRef _dbRef;
        private DiseaseHistoryAddSingleActionSignal _addSingleActionSignal;
        private DiseaseHistoryModifyResearchSignal _modifyResearchSignal;
        private DiseaseHistoryModifyPhysicalExamPointSignal _modifyPhysicalExamPointSignal;

        /// <summary>
        /// Hides the base Awake with `new` and calls it first. It then fetches each signal and
        /// registers a handler. The matching removals are tied to the destroy cancellation token,
        /// so the handlers are detached when this component is destroyed.
        /// </summary>
        protected new void Awake()
        {
            base.Awake();
            Supyrb.Signals.Get(out _addSingleActionSignal);
            _addSingleActionSignal.AddListener(AddSingleAction);
            Supyrb.Signals.Get(out _modifyResearchSignal);
            _modifyResearchSignal.AddListener(ModifyResearch);
            Supyrb.Signals.Get(out _modifyPhysicalExamPointSignal);
            _modifyPhysicalExamPointSignal.AddListener(ModifyPhysicalExamPointFromSignal);
            this.GetCancellationTokenOnDestroy().Register(() =>
            {
                _addSingleActionSignal.RemoveListener(AddSingleAction);
                _modifyResearchSignal.RemoveListener(ModifyResearch);
                _modifyPhysicalExamPointSignal.RemoveListener(ModifyPhysicalExamPointFromSignal);
            });
        }

        public void AddBriefing(string briefingText)
        {
            AddContent($"\n<b>{TextData.Get(TextData.Id.Briefing)}</b>");
            AddContent(briefingText);
        }

        public void AddPhysiologyAction(Core.Abcde.Models.ActionModels.ActionModel actionModel, double pulseTime)
        {
            AddContent($"\n<b>{actionModel.Name}</b>");
            // The hh format shows only the hours component of the TimeSpan, so whole days are
            // dropped. For example, 3725 s gives 01:02:05, but 90000 s gives 01:00:00.
            var parsedTime = $"{TextData.Get(TextData.Id.Time)}: {TimeSpan.FromSeconds(pulseTime):hh\\:mm\\:ss}";
            // Splitting and rejoining on "\n" with RemoveEmptyEntries removes blank lines. For
            // example, "a\n\nb\n" becomes "a\nb" before the time line is appended.
            var text = string.Join("\n", actionModel.ParametersDescriptionPretty().Split("\n", StringSplitOptions.RemoveEmptyEntries)) + Environment.NewLine +
                       parsedTime;
            AddContent(text);
        }

        private void ModifyPhysicalExamPointFromSignal(DiseaseHistoryModifyPhysicalExamPointSignal.Payload p)
        {
            ModifyPhysicalExamPoint(p.ExamId, p.CheckUp, p.Selected, p.DhTypeOpt, p.ScenarioState);
        }

        /// <summary>
        /// When selected, the item is added to the exam's group, creating the group if needed, and
        /// the group is moved to the end. When deselected, the item is removed from an existing
        /// group. Deselecting with no group only triggers a rebuild.
        /// </summary>
        public void ModifyPhysicalExamPoint(string examId, CheckUpRef checkUp, bool selected, Opt<DhType> dhTypeOpt,
            ScenarioState scenarioState)
        {
            var (checkUpId, title, text) = GetCheckUpIdTitleText(checkUp, dhTypeOpt, scenarioState);
            text = scenarioState.FormatTags(text);
            if (MovingGroups.TryGetValue(examId, out var movingGroup))
            {
                if (selected)
                {
                    movingGroup.SetTextItem(checkUpId, title, text);
                    // Moving the group to the last sibling places the most recently changed group
                    // at the bottom of its parent.
                    movingGroup.transform.SetAsLastSibling();
                }
                else
                {
                    movingGroup.RemoveTextItem(checkUpId, title, text);
                }
            }
            else if (selected)
            {
                // A new group is titled with the exam check-up's name and registered under examId,
                // so later selections for the same exam reuse it.
                movingGroup = AddMovingGroupEntry();
                movingGroup.SetTitle(_dbRef.CheckUpsRef.CheckUpsById[examId].Name);
                movingGroup.SetTextItem(checkUpId, title, text);
                MovingGroups.Add(examId, movingGroup);
            }

            Rebuild().Forget();
        }

        /// <summary>
        /// Groups created here are titled with the raw researchId. Glucose shows the name of its
        /// first child, and First() throws if there are no children. Thermometry shows its Details,
        /// or an empty string if there are none.
        /// </summary>
        public void ModifyResearch(string researchId, CheckUpRef checkUp)
        {
            if (!MovingGroups.TryGetValue(researchId, out var movingGroup))
            {
                movingGroup = AddMovingGroupEntry();
                movingGroup.SetTitle(researchId);
                MovingGroups.Add(researchId, movingGroup);
            }

            var rebuild = false;
            switch (checkUp.Id)
            {
                case Status.GlucoseResearchRootId:
                case Status.TermometryResearchRootId:
                    var name = checkUp.Id == Status.GlucoseResearchRootId
                        ? checkUp.Children.First().Name
                        : checkUp.Details.OrElse(string.Empty);
                    movingGroup.SetTextItem(checkUp.Id, checkUp.Name, name);
                    rebuild = true;
                    break;
                default:
                    // The button's callback calls GetComponent only when it is clicked. The bool
                    // returned by SetButtonItem decides whether the group is moved to the end.
                    rebuild = movingGroup.SetButtonItem(checkUp.Name, checkUp.Id,
                        () => GetComponent<ResearchPanelViewController>().ShowAgain(checkUp.Id));
                    break;
            }

            if (rebuild) movingGroup.transform.SetAsLastSibling();
            Rebuild().Forget();
        }

        public void AddSingleAction(string title, string text)
        {
            AddContent($"\n<b>{title}</b>");
            AddContent(text);
            Rebuild().Forget();
        }

        /// <summary>
        /// Single- and multiple-answer check-ups are keyed and titled by their parent check-up,
        /// with the answer's name as the text. For example, choosing answer "Yes" under "Pupils"
        /// gives (pupilsId, "Pupils", "Yes"). Point values are keyed by their own id, with
        /// tag-formatted Details as the text. A missing DhType throws.
        /// </summary>
        private (string checkUpId, string title, string text) GetCheckUpIdTitleText(CheckUpRef checkUp, Opt<DhType> dhTypeOpt, ScenarioState scenarioState)
        {
            if (!dhTypeOpt.IsSome(out var dhType))
            {
                throw new Exception("DhType not found");
            }

            var parentCheckup = _dbRef.CheckUpsRef.CheckUpsById[checkUp.ParentId.Unwrap()];

            switch (dhType)
            {
                case DhType.SingleAnswer:
                case DhType.MultipleAnswer:
                    return (parentCheckup.Id, parentCheckup.Name, checkUp.Name);
                case DhType.PointValue:
                    var text = checkUp.Details.OrElse(string.Empty);
                    text = scenarioState.FormatTags(text);
                    return (checkUp.Id, checkUp.Name, text);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
