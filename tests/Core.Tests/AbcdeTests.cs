using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Abcde;
using Core.Abcde.ActionUI;
using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Grades;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.UI;
using Core.Debriefing;
using Core.ScenarioSelector;
using Core.Warning;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Core.Tests
{
    // The assessment's physiology actions: a bolus expecting adrenaline (weight 2) at 1 mg (nested,
    // weight 1) within the first minute (weight 1); atropine is listed as a critical error of
    // commission. A case of the test's own content is launched, played and reported in the desktop start.
    [Collection(PlayerLoop.Name)]
    public class AbcdeTests
    {
        private const string ActionsJson = @"[{""Id"":""Bolus"",""Name"":""Bolus"",""PulseActions"":[""SESubstanceBolus""],""Selections"":[
            {""Id"":""Drugs"",""Name"":""Drug"",""Options"":[
                {""Id"":""Adrenaline"",""Name"":""Adrenaline"",""Selections"":[{""Id"":""Dose"",""Name"":""Dose"",""Options"":[
                    {""Id"":""1mg"",""Name"":""1 mg""},{""Id"":""2mg"",""Name"":""2 mg""}]}]},
                {""Id"":""Atropine"",""Name"":""Atropine""}]}]}]";

        private const string GradeJson = @"[{""ActionId"":""Bolus"",""Time"":0,""Duration"":60,""TimeWeight"":1,""Hint"":""Give adrenaline"",""Matchers"":[
            {""Id"":""Drugs"",""Weight"":2,""SelectedOptionId"":""Adrenaline"",""SelectedOptionMatchers"":[
                {""Id"":""Dose"",""Weight"":1,""SelectedOptionId"":""1mg""}]}]}]";

        private const string CommissionJson = @"[{""ActionId"":""Bolus"",""CriticalError"":""Atropine is contraindicated"",""Matchers"":[
            {""Id"":""Drugs"",""SelectedOptionId"":""Atropine""}]}]";

        private static readonly ActionModel Bolus = JsonConvert.DeserializeObject<List<ActionModel>>(ActionsJson)[0];

        // What GradingManager.New does with the scenario's grading models before the cooker gets them.
        private static PhysiologyReportDataCooker NewCooker()
        {
            var grades = JsonConvert.DeserializeObject<List<ActionGrade>>(GradeJson);
            grades.ForEach(g => g.SetReferenceActionModelAndCalculateWeightSum(Bolus));
            return new PhysiologyReportDataCooker(grades, JsonConvert.DeserializeObject<List<CommissionCriticalError>>(CommissionJson));
        }

        private static ActionModel Choose(string drug, string dose = null)
        {
            var action = Bolus.CopyWithChangedOption("Drugs", drug).Unwrap();
            return dose == null ? action : action.CopyWithChangedOption("Dose", dose).Unwrap();
        }

        // The case's books (a patient, its age period, gender and race, and check table 1) and the
        // files the launch downloads: the runtime data with no check-ups, the base actions (the
        // bolus and the oxygen every case holds), the monitor's data requests, the scenario with
        // its grading, a Pulse state and the status.
        private static void Prepare(string data)
        {
            var books = new Dictionary<string, string>
            {
                ["Patient"] = @"{""Items"":[{""id"":1,""age"":40,""age_period_id"":1,""race_id"":1,""first_name"":""Ann"",""last_name"":""Lee""}]}",
                ["AgePeriod"] = @"{""Items"":[{""id"":1,""name"":""Adult"",""gender_id"":1}]}",
                ["Gender"] = @"{""Items"":[{""id"":1,""value"":2,""name"":""Female""}]}",
                ["Race"] = @"{""Items"":[{""id"":1,""value"":1,""name"":""Any""}]}",
                ["CheckTables"] = @"{""Items"":[{""id"":1,""actions"":[]}]}",
            };
            foreach (var (id, json) in books)
                Content.AddBook(data, id, $"Test/{id}.json", json);
            Content.AddBook(data, "DiagnosticRuntime", "Test/Runtime", null);
            Content.Store(data, "Test/Runtime/000000000081.json", @"{""checkups"":[]}");

            var actions = JArray.Parse(ActionsJson);
            actions.Add(JObject.Parse(@"{""Id"":""SupplementalOxygen"",""Name"":""Oxygen"",""PulseActions"":[],""Selections"":[
                {""Id"":""Device"",""Name"":""Device"",""Options"":[{""Id"":""Cannula"",""Name"":""Cannula""},
                    {""Id"":""Mask"",""Name"":""Mask"",""Selections"":[{""Id"":""Flow"",""Name"":""Flow"",""Options"":[{""Id"":""10"",""Name"":""10 L/min""}]}]}]}]}"));
            Content.Store(data, "IxnobexBooks/PhysiologyV2/en/AbcdeBaseActionModels.json", actions.ToString());
            Content.Store(data, "IxnobexBooks/PhysiologyV2/en/DataRequestModels.json", DataRequests);
            Content.Store(data, "IxnobexBooks/PhysiologyV2/en/data81.json", $@"{{""Grade"":{GradeJson},""CommissionCriticalActions"":{CommissionJson},
                ""Actions"":{{""InfusionsBase"":[],""Infusions"":[],""SubstancesBase"":[""Bolus""],""Substances"":[],""ManipulationsBase"":[],""Manipulations"":[]}},
                ""Diagnose"":[],""Questions"":[],""ResearchDataRequests"":[],""Events"":[]}}");
            Content.Store(data, "IxnobexBooks/PhysiologyV2/state81.json", @"{""HeartRate"":{""Value"":72}}");
            Content.Store(data, "IxnobexBooks/PhysiologyV2/status.json", "{}");
            Content.Store(data, "2025/Bundles/StandaloneLinux/catalog_bundles.json", @"{""Entries"":[{""Key"":""vl66"",""Type"":""Scene""},{""Key"":""DP1"",""Type"":""Prefab""}]}");
        }

        // The monitor's ten readings that every case shows.
        internal const string DataRequests = @"[
            {""RequestType"":""ECG"",""Property"":""Lead3ElectricPotential"",""Additional"":{""Unit"":""ElectricPotentialUnit.mV""}},
            {""RequestType"":""Physiology"",""Property"":""ArterialPressure"",""Additional"":{""Unit"":""PressureUnit.mmHg""}},
            {""RequestType"":""GasCompartment"",""Property"":""PartialPressure"",""Additional"":{""Unit"":""PressureUnit.mmHg"",""Compartment"":""Carina"",""Substance"":""CarbonDioxide""}},
            {""RequestType"":""Physiology"",""Property"":""HeartRate"",""Additional"":{""Unit"":""FrequencyUnit.1/min""}},
            {""RequestType"":""Physiology"",""Property"":""SystolicArterialPressure"",""Additional"":{""Unit"":""PressureUnit.mmHg""}},
            {""RequestType"":""Physiology"",""Property"":""DiastolicArterialPressure"",""Additional"":{""Unit"":""PressureUnit.mmHg""}},
            {""RequestType"":""Physiology"",""Property"":""OxygenSaturation""},
            {""RequestType"":""Physiology"",""Property"":""EndTidalCarbonDioxidePressure"",""Additional"":{""Unit"":""PressureUnit.mmHg""}},
            {""RequestType"":""Physiology"",""Property"":""RespirationRate"",""Additional"":{""Unit"":""FrequencyUnit.1/min""}},
            {""RequestType"":""Physiology"",""Property"":""SkinTemperature"",""Additional"":{""Unit"":""TemperatureUnit.degC""}}]";

        private static ScenarioSelectorData Case() => Content.Case(
            @"{""id"":81,""name"":""Shock"",""check_table_id"":1,""patient_id"":1,""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""sources"":[]}", "vl66", 8);

        // A button of the case's view, as its prefab holds it (a toggle's is its own button).
        private static Button ViewButton(AbcdeController controller, string name, bool toggle = false)
        {
            var holder = controller.transform.Find(name + " row/" + name);
            return toggle ? holder.Find("button row/button").GetComponent<Button>() : holder.GetComponent<Button>();
        }

        // An option of the action panel on screen, clicked once the panel's previous content is gone.
        private static void Option(string name)
        {
            IEnumerable<ActionParameterOptionButton> Shown() => Object.FindObjectsByType<ActionParameterOptionButton>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(b => b.tmp.text == name);
            Assert.True(PlayerLoop.RunUntil(() => Shown().Count() == 1));
            PlayerLoop.Click(Shown().Single().btn);
        }

        // The case launched from the scenario selector in the given mode, once it runs.
        private static AbcdeController Launch(DesktopStart start, CaseMode mode)
        {
            var controller = start.Container.Resolve<AbcdeController>();
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = Case();
            selector.PrepareAndLaunchCase(mode);
            Assert.True(PlayerLoop.RunUntil(() => controller.IsRunning() && !controller.IsLoading));
            return controller;
        }

        // Launched from the scenario selector, the case's clock runs; atropine, then adrenaline at
        // 1 mg are given from the substance panel, then oxygen; the finished case's saved report holds
        // the rows that 058's template builders write for them.
        [Fact]
        public void LaunchedCaseGradesItsActionsIntoTheSavedReport()
        {
            // The patient's place in the location, as its scene holds it.
            using var start = new DesktopStart(withBackend: true, prepare: Prepare, scene: () => new GameObject("LayDownPoint"));
            var controller = Launch(start, CaseMode.Exam);
            var view = controller.GetComponent<AbcdeView>();
            Assert.True(PlayerLoop.RunUntil(() => view.timerTmp.text == "00:02"));

            PlayerLoop.Click(ViewButton(controller, "substanceButton", toggle: true));
            Option("Atropine");
            PlayerLoop.Click(ViewButton(controller, "substanceButton", toggle: true));
            Option("Adrenaline");
            Option("1 mg");
            Assert.Equal(1, controller.GradingManager.CalculateCompleteActions());
            // Oxygen by mask: the edited action is kept for the next time the panel opens.
            PlayerLoop.Click(ViewButton(controller, "oxygenButton", toggle: true));
            Option("Mask");
            Option("10 L/min");
            var oxygen = Content.Field<ScenarioState>(view, "ScenarioState").BaseActions.Last();
            Assert.Equal("Mask", oxygen.FindParameterStructured("Device").Unwrap().SelectedOrFirstOption.Id);

            PlayerLoop.Click(ViewButton(controller, "finishScenarioButton"));
            PlayerLoop.Click(Object.FindObjectOfType<WarningView>().warningButton1.btn);
            Assert.True(PlayerLoop.RunUntil(() => !controller.IsRunning()));
            // The saved report that the finished case's debriefing opens.
            var report = File.ReadAllText(start.Container.Resolve<DebriefingController>().ReportPath + ".html");
            Assert.Contains("<th colspan=\"27\">Bolus</th><th><span class=\"icon icon_Pass\"></span>100%</th>", report);
            Assert.Contains("Drug: Adrenaline </td><td>+50%", report);
            Assert.Contains("Dose: 1 mg </td><td>+25%", report);
            Assert.Contains(": 00:00:02</td><td>+25%", report);
            Assert.Contains("<th colspan=\"27\">Bolus (: Atropine is contraindicated)</th><th><span class=\"icon icon_Error\"></span>-5%</th>", report);
            Assert.Contains("Drug: Atropine</td>", report);
        }

        // A case whose check table is not in the books fails to launch once its state is loaded:
        // the warning shows and no case is left running.
        [Fact]
        public void ACaseThatFailsToLaunchIsNotLeftRunning()
        {
            using var start = new DesktopStart(withBackend: true, prepare: Prepare, scene: () => new GameObject("LayDownPoint"));
            var controller = start.Container.Resolve<AbcdeController>();
            var selector = start.Container.Resolve<IScenarioSelectorController>();
            selector.SelectedScenario = Content.Case(
                @"{""id"":81,""name"":""Shock"",""check_table_id"":2,""patient_id"":1,""location_id"":1,""development_status_id"":1,""scenario_type_id"":1,""sources"":[]}", "vl66", 8);
            selector.PrepareAndLaunchCase(CaseMode.Exam);
            var warning = Object.FindObjectOfType<WarningView>();
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf));
            Assert.False(controller.IsRunning());
        }

        // In learning mode the case's next hint is spoken a second after the launch; a dialog then plays
        // and ends. Oxygen given afterwards asks for the same hint again, and it is spoken again.
        [Fact]
        public void AHintSpokenBeforeADialogIsSpokenAgainAfterIt()
        {
            using var start = new DesktopStart(withBackend: true, prepare: Prepare, scene: () => new GameObject("LayDownPoint"));
            var speaker = start.Container.Resolve<Core.SpeechKit.Speaker>();
            var controller = Launch(start, CaseMode.Learning);
            Assert.True(PlayerLoop.RunUntil(() => speaker.IsSpeaking));
            Assert.True(PlayerLoop.RunUntil(() => !speaker.IsSpeaking));
            Assert.Equal("Give adrenaline", Content.Field<Core.UI.ScrollHintController>(controller, "topScrollHint").LastHint);

            var finished = false;
            Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayDialogSignal>().Dispatch(
                new List<Phrase> { new Phrase("Where does it hurt?", Core.SpeechKit.CharacterType.student) }, () => finished = true);
            Assert.True(PlayerLoop.RunUntil(() => finished && !speaker.IsSpeaking));

            PlayerLoop.Click(ViewButton(controller, "oxygenButton", toggle: true));
            Option("Cannula");
            Assert.True(PlayerLoop.RunUntil(() => speaker.IsSpeaking));
        }

        // Group A holds a chest X-ray whose result is viewed once (10100) and shows two findings; the
        // books hold a third. Opened in an exam, the panel offers the three findings to choose from.
        [Fact]
        public void AnImageViewedOnceOffersItsFindingsAndTheirDistractors()
        {
            using var start = new DesktopStart(withBackend: true, scene: () => new GameObject("LayDownPoint"), prepare: data =>
            {
                Prepare(data);
                Content.AddBook(data, "CheckupsV2", "Test/CheckUps.json", @"{""Items"":[{""id"":9943,""name"":""Airway""},
                    {""id"":501,""parent_id"":9943,""name"":""Chest X-ray""},{""id"":10100,""parent_id"":501,""name"":""Result available""},
                    {""id"":502,""parent_id"":10100,""name"":""Clear lungs""},{""id"":503,""parent_id"":10100,""name"":""Rib fracture""},
                    {""id"":504,""parent_id"":10100,""name"":""Effusion""}]}");
                Content.Store(data, "Test/Runtime/000000000081.json",
                    @"{""checkups"":[{""id"":9943},{""id"":501},{""id"":10100},{""id"":502},{""id"":503}]}");
            });
            var controller = Launch(start, CaseMode.Exam);

            PlayerLoop.Click(ViewButton(controller, "aButton", toggle: true));
            TextButton xRay() => Object.FindObjectsOfType<TextButton>().SingleOrDefault(b => b.tmp.text == "Chest X-ray");
            Assert.True(PlayerLoop.RunUntil(() => xRay() != null));
            PlayerLoop.Click(xRay().btn);
            string[] Findings() => Object.FindObjectsOfType<ToggleTextButton>()
                .Select(t => Content.Field<TMPro.TextMeshProUGUI>(t, "titleTmp").text).OrderBy(t => t).ToArray();
            Assert.True(PlayerLoop.RunUntil(() => Findings().Length > 0));
            Assert.Equal(new[] { "Clear lungs", "Effusion", "Rib fracture" }, Findings());
        }

        // Adrenaline at 1 mg completes the bolus, whose charts the finished case's report captures, each
        // into a render texture of its own: once the report is saved, none of them is left.
        [Fact]
        public void TheReportsChartCapturesLeaveNoRenderTexture()
        {
            using var log = new LogRecorder();
            using var start = new DesktopStart(withBackend: true, prepare: Prepare, scene: () => new GameObject("LayDownPoint"));
            var controller = Launch(start, CaseMode.Exam);
            Assert.True(PlayerLoop.RunUntil(() => controller.GetComponent<AbcdeView>().timerTmp.text == "00:02"));
            PlayerLoop.Click(ViewButton(controller, "substanceButton", toggle: true));
            Option("Adrenaline");
            Option("1 mg");

            var camera = Content.Field<Camera>(Object.FindObjectsByType<Core.Abcde.Report.ReportGenerator.AbcdeReportGenerator>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(), "captureCamera");
            var captures = new HashSet<RenderTexture>();
            PlayerLoop.Click(ViewButton(controller, "finishScenarioButton"));
            PlayerLoop.Click(Object.FindObjectOfType<WarningView>().warningButton1.btn);
            Assert.True(PlayerLoop.RunUntil(() =>
            {
                if (camera.targetTexture is { } texture) captures.Add(texture);
                return !controller.IsRunning();
            }));
            PlayerLoopRunner.RunFrames(2);
            Assert.True(2 == captures.Count, log.ToString());
            Assert.All(captures, texture => Assert.True(texture == null));
        }

        // The right drug at the wrong dose fills the slot as an error: the nested weight is lost,
        // not merely withheld (1/4 time + 2/4 drug - 1/4 dose).
        [Fact]
        public void RightDrugWrongDoseIsAnErrorThatCostsTheNestedShare()
        {
            var cooker = NewCooker();

            var line = cooker.RegisterUserPulseAction(Choose("Adrenaline", "2mg"), PhysiologyGradingTests.Monitor(), 30, null, "student").Unwrap();

            Assert.True(line.Error());
            Assert.False(line.Done());
            Assert.Equal(0.5, line.GetCompleteScore(), 6);
            Assert.Equal("Give adrenaline", cooker.GetFirstIncompleteGradingModel().Unwrap().Hint);
            Assert.True(cooker.GetFirstCriticalErrorMessage().IsNone());
        }
    }
}
