/*
 * A Grader is built from the grading JSON, the action models and a list of questions. Each action
 * the panel hands over is registered with a monitor recording and a time, which fills or adds
 * report lines that are then scored. The unit tests check lateness, a retry, load and registration
 * errors, and the HTML pages that PhysiologyReportHtmlCreator writes from a graded run. The last
 * test stores the case's files in the content store, launches the case through the scenario
 * selector and drives the real panel and finish buttons. It then reads the debriefing's saved
 * report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Debriefing;
using Core.Physiology;
using Core.Physiology.Internal;
using Core.Physiology.Internal.ActionUIComponents;
using Core.Physiology.Internal.Grading;
using Core.Physiology.Internal.Models.Action;
using Core.Physiology.Internal.Models.Questions;
using Core.Physiology.Internal.Report;
using Core.ScenarioSelector;
using Core.UI;
using Core.Warning;
using Newtonsoft.Json;
using Pulse.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Core.Tests
{
    // The action panel's actions are graded against the grading file of the scenario: an oxygen
    // action expecting the mask (weight 1) at 5..10 L/min (weight 2) within the first minute (weight 1).
    // In the desktop start, a case of these files is launched and the action given from its panel.
    [Collection(PlayerLoop.Name)]
    public class PhysiologyGradingTests
    {
        /// <summary>
        /// The option Id "SimpleMask" is what the grading matcher compares against; "Mask" is only
        /// the label a user sees in the dropdown.
        /// </summary>
        private const string ActionsJson = @"[{""Id"":""oxygen"",""Name"":""Oxygen"",""SeActions"":[""SESupplementalOxygen""],""Parameters"":[
            {""ParameterType"":""Selection"",""Binding"":{""Action"":""SESupplementalOxygen"",""Parameter"":""Device""},""Name"":""Device"",
             ""Options"":[{""Id"":""NasalCannula"",""Name"":""Cannula""},{""Id"":""SimpleMask"",""Name"":""Mask""}]},
            {""ParameterType"":""UnitNumber"",""Binding"":{""Action"":""SESupplementalOxygen"",""Parameter"":""Flow""},""Name"":""Flow"",""Min"":0,""Max"":15,
             ""Units"":[{""Id"":""L/min"",""Name"":""L/min""}]}]}]";

        /// <summary>
        /// Each matcher Id is "engine action.parameter" and names a binding of ActionsJson. Time 0
        /// and Duration 60 give the window in which an action scores the time share: the
        /// registrations at 10, 20 and 30 fall inside it, and the one at 90 falls outside.
        /// </summary>
        private const string GradingJson = @"[{""ActionId"":""oxygen"",""Time"":0,""Duration"":60,""TimeWeight"":1,""Hint"":""Give oxygen"",""Matchers"":[
            {""MatcherType"":""Selection"",""Id"":""SESupplementalOxygen.Device"",""Weight"":1,""Value"":""SimpleMask""},
            {""MatcherType"":""UnitNumber"",""Id"":""SESupplementalOxygen.Flow"",""Weight"":2,""Units"":[{""Id"":""L/min"",""Min"":5,""Max"":10}]}]}]";

        /// <summary>
        /// The Grader.New result is unwrapped, so a grading file that fails to load fails the test
        /// here.
        /// </summary>
        private static Grader NewGrader(string gradingJson = GradingJson)
        {
            // An empty question list is passed, so only actions are graded.
            var res = Grader.New(gradingJson, ComplexActionModel.FromJson(ActionsJson).Unwrap(), Enumerable.Empty<QuestionModel>());
            return res.Unwrap();
        }

        // What the action panel hands over: the user's choices frozen into the immutable model.
        private static ImmutComplexActionModel UserAction(string device, double flow)
        {
            // A fresh parse each time keeps every registered action independent of the others.
            var action = ComplexActionModel.FromJson(ActionsJson).Unwrap()[0];
            // The Flow unit is not set, so the only unit, L/min, is assumed to stay selected after
            // the reset.
            action.ResetSelectables();
            ((ComplexActionParameterSelectionModel)action.Parameters[0]).SelectedOptionId = device;
            ((ComplexActionParameterUnitNumberModel)action.Parameters[1]).SelectedValue = flow;
            // This is the frozen copy that RegisterUserAction takes.
            return action.ToImmut().Unwrap();
        }

        // The vital-signs monitor's recording that every registered action carries.
        internal static PulseData Monitor()
        {
            // The recording is built in memory as a ScriptableObject instance, not loaded from an
            // asset.
            var data = ScriptableObject.CreateInstance<PulseData>();
            data.fields = new StringList();
            // There are two time stamps, and every field gets one value per stamp (70, then 72),
            // so the rows match the time list in length.
            data.timeStampList = new DoubleList { list = { 0, 1 } };
            data.valuesTable = new System.Collections.Generic.List<DoubleList>();
            foreach (var name in new[] { VSMViewController.ECGIIIDataFieldName, VSMViewController.ABPDataFieldName, VSMViewController.CO2DataFieldName,
                         VSMViewController.HeartRateDataFieldName, VSMViewController.SystolicArterialPressureDataFieldName,
                         VSMViewController.DiastolicArterialPressureDataFieldName, VSMViewController.SaturationDataFieldName,
                         VSMViewController.EndTidalCarbonDioxidePressureDataFieldName, VSMViewController.RespirationRateDataFieldName,
                         VSMViewController.SkinTemperatureDataFieldName })
            {
                // Each "/" in a name is stored as the division slash "∕". Registrations with this
                // recording succeed, so the grader finds the fields under these names.
                data.fields.Add(name.Replace("/", "∕"));
                data.valuesTable.Add(new DoubleList { list = { 70, 72 } });
            }
            return data;
        }

        // Lateness alone is not an error: the parameters count, the time share is lost, no hint follows.
        [Fact]
        public void TooLateLosesOnlyTheTimeShare()
        {
            // Each test gets its own Grader, so report lines and scores never carry over between
            // tests.
            var grader = NewGrader();
            // The time 90 lies past the 60-second window, but the mask and 8 L/min both match.
            var line = grader.RegisterUserAction(UserAction("SimpleMask", 8), Monitor(), 90, null).Unwrap();

            Assert.True(line.NotInTime());
            Assert.False(line.Error());
            Assert.False(line.Done());
            // The late but otherwise right action is pinned at 0.5 of the total.
            Assert.Equal(0.5, grader.CalculateTotalPercent(), 6);
            // None is returned because the only grading entry already has a matching action, even
            // though it came late.
            Assert.True(grader.GetFirstIncompleteGradingModel().IsNone());
        }

        [Fact]
        public void BetterRetryTakesTheSlotAndTheFirstTryCostsAsAnExtra()
        {
            var grader = NewGrader();

            // A flow of 2 is below the matcher's minimum of 5, so this first try is an error.
            grader.RegisterUserAction(UserAction("SimpleMask", 2), Monitor(), 10, null).Unwrap();
            // The error count comes back as text.
            Assert.Equal("1", grader.CalculateErrorActions());
            // A flow of 8 is inside 5..10, and the time is still inside the window.
            grader.RegisterUserAction(UserAction("SimpleMask", 8), Monitor(), 20, null).Unwrap();

            // The retry takes the graded slot at index 0 with its own time, 20. The first try
            // moves to a second line.
            Assert.Equal(2, grader.ReportActions.Count);
            Assert.True(grader.ReportActions[0].Done());
            Assert.Equal(20, grader.ReportActions[0].Time);
            // The moved first try is no longer gradable.
            Assert.False(grader.ReportActions[1].Gradable);
            // The extra try lowers the total from a full score to 0.95.
            Assert.Equal(0.95, grader.CalculateTotalPercent(), 6);
        }

        [Fact]
        public void LoadFailsOnGradingOfAnUnknownActionOrMonitorWithoutVitals()
        {
            // A grading entry for an action id that is not among the action models makes the load
            // fail. Here null is passed for the questions.
            Assert.True(Grader.New(GradingJson.Replace("\"oxygen\"", "\"intubation\""), ComplexActionModel.FromJson(ActionsJson).Unwrap(), null).IsErr());

            var grader = NewGrader();
            var monitor = Monitor();
            // Index 3 is the heart-rate field in Monitor's name order, so the vital it names is
            // missing.
            monitor.fields.list.RemoveAt(3);
            // Registration fails as a result rather than throwing.
            Assert.True(grader.RegisterUserAction(UserAction("SimpleMask", 8), monitor, 30, null).IsErr());
            // A failed registration leaves the first report line without an action model.
            Assert.Null(grader.ReportActions[0].ActionModel);
        }

        // The printable report on the templates that ship with the program: the full page carries the
        // score circle and the action with its parameters; the algorithm page drops the score block.
        [Fact]
        public void ReportAndAlgorithmPagesAreWrittenFromTheShippedTemplates()
        {
            // The pages go to a fresh temporary directory, which the finally block deletes even
            // when an assertion fails.
            var dir = Directory.CreateTempSubdirectory().FullName;
            // The scenario gives the pages their case name, "Shock".
            var scenario = Content.Case(
                @"{""id"":7,""name"":""Shock"",""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""sources"":[]}", "Ward", 3);
            // Each page gets its own grader holding one right action in time (mask at 8 L/min at
            // 30 s), so the full page must show 100%.
            PhysiologyReportHtmlCreator Creator(string name)
            {
                var grader = NewGrader();
                grader.RegisterUserAction(UserAction("SimpleMask", 8), Monitor(), 30, null).Unwrap();
                // The image list is one pair of one-byte arrays, enough for the pages to be
                // written.
                return new PhysiologyReportHtmlCreator
                {
                    userName = "Student", launchTime = DateTime.Now, caseMode = CaseMode.Exam, scenario = scenario, grader = grader,
                    imageBytes = new List<(byte[], byte[])> { (new byte[] { 1 }, new byte[] { 2 }) },
                    reportPathNoFileExtension = Path.Combine(dir, name),
                };
            }

            // CreateReport and CreateAlgo each write to reportPathNoFileExtension with ".html"
            // added.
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
                // The algorithm page has no SVG at all, so it has no score circle.
                Assert.DoesNotContain("<svg", algo);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The case's files (territory 5): the oxygen action, the monitor's readings, a resting state, no
        // timed events or questions; and its model in the content catalog.
        private static void Prepare(string data)
        {
            // The "5" in the file names matches the case's territory_id of 5. The data requests
            // are the ones another test class already defines.
            var files = new Dictionary<string, string>
            {
                ["BaseActionModels"] = ActionsJson, ["DataRequestModels"] = AbcdeTests.DataRequests, ["grade5"] = GradingJson,
                ["actions5"] = @"{""BaseActions"":[""oxygen""],""CustomActions"":[]}", ["state5"] = @"{""HeartRate"":{""Value"":72}}",
                ["scenario5"] = "[]", ["questions5"] = "[]",
            };
            // All the files live under one book path, one JSON file per key.
            foreach (var (name, json) in files) Content.Store(data, $"IxnobexBooks/Physiology/en/{name}.json", json);
            // The catalog lists the scene "vl66", which the case is launched with.
            Content.Store(data, "2025/Bundles/StandaloneLinux/catalog_bundles.json", @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""DP1"",""Type"":""Prefab""}]}");
        }

        /// <summary>
        /// Assert.Single fails the test unless exactly one instance of that component exists.
        /// </summary>
        private static T Shown<T>() where T : Component => Assert.Single(UnityEngine.Object.FindObjectsOfType<T>());

        // Launched from the scenario selector: the oxygen action clicked in the actions list opens its
        // panel; the mask at 8 L/min applied and the case finished, the debriefing's report scores it 100 %.
        [Fact]
        public void AnActionClickedInTheListOpensItsPanelAndIsGradedWhenApplied()
        {
            // The backend is enabled, and the scene holds one object named "LayDownPoint".
            using var start = new DesktopStart(withBackend: true, prepare: Prepare, scene: () => new GameObject("LayDownPoint"));
            var controller = start.Container.Resolve<PhysiologyController>();
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = Content.Case(
                @"{""id"":51,""name"":""Hypoxia"",""patient_id"":1,""territory_id"":5,""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""sources"":[]}", "vl66", 6);
            selector.PrepareAndLaunchCase(CaseMode.Exam);
            // This waits, for at most ten seconds of real time, until the physiology controller
            // reports it is running.
            Assert.True(PlayerLoop.RunUntil(controller.IsRunning));
            var view = controller.GetComponent<PhysiologyView>();

            // The view's controls are private fields, reached by name through Content.Field.
            PlayerLoop.Click(Content.Field<Button>(Content.Field<ToggleButton>(view, "actionsButton"), "button"));
            var oxygen = Shown<ActionButton>();
            Assert.Equal("Oxygen", Content.Field<TMPro.TMP_Text>(oxygen, "labelTMP").text);
            PlayerLoop.Click(Content.Field<Button>(oxygen, "button"));
            // The device dropdown is the one offering "Mask". Its value is set to that option's
            // index, which stands for the option Id SimpleMask.
            var device = UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Dropdown>().Single(d => d.options.Any(o => o.text == "Mask"));
            device.value = device.options.FindIndex(o => o.text == "Mask");
            // The slider value is the flow in L/min, and 8 lies inside the matcher's 5..10.
            Content.Field<Slider>(Shown<RangedScalarComponent>(), "slider").value = 8;
            var apply = Content.Field<Button>(controller.GetComponent<SingleActionPanelViewController>(), "applyButton");
            // The click waits until apply is interactable, because a click on a disabled control
            // takes no effect.
            Assert.True(PlayerLoop.RunUntil(apply.IsInteractable));
            PlayerLoop.Click(apply);

            // Finishing first shows a warning, and the debriefing opens only after its first
            // button is clicked.
            PlayerLoop.Click(Content.Field<Button>(view, "finishScenarioButton"));
            var warning = UnityEngine.Object.FindObjectOfType<WarningView>();
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf));
            PlayerLoop.Click(warning.warningButton1.btn);
            var debriefing = start.Container.Resolve<DebriefingController>();
            Assert.True(PlayerLoop.RunUntil(() => debriefing.IsVisible));
            // The debriefing gives the report path without its extension.
            var report = File.ReadAllText(debriefing.ReportPath + ".html");
            Assert.Contains("Oxygen", report);
            Assert.Contains(">100%</text>", report);
            Assert.Contains("<td>1</td>", report); // the summary's count of actions done
        }
    }
}
