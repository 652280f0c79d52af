/*
 * Plain class, created with its DiagnosticController, that drives the lab research stage from
 * checkup "3420". GenerateCheckBoxGroups fills the window and hooks submit. On submit,
 * PassedAnswers is rebuilt from checked parents and children, plus the children of checked deeper
 * items, and patient lab info is generated for those items. GetCorrectTrigger and ShouldShowStage
 * filter by CaseOptionsCheckUps. Static helpers compute eGFR and a cholesterol-to-HDL ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.Data.CheckTable;
using UnityEngine;

namespace Core.Diagnostic
{
    public class LabSelectorController
    {
        private readonly DiagnosticController _diagnosticController;
        /// <summary>
        /// Assigned before the group lookup, so it is set even when "3420" is missing and submit is
        /// never hooked.
        /// </summary>
        private ScenarioStageLabResearch _window;

        public LabSelectorController(DiagnosticController diagnosticController)
        {
            _diagnosticController = diagnosticController;
        }

        /// <summary>
        /// A list, not a set, so an ID can appear more than once if it is both checked and added as
        /// a deeper child.
        /// </summary>
        public readonly List<string> PassedAnswers = new();
        public bool IsAnyAnswerChosen { get; private set; }

        public void GenerateCheckBoxGroups(ScenarioStageLabResearch window)
        {
            _window = window;
            _diagnosticController.RuntimeData.CheckUpsById.TryGetValue(
                "3420", out var researchGroup);

            if (researchGroup == null)
                return;


            _window.GenerateCheckboxGroup(researchGroup.Children);
            _window.OnSubmit += AddToDiseaseHistoryNewUI;
        }

        //в Disease History добавляем вопрос, если в результате клика на правый ответ в левом окне текущий чек-ап без детей (т.е вопросов нет) 
        private void AddToDiseaseHistoryNewUI()
        {
            // Clearing first makes the list mirror the checkbox state at each submit, unlike the
            // instrumental stage, which only adds.
            PassedAnswers.Clear();
            var res = _window.GetCheckBoxParentValues().Select(x => x.Id).ToList();
            PassedAnswers.AddRange(res);
            var children = _window.GetCheckBoxChildValues();
            PassedAnswers.AddRange(children.Select(x => x.Id).ToList());
            IsAnyAnswerChosen = PassedAnswers.Count > 0;

            // Example: a checked child C has an item O with children L1 and L2; if O's ID is
            // already listed, L1 and L2 are appended and patient info is generated from O.
            foreach (var checkUp in children.Where(HasLevel3Children).ToList())
            {
                foreach (var obj in checkUp.Children)
                {
                    if (PassedAnswers.Contains(obj.Id))
                    {
                        foreach (var objChildren in obj.Children)
                            PassedAnswers.Add(objChildren.Id);
                        
                        // Runs once for each checked item that matches, so both patient generators
                        // may run several times per submit.
                        GeneratePatientCkdInform(obj);
                    }
                }
            }
        }

        void GeneratePatientCkdInform(CheckUpRef fullCheckUp)
        {
            PatientController patientController = _diagnosticController.assets.patientController;
            
            // Without a patient controller, no lab info is generated and no error is raised.
            if (patientController == null)
                return;
            
            patientController.Generate_CholesterolInfo_IfNeeded(fullCheckUp);
            patientController.Generate_CKD_EPI_IfNeeded(fullCheckUp);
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
            // Unlike ShouldShowStage, forbidden IDs are filtered out here in every mode.
            if (!_diagnosticController.RuntimeData.CheckUpsById.TryGetValue(
                    "3420", out var researchGroup))
                return Opt<Trigger>.None();

            var forbiddenCheckups = _diagnosticController.RuntimeData.CaseOptionsCheckUps;
            var result = "";
            var markedAnswers = new List<string>();
            foreach (var checkupRef in researchGroup.Children)
            {
                var questionSb = checkupRef.Name + ":";
                var answerSb = "";

                // Only two levels are listed; deeper children are neither shown nor marked.
                foreach (var child in checkupRef.Children.Where(childChild =>
                             !forbiddenCheckups.Contains(childChild.Id)))
                {
                    answerSb += "\n   " + child.Name;
                    markedAnswers.Add(child.Id);
                }

                result += string.IsNullOrEmpty(answerSb) ? "" : questionSb + answerSb + "\n\n";
            }

            // Unlike the instrumental trigger, the text keeps its line breaks.
            return string.IsNullOrEmpty(result)
                ? Opt<Trigger>.None()
                : new Trigger("SelectLab", result, markedAnswers,
                    researchGroup);
        }

        // sCr (креатининемия)
        // (float sCr, bool isMale, int age, bool isBlackRace)
        public static double Calculate_eGFR(float sCr, bool isMale, int age, bool isBlackRace)
        {
            // Conversion factor for unit creatine µmol/l to mg/dl
            const double CF = 0.0113096584483149;

            // Derive creatinine in mg/dl
            double Cnx = sCr * CF;

            // Follows the CKD-EPI creatinine equation. Example: a 50-year-old non-Black male with
            // sCr 88.4 gives Cnx ≈ 1.0, so x = 1, y ≈ 0.881, and 141 × 0.881 × 0.993^50 (≈ 0.704)
            // ≈ 87.4, which rounds to 87.
            float k;
            float a;
            double sex;

            // if Male
            if (isMale)
            {
                k = 0.9f;
                a = -0.411f;
                sex = 1;
            }
            else
            {
                k = 0.7f;
                a = -0.329f;
                sex = 1.018;
            }

            // if black race
            double race = (isBlackRace == true) ? 1.159 : 1;


            // Only one of the two factors differs from 1: x applies when Cnx is below k, and y
            // applies when Cnx is above it.
            double x = Math.Pow(Math.Min(Cnx / k, 1), a);
            double y = Math.Pow(Math.Max(Cnx / k, 1), -1.209);

            double finalResult = 141 * x * y * Math.Pow(0.993, age) * sex * race;

            // Math.Round without a mode rounds midpoints to even, so 86.5 gives 86.
            return Math.Round(finalResult);
        }

        // Коэффициент HDL (ЛПВП) холестерина = общий холестерин – ЛПВП / ЛПВП
        // кх = (оxл - лпвп) / лпвп || Pair (float generalHolesterin, float LPVP)
        public static double Calculator_Cholesterol_HDLratio(float generalHolesterin, float LPVP)
        {
            // Example: total 5.2 and HDL 1.3 give (5.2 − 1.3) / 1.3 = 3.0; an HDL of 0 gives a
            // float infinity or NaN rather than an exception.
            return Math.Round((generalHolesterin - LPVP) / LPVP, 2);
        }

        /// <summary>
        /// True when any grandchild of checkUp has children of its own, that is, when the tree
        /// below it is at least three levels deep.
        /// </summary>
        public static bool HasLevel3Children(CheckUpRef checkUp)
        {
            foreach (var childRef in checkUp.Children)
            {
                var childRefChildren = childRef.Children;
                if (!childRefChildren.Any()) continue;
                
                foreach (var childChildRef in childRefChildren)
                {
                    if (childChildRef.Children.Any())
                        return true;
                }
            }

            return false;
        }

        public bool ShouldShowStage()
        {
            _diagnosticController.RuntimeData.CheckUpsById.TryGetValue(
                "3420", out CheckUpRef labResearchCheckupRef);

            if (labResearchCheckupRef == null)
                return false;

            // Same rule as the instrumental stage: in learning mode, at least one answer must be
            // absent from CaseOptionsCheckUps.
            bool isLearningMode = _diagnosticController.IsLearningMode;

            foreach (var questionCheckupRef in labResearchCheckupRef.Children)
            {
                foreach (var answerCheckupRef in questionCheckupRef.Children)
                {
                    bool isAnswerForbidden = _diagnosticController.RuntimeData.CaseOptionsCheckUps
                        .Contains(answerCheckupRef.Id);

                    if (isAnswerForbidden && isLearningMode) // object is forbidden and player want answer in learning mode
                        continue;

                    return true;
                }
            }

            return false;
        }
    }
}
