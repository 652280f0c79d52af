using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Physiology.Internal;
using Core.Physiology.Internal.Grading;
using Core.Physiology.Internal.Models.Action;
using Core.Physiology.Internal.Models.Questions;
using Core.Physiology.Internal.Report;
using Newtonsoft.Json;
using Pulse.Unity;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The action panel's actions are graded against the grading file of the scenario: an oxygen
    // action expecting the mask (weight 1) at 5..10 L/min (weight 2) within the first minute (weight 1).
    public class PhysiologyGradingTests
    {
        private const string ActionsJson = @"[{""Id"":""oxygen"",""Name"":""Oxygen"",""SeActions"":[""SESupplementalOxygen""],""Parameters"":[
            {""ParameterType"":""Selection"",""Binding"":{""Action"":""SESupplementalOxygen"",""Parameter"":""Device""},""Name"":""Device"",
             ""Options"":[{""Id"":""NasalCannula"",""Name"":""Cannula""},{""Id"":""SimpleMask"",""Name"":""Mask""}]},
            {""ParameterType"":""Number"",""Binding"":{""Action"":""SESupplementalOxygen"",""Parameter"":""Flow""},""Name"":""Flow"",""Min"":0,""Max"":15}]}]";

        private const string GradingJson = @"[{""ActionId"":""oxygen"",""Time"":0,""Duration"":60,""TimeWeight"":1,""Hint"":""Give oxygen"",""Matchers"":[
            {""MatcherType"":""Selection"",""Id"":""SESupplementalOxygen.Device"",""Weight"":1,""Value"":""SimpleMask""},
            {""MatcherType"":""Number"",""Id"":""SESupplementalOxygen.Flow"",""Weight"":2,""Min"":5,""Max"":10}]}]";

        private static Grader NewGrader(string gradingJson = GradingJson)
        {
            var res = Grader.New(gradingJson, ComplexActionModel.FromJson(ActionsJson).Unwrap(), Enumerable.Empty<QuestionModel>());
            return res.Unwrap();
        }

        // What the action panel hands over: the user's choices frozen into the immutable model.
        private static ImmutComplexActionModel UserAction(string device, double flow)
        {
            var action = ComplexActionModel.FromJson(ActionsJson).Unwrap()[0];
            action.ResetSelectables();
            ((ComplexActionParameterSelectionModel)action.Parameters[0]).SelectedOptionId = device;
            ((ComplexActionParameterNumberModel)action.Parameters[1]).SelectedValue = flow;
            return action.ToImmut().Unwrap();
        }

        // The vital-signs monitor's recording that every registered action carries.
        internal static PulseData Monitor()
        {
            var data = ScriptableObject.CreateInstance<PulseData>();
            data.fields = new StringList();
            data.timeStampList = new DoubleList { list = { 0, 1 } };
            data.valuesTable = new System.Collections.Generic.List<DoubleList>();
            foreach (var name in new[] { VSMViewController.ECGIIIDataFieldName, VSMViewController.ABPDataFieldName, VSMViewController.CO2DataFieldName,
                         VSMViewController.HeartRateDataFieldName, VSMViewController.SystolicArterialPressureDataFieldName,
                         VSMViewController.DiastolicArterialPressureDataFieldName, VSMViewController.SaturationDataFieldName,
                         VSMViewController.EndTidalCarbonDioxidePressureDataFieldName, VSMViewController.RespirationRateDataFieldName,
                         VSMViewController.SkinTemperatureDataFieldName })
            {
                data.fields.Add(name.Replace("/", "∕"));
                data.valuesTable.Add(new DoubleList { list = { 70, 72 } });
            }
            return data;
        }

        // Lateness alone is not an error: the parameters count, the time share is lost.
        [Fact]
        public void RightActionInTimeCompletesTheScenarioAndTooLateLosesTheTimeShare()
        {
            var grader = NewGrader();

            var line = grader.RegisterUserAction(UserAction("SimpleMask", 8), Monitor(), 30, null).Unwrap();

            Assert.True(line.Done());
            Assert.Equal(72, line.DataSnapshot.HeartRate.Item2.list.Last());
            Assert.Equal(1.0, grader.CalculateTotalPercent(), 6);
            Assert.Equal("1", grader.CalculateCompleteActions());
            Assert.True(grader.GetFirstIncompleteGradingModel().IsNone());

            var late = NewGrader();
            var lateLine = late.RegisterUserAction(UserAction("SimpleMask", 8), Monitor(), 90, null).Unwrap();

            Assert.True(lateLine.NotInTime());
            Assert.False(lateLine.Error());
            Assert.False(lateLine.Done());
            Assert.Equal(0.5, late.CalculateTotalPercent(), 6);
        }

        [Fact]
        public void BetterRetryTakesTheSlotAndTheFirstTryCostsAsAnExtra()
        {
            var grader = NewGrader();

            grader.RegisterUserAction(UserAction("SimpleMask", 2), Monitor(), 10, null).Unwrap();
            Assert.Equal("1", grader.CalculateErrorActions());
            grader.RegisterUserAction(UserAction("SimpleMask", 8), Monitor(), 20, null).Unwrap();

            Assert.Equal(2, grader.ReportActions.Count);
            Assert.True(grader.ReportActions[0].Done());
            Assert.Equal(20, grader.ReportActions[0].Time);
            Assert.False(grader.ReportActions[1].Gradable);
            Assert.Equal(0.95, grader.CalculateTotalPercent(), 6);
        }

        [Fact]
        public void LoadFailsOnGradingOfAnUnknownActionOrMonitorWithoutVitals()
        {
            Assert.True(Grader.New(GradingJson.Replace("\"oxygen\"", "\"intubation\""), ComplexActionModel.FromJson(ActionsJson).Unwrap(), null).IsErr());

            var grader = NewGrader();
            var monitor = Monitor();
            monitor.fields.list.RemoveAt(3);
            Assert.True(grader.RegisterUserAction(UserAction("SimpleMask", 8), monitor, 30, null).IsErr());
            Assert.Null(grader.ReportActions[0].ActionModel);
        }

        // The printable report on the templates that ship with the program: the full page carries the
        // score circle and the action with its parameters; the algorithm page drops the score block.
        [Fact]
        public void ReportAndAlgorithmPagesAreWrittenFromTheShippedTemplates()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var scenario = Content.Case(
                @"{""id"":7,""name"":""Shock"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""sources"":[]}", "Ward", 3);
            PhysiologyReportHtmlCreator Creator(string name)
            {
                var grader = NewGrader();
                grader.RegisterUserAction(UserAction("SimpleMask", 8), Monitor(), 30, null).Unwrap();
                return new PhysiologyReportHtmlCreator
                {
                    userName = "Student", launchTime = DateTime.Now, caseMode = CaseMode.Exam, scenario = scenario, grader = grader,
                    imageBytes = new List<(byte[], byte[])> { (new byte[] { 1 }, new byte[] { 2 }) },
                    reportPathNoFileExtension = Path.Combine(dir, name),
                };
            }

            try
            {
                Creator("report").CreateReport();
                Creator("algo").CreateAlgo();
                var report = File.ReadAllText(Path.Combine(dir, "report.html"));
                var algo = File.ReadAllText(Path.Combine(dir, "algo.html"));

                Assert.Contains("Shock", report);
                Assert.Contains("Oxygen", report);
                Assert.Contains(">100%</text>", report);
                Assert.Contains("Shock", algo);
                Assert.Contains("Oxygen", algo);
                Assert.DoesNotContain("<svg", algo);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
