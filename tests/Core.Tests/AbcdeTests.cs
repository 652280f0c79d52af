using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Grades;
using Core.Abcde.Report.Html;
using Core.ReportViewer.Document;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // The assessment's physiology actions graded as the grading manager sets them up: a bolus
    // expecting adrenaline (weight 2) at 1 mg (nested, weight 1) within the first minute (weight 1);
    // atropine is listed as a critical error of commission.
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

        // One report row as 058's template builders write it from the printable report's templates.
        private static string Row(List<string> template) => string.Join("\n", template);

        // A wrong drug never takes the expected slot: it is kept as an extra action, and the
        // contraindicated one carries its critical error into the report: the report lists it among
        // the unnecessary actions with its critical error, and the right one as done in full.
        [Fact]
        public void WrongDrugStaysOutOfTheSlotAndContraindicatedOneIsCritical()
        {
            var cooker = NewCooker();

            var atropine = cooker.RegisterUserPulseAction(Choose("Atropine"), PhysiologyGradingTests.Monitor(), 10, null, "student").Unwrap();
            Assert.False(atropine.Gradable);
            Assert.True(cooker.ReportActions[0].NotDone());
            Assert.Equal("Atropine is contraindicated", cooker.GetFirstCriticalErrorMessage().Unwrap());

            var adrenaline = cooker.RegisterUserPulseAction(Choose("Adrenaline", "1mg"), PhysiologyGradingTests.Monitor(), 30, null, "student").Unwrap();

            Assert.Same(cooker.ReportActions[0], adrenaline);
            Assert.True(adrenaline.Done());
            Assert.Equal(1, cooker.CompleteActions());
            Assert.Equal(1, cooker.ErrorActions());
            Assert.Equal(0.95, cooker.CalculateTotalPercent(), 6);
            Assert.True(cooker.GetFirstIncompleteGradingModel().IsNone());

            var templates = new HtmlAbcdeCreatorResources();
            var complete = Row(TemplateBuilderForComplete.GenerateCompleteAction(1, adrenaline, new List<(byte[], byte[])> { (new byte[1], new byte[1]) }, templates));
            Assert.Contains("<th colspan=\"27\">Bolus</th><th><span class=\"icon icon_Pass\"></span>100%</th>", complete);
            Assert.Contains("Drug: Adrenaline", complete);
            Assert.Contains("Dose: 1 mg", complete);
            var unnecessary = Row(TemplateBuilderForUnnecessary.GenerateUnnecessaryAction(1, atropine, templates));
            Assert.Contains("Atropine is contraindicated", unnecessary);
            Assert.Contains("icon_Error", unnecessary);
            Assert.Contains("Drug: Atropine", unnecessary);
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
