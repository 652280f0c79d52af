/*
 * Unity component that drives the instrumental research stage from checkup "2815". Init fills the
 * window's left checkbox group and subscribes to submit. A submit, or a call to
 * RegisterUnsavedActions, stores each checked checkup that has no questions in PassedAnswers.
 * GetCorrectTrigger builds the expected answer text from every object not listed in
 * CaseOptionsCheckUps. ShouldShowStage decides whether the stage has anything to offer. Awake must
 * run before the other methods so the DiagnosticController is cached.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Data.CheckTable;
using UnityEngine;

namespace Core.Diagnostic
{
    public class InstrumentalSelectorController : MonoBehaviour
    {
        private ScenarioStageInstrumentalResearch _window;
        private DiagnosticController _diagnosticController;

        public Dictionary<string, string> PassedAnswers { get; } = new();
        public bool IsAnyAnswerChosen { get; private set; }

        /// <summary>
        /// The net effect is add-or-overwrite, so a repeated research ID keeps only its latest
        /// answer.
        /// </summary>
        public void RegisterToPassedAnswers(string researchID, string answerID)
        {
            PassedAnswers.TryAdd(researchID, answerID);
            PassedAnswers[researchID] = answerID;
        }

        private void Awake()
        {
            _diagnosticController = GetComponent<DiagnosticController>();
        }

        public void Init(ScenarioStageInstrumentalResearch window)
        {
            // Without group "2815" in the runtime data, the window is neither stored nor filled,
            // and no submit handler is attached.
            if (!_diagnosticController.RuntimeData.CheckUpsById.TryGetValue(
                    "2815", out var researchGroup))
                return;


            _window = window;
            _window.GenerateCheckboxGroup_leftWindow(researchGroup.Children);
            // Each Init call adds one more subscription; a repeated call only rewrites the same
            // entries, because registration overwrites.
            _window.OnSubmit += AddToDiseaseHistoryNewUI;
        }

        //в Disease History добавляем вопрос, если в результате клика на правый ответ в левом окне текущий чек-ап без детей (т.е вопросов нет) 
        private void AddToDiseaseHistoryNewUI()
        {
            var res = _window.GetCheckBoxValues_leftWindow().Select(x => x.Id).ToList();
            // Entries are only added here, never removed, so a box unchecked after a submit keeps
            // its earlier entry until Clean.
            foreach (var checkUpID in res.Where(id => _window.IsCheckupHasQuestions(id) == false))
                RegisterToPassedAnswers(checkUpID, checkUpID);
            // The count also includes answers added directly through RegisterToPassedAnswers.
            IsAnyAnswerChosen = PassedAnswers.Count > 0;
        }

        public void RegisterUnsavedActions()
        {
            AddToDiseaseHistoryNewUI();
        }

        public void Clean()
        {
            PassedAnswers.Clear();
            IsAnyAnswerChosen = false;
        }

        public Opt<Trigger> GetCorrectTrigger()
        {
            _diagnosticController.RuntimeData.CheckUpsById.TryGetValue(
                "2815", out var instrumentalResearchCheckupRef);

            if (instrumentalResearchCheckupRef == null) return Opt<Trigger>.None();

            // Example: question "A" with allowed objects "X" (children "p", "q") and "Y" yields
            // "A:\n   X : p, q\n   Y\n\n"; line breaks are turned into spaces before the trigger
            // is built.
            var result = "";
            var markedAnswers = new List<string>();
            foreach (var checkupRef in instrumentalResearchCheckupRef.Children)
            {
                var questionSb = checkupRef.Name + ":";
                var answerSb = "";
                foreach (var checkObject in checkupRef.Children)
                {
                    if (_diagnosticController.RuntimeData.CaseOptionsCheckUps.Contains(checkObject.Id) == false)
                    {
                        answerSb += "\n   " + checkObject.Name;

                        if (checkObject.Children.Count > 0)
                        {
                            answerSb += " : ";
                            answerSb = checkObject
                                .Children
                                .Select(fullDescription => fullDescription.Name.Replace("\n", " "))
                                .Select(s => s.Replace("\r", " "))
                                .Select(s => s.Replace("\n", " "))
                                .Aggregate(answerSb, (current, s) => current + s + ", ");

                            var txt = answerSb;
                            // Drops the trailing ", " left by Aggregate after the last child name.
                            answerSb = txt.Substring(0, txt.Length - 2);
                        }

                        // Every allowed object is marked, whether or not it has children.
                        markedAnswers.Add(checkObject.Id);
                    }
                }

                // A question whose objects are all in CaseOptionsCheckUps adds nothing, not even
                // its name.
                result += string.IsNullOrEmpty(answerSb) ? "" : questionSb + answerSb + "\n\n";
            }

            // Returns None when no question has an allowed object, including when the group has no
            // children.
            return string.IsNullOrEmpty(result)
                ? Opt<Trigger>.None()
                : new Trigger("SelectInstrumental",
                    result.Replace(System.Environment.NewLine, " ").Replace("\n", " "), markedAnswers,
                    instrumentalResearchCheckupRef);
        }

        public bool ShouldShowStage()
        {
            _diagnosticController.RuntimeData.CheckUpsById.TryGetValue(
                "2815", out var instrumentalResearchCheckupRef);

            if (instrumentalResearchCheckupRef == null) return false;

            // Outside learning mode, the first object found shows the stage; in learning mode, at
            // least one object must be absent from CaseOptionsCheckUps.
            bool isLearningMode = _diagnosticController.IsLearningMode;

            foreach (var checkupRef in instrumentalResearchCheckupRef.Children)
            {
                foreach (var checkObject in checkupRef.Children)
                {
                    bool isObjectForbidden = _diagnosticController.RuntimeData.CaseOptionsCheckUps
                        .Contains(checkObject.Id);

                    if (isObjectForbidden && isLearningMode) // object is forbidden and player want answer in learning mode
                        continue;

                    return true;
                }
            }

            return false;
        }
    }
}
