/*
 * The constructor builds a minimal ManipulationMultiselect by hand: a panel with one Toggle
 * template carrying a TextMeshProUGUI label, and two TextButtons. These are injected into private
 * fields by reflection. Answer parses the step JSON in Exam mode, ticks the shown boxes whose
 * labels match, and presses the first check button. It returns the grade the component writes to
 * reportInfo.answers[0]. The critical callback stores its comment in _critical, which stays null
 * when the callback isn't called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Common;
using Core.Manipulation;
using Core.UI;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Core.Tests
{
    // A multiple-choice step of a manipulation: the answers are shown on the pooled checkboxes
    // (one template in the panel, the rest cloned), the check button grades every shown box.
    [Collection(PlayerLoop.Name)]
    public class ManipulationTests
    {
        /// <summary>
        /// Two of the three answers are right; since the step is critical, a wrong grade is
        /// expected to pass "Wrong drugs" to the critical callback.
        /// </summary>
        private const string StepJson = @"{""heading"":""Which drugs?"",""answer_type"":""ButtonList"",""is_multiselect"":true,
            ""is_critical"":true,""comment"":""Wrong drugs"",""answers"":[
            {""answer"":""Adrenaline"",""is_correct"":true},{""answer"":""Atropine""},{""answer"":""Saline"",""is_correct"":true}]}";

        private readonly ManipulationMultiselect _multiselect;
        private readonly TextButton _checkButton;
        /// <summary>
        /// answers needs exactly one slot, because Answer reads index 0.
        /// </summary>
        private readonly ContextData<ManipulationRuntimeDataItem> _runtime = new();
        private string _critical;

        public ManipulationTests()
        {
            var panel = new GameObject("Checkbox");
            var box = new GameObject("Item");
            box.transform.SetParent(panel.transform);
            var template = box.AddComponent<Toggle>();
            new GameObject("Label").transform.SetParent(box.transform);
            // The label sits on a child, so Label's GetComponentInChildren finds it on cloned
            // boxes too.
            box.transform.GetChild(0).gameObject.AddComponent<TextMeshProUGUI>();

            _multiselect = new GameObject("Multiselect").AddComponent<ManipulationMultiselect>();
            _checkButton = NewTextButton("Check");
            Set("checkboxes", new List<Toggle> { template });
            // Only the first button, Check, is ever pressed; CheckModel is set but not used by
            // these tests.
            Set("checkMultiselectButton", new[] { _checkButton, NewTextButton("CheckModel") });
            _runtime.reportInfo.answers = new int[1];
        }

        private static TextButton NewTextButton(string name)
        {
            var go = new GameObject(name);
            var button = go.AddComponent<TextButton>();
            button.btn = go.AddComponent<Button>();
            button.tmp = go.AddComponent<TextMeshProUGUI>();
            return button;
        }

        private void Set(string field, object value) =>
            typeof(ManipulationMultiselect).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_multiselect, value);

        // Shows the step, ticks the named answers and presses the check button.
        private int Answer(params string[] ticked)
        {
            var model = new ManipulationModel(new GameObject("Model"));
            _multiselect.Setup(model);
            _multiselect.ParseMultiselect(JsonConvert.DeserializeObject<ManipulationRuntimeDataItem>(StepJson), CaseMode.Exam, model,
                () => { }, _runtime, comment => _critical = comment);

            // Inactive pooled boxes are left out, so the label check sees just the three answers;
            // the labels are sorted because clones may appear in any order.
            var shown = ((List<Toggle>)typeof(ManipulationMultiselect).GetField("checkboxes", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(_multiselect)).Where(t => t.gameObject.activeSelf).ToList();
            Assert.Equal(new[] { "Adrenaline", "Atropine", "Saline" }, shown.Select(Label).OrderBy(s => s));
            foreach (var toggle in shown.Where(t => ticked.Contains(Label(t))))
                PlayerLoop.Click(toggle);

            PlayerLoop.Click(_checkButton.btn);
            // 1 means correct and -1 wrong, as the two grading tests show.
            return _runtime.reportInfo.answers[0];
        }

        private static string Label(Toggle toggle) => toggle.GetComponentInChildren<TextMeshProUGUI>(true).text;

        [Fact]
        public void AllRightAnswersTickedIsCorrect()
        {
            Assert.Equal(1, Answer("Adrenaline", "Saline"));
            Assert.Null(_critical);
        }

        // Missing one right answer is as wrong as ticking a wrong one, and a critical step ends
        // the case with its comment.
        [Fact]
        public void MissingARightAnswerOfACriticalStepEndsTheCase()
        {
            // Ticking only Adrenaline leaves Saline unticked, which grades -1 and hands over the
            // step's comment.
            Assert.Equal(-1, Answer("Adrenaline"));
            Assert.Equal("Wrong drugs", _critical);
        }

        // A pointer answer whose button the model lacks is shown on a pooled checkbox, and the
        // question still opens.
        [Fact]
        public void APointerAnswerWithoutItsButtonInTheModelIsShownOnACheckbox()
        {
            var root = new GameObject("Model");
            // The model holds only an object named Valve and no ValveButton, so the answer's
            // ui_element is not found.
            new GameObject("Valve").transform.SetParent(root.transform);
            var model = new ManipulationModel(root);
            _multiselect.Setup(model);
            _multiselect.ParseMultiselect(JsonConvert.DeserializeObject<ManipulationRuntimeDataItem>(@"{""heading"":""Open what?"",
                ""answer_type"":""Button3DPointer"",""answers"":[{""answer"":""Valve"",""ui_element"":""ValveButton"",""object"":""Valve""}]}"),
                CaseMode.Exam, model, () => { }, _runtime, comment => _critical = comment);

            // An active questionRoot shows the question opened despite the missing button; the
            // answer then has to appear on a checkbox labelled Valve.
            Assert.True(((GameObject)typeof(ManipulationMultiselect).GetField("questionRoot", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(_multiselect)).activeSelf);
            var shown = ((List<Toggle>)typeof(ManipulationMultiselect).GetField("checkboxes", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(_multiselect)).Where(t => t.gameObject.activeSelf);
            Assert.Equal(new[] { "Valve" }, shown.Select(Label));
        }
    }
}
