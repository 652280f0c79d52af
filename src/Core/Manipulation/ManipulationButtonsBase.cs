/*
 * Drives the answer buttons of one step, drawn from three sources: a pool of list buttons, buttons
 * found by name inside the model, and a pair of cycle buttons. Setup indexes the model's buttons
 * by name and stores their colours, so it must run before ParseButtons can find any model button.
 * Prepare and ResetExistingButtons clear what the last step showed. ParseButtons then shows and
 * binds buttons for the current answers, records them in _activeButtons and keeps the correct one
 * per list kind in _correctButtons. After an answer, BlockButtonsAndHighlightCorrectAnswerButton
 * reads both collections to lock the buttons and briefly tint the correct one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.UI;
using Cysharp.Threading.Tasks;
using ModestTree;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Manipulation
{
    /// <summary>
    /// Answer buttons of a button step: the on-screen list (tag "Button"), the buttons placed in the
    /// model (groups, 3D pointers, the "Triangle" wide list) and the surgery tools (ButtonL*/ButtonR*).
    /// Each click is graded against ButtonListAnswer.IsCorrect; the correct button of each list kind
    /// is kept so it can be highlighted after an answer.
    /// </summary>
    public class ManipulationButtonsBase : MonoBehaviour
    {
        /// <summary>
        /// Keys of _correctButtons; BlockButtonsAndHighlightCorrectAnswerButton receives an int and
        /// casts it, so 0, 1 and 2 map to these members.
        /// </summary>
        public enum ButtonsListType
        {
            Default = 0,
            SpecialTriangleSide = 1,
            WideTriangle = 2
        }

        [SerializeField] protected GameObject listRoot;
        [SerializeField] protected List<TextButton> listButtons = new List<TextButton>();
        [SerializeField] protected TextButton cycleActionButton;
        [SerializeField] protected TextButton cycleStopButton;

        /// <summary>
        /// Tint for a correct answer, used both for the lasting Demonstration colour and the timed
        /// highlight.
        /// </summary>
        private readonly Color _correctColor = new Color(0f, 0.4811321f, 0.2074883f, 1f);

        /// <summary>
        /// Rebuilt by each Setup; until then every lookup in ParseButtons misses, and the step's
        /// non-list answers are only logged.
        /// </summary>
        private Dictionary<string, Button> _existingButtonByName = new Dictionary<string, Button>();
        /// <summary>
        /// Holds one correct button per list kind; a later correct answer of the same kind
        /// overwrites the earlier one. Only Prepare clears it.
        /// </summary>
        private readonly Dictionary<ButtonsListType, Button> _correctButtons = new Dictionary<ButtonsListType, Button>();
        /// <summary>
        /// Buttons shown for the current step; hidden by ShowButtonLists(false), locked by the
        /// highlight method, emptied by ResetExistingButtons.
        /// </summary>
        private readonly List<Button> _activeButtons = new List<Button>();
        /// <summary>
        /// Colours from Setup; ResetExistingButtons restores them, which undoes a Demonstration
        /// tint on model buttons.
        /// </summary>
        private readonly Dictionary<Button, Color> _originalColors = new Dictionary<Button, Color>();

        protected virtual void Awake()
        {
            foreach (var button in listButtons.Where(b => b != null && b.btn != null))
            {
                // EnsureListSize tags its clones the same way, so every pooled list button carries
                // this tag.
                button.btn.gameObject.tag = "Button";
            }

            ShowButtonLists(false);
            ShowCycleButtons(false);
        }

        public void Setup(ManipulationModel model)
        {
            // The first button found wins when two share a name.
            _existingButtonByName = new Dictionary<string, Button>();
            // The true argument includes inactive children, which matters because answer buttons
            // are kept hidden between steps.
            foreach (var button in model.GetComponentsInChildren<Button>(true))
            {
                _existingButtonByName.TryAdd(button.name, button);
                // A button without an image is recorded as white.
                _originalColors[button] = button.image != null ? button.image.color : Color.white;
            }
        }

        public void FindAndFillSurgeryToolsList(SurgeryManager surgery)
        {
            surgery.FindAndFillSurgeryToolsList(_existingButtonByName);
        }

        public void ShowButtonLists(bool value)
        {
            if (listRoot != null)
            {
                listRoot.SetActive(value);
            }

            if (!value)
            {
                // Surgery tools are left as they are; only other shown buttons are hidden.
                foreach (var button in _activeButtons.Where(b => b != null && !IsSurgeryTool(b)))
                {
                    button.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears what the previous step showed before a new step starts.
        /// </summary>
        public void Prepare()
        {
            // Without this, a correct button from the previous step could be tinted or highlighted
            // in this one. Listeners and _activeButtons are left for ResetExistingButtons.
            _correctButtons.Clear();
            ShowCycleButtons(false);
            ShowButtonLists(false);
        }

        public void ResetExistingButtons()
        {
            foreach (var button in _existingButtonByName.Values.Where(b => b != null && !IsSurgeryTool(b)))
            {
                // Hidden buttons lose their listeners so they stop grading clicks for a step that
                // is over.
                button.onClick.RemoveAllListeners();
                button.interactable = true;
                if (button.image != null && _originalColors.TryGetValue(button, out var color))
                {
                    button.image.color = color;
                }
                button.gameObject.SetActive(false);
            }

            // Covers clones added by EnsureListSize too, since they live in the same list.
            foreach (var button in listButtons.Where(b => b != null && b.btn != null))
            {
                button.btn.onClick.RemoveAllListeners();
                button.btn.interactable = true;
                button.gameObject.SetActive(false);
            }

            _activeButtons.Clear();
        }

        public void ParseButtons(
            ManipulationRuntimeDataItem action,
            CaseMode mode,
            SurgeryManager surgery,
            ManipulationModel model,
            Action<Button> recordCorrect,
            Action<Button> recordMistake,
            Action<string> finishOnCriticalError)
        {
            // A null answer list acts as empty: nothing is bound and, for a list step, the list
            // root is hidden.
            var answers = action.Answers ?? new List<ButtonListAnswer>();
            // When no answer type is given, the step is treated as a button list.
            var answerType = action.AnswerType.IsSome(out var at) ? at : AnswerType.ButtonList;

            // Clears the tray's previous correct tool before this step may set a new one.
            surgery.ResetCorrectTool();

            if (answerType == AnswerType.ButtonList)
            {
                ShowListAnswers(action, answers.Shuffle().ToList(), recordCorrect, recordMistake, finishOnCriticalError);
            }
            else
            {
                var surgeryToolAnswered = false;
                foreach (var answer in answers)
                {
                    // A missing or unknown UiElement skips only that answer; the rest are still
                    // shown.
                    if (answer.UiElement.IsNullOrEmpty() || !_existingButtonByName.TryGetValue(answer.UiElement, out var button))
                    {
                        Debug.LogError($"[ManipulationButtons] {action.Heading}: no button '{answer.UiElement}' in the model");
                        continue;
                    }

                    // Wrong tools are not bound here; only the correct tool gets a grading
                    // listener and is stored under SpecialTriangleSide.
                    if (IsSurgeryTool(button))
                    {
                        // Tools are graded by the surgery tray: the correct one is set here and
                        // the tray adds the decoys that record mistakes.
                        if (answer.IsCorrect)
                        {
                            surgery.TrySetCorrectTool(button);
                            Bind(button, answer, action, recordCorrect, recordMistake, finishOnCriticalError);
                            _correctButtons[ButtonsListType.SpecialTriangleSide] = button;
                            surgeryToolAnswered = true;
                        }
                        continue;
                    }

                    // For a 3D pointer, the button moves to the screen point of the named model
                    // child. If that child is not found, the button stays where it is.
                    if (answerType == AnswerType.Button3DPointer && !answer.Object.IsNullOrEmpty())
                    {
                        var target = model.FindChild(answer.Object);
                        if (target != null)
                        {
                            button.transform.position = model.WorldToScreenPoint(target.position);
                        }
                    }

                    // The label keeps its prefab text unless answer.Answer passes IsCorrect().
                    if (button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true) is { } label && answer.Answer.IsCorrect())
                    {
                        label.text = answer.Answer;
                    }

                    button.gameObject.SetActive(true);
                    Bind(button, answer, action, recordCorrect, recordMistake, finishOnCriticalError);
                    _activeButtons.Add(button);

                    if (answer.IsCorrect)
                    {
                        // A correct button whose parent is named "Triangle" is stored as
                        // WideTriangle; any other goes to Default. So two correct answers, one
                        // under Triangle and one elsewhere, are both kept.
                        var wide = button.transform.parent != null && button.transform.parent.name.Equals("Triangle");
                        _correctButtons[wide ? ButtonsListType.WideTriangle : ButtonsListType.Default] = button;
                    }
                }

                if (surgeryToolAnswered)
                {
                    // Decoy tools are added only when a correct tool was set for this step.
                    surgery.CheckAndShowClickableSurgeryTools(mode, recordMistake);
                }
            }

            // In Demonstration mode the answer is shown at once.
            if (mode == CaseMode.Demonstration)
            {
                // This tint stays until ResetExistingButtons restores the stored colours.
                foreach (var button in _correctButtons.Values.Where(b => b != null && b.image != null))
                {
                    button.image.color = _correctColor;
                }
            }
        }

        private void ShowListAnswers(
            ManipulationRuntimeDataItem action,
            List<ButtonListAnswer> answers,
            Action<Button> recordCorrect,
            Action<Button> recordMistake,
            Action<string> finishOnCriticalError)
        {
            // Grows the pool so there is a list button for each answer.
            EnsureListSize(answers.Count);

            for (var i = 0; i < answers.Count; i++)
            {
                // Answer i goes to pooled button i. Pool buttons beyond the answer count are not
                // touched here.
                var item = listButtons[i];
                item.tmp.text = answers[i].Answer;
                item.gameObject.SetActive(true);
                item.btn.interactable = true;
                Bind(item.btn, answers[i], action, recordCorrect, recordMistake, finishOnCriticalError);
                _activeButtons.Add(item.btn);

                if (answers[i].IsCorrect)
                {
                    // When several list answers are correct, the last one in the shuffled order is
                    // the one highlighted.
                    _correctButtons[ButtonsListType.Default] = item.btn;
                }
            }

            if (listRoot != null)
            {
                // The list root shows only when there is at least one answer.
                listRoot.SetActive(answers.Count > 0);
            }
        }

        private void EnsureListSize(int count)
        {
            // Returns when the pool is already large enough, or when it is empty and there is
            // nothing to clone.
            if (listButtons.Count == 0 || listButtons.Count >= count)
            {
                return;
            }

            // The first pooled button is the template for the extra ones.
            var template = listButtons[0];
            while (listButtons.Count < count)
            {
                // Clones sit beside the template and stay in the pool, so later steps reuse them
                // instead of cloning again.
                var copy = Instantiate(template.gameObject, template.transform.parent).GetComponent<TextButton>();
                copy.btn.gameObject.tag = "Button";
                listButtons.Add(copy);
            }
        }

        private static void Bind(
            Button button,
            ButtonListAnswer answer,
            ManipulationRuntimeDataItem action,
            Action<Button> recordCorrect,
            Action<Button> recordMistake,
            Action<string> finishOnCriticalError)
        {
            // Clearing first leaves one grading listener per button, even when the button was
            // bound in an earlier step.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // A correct click is recorded. A wrong click on a critical action ends the run
                // with its CriticalComment instead of recording a mistake. Any other wrong click
                // records a mistake.
                if (answer.IsCorrect)
                {
                    recordCorrect(button);
                }
                else if (action.IsCritical)
                {
                    finishOnCriticalError(action.CriticalComment);
                }
                else
                {
                    recordMistake(button);
                }
            });
        }

        /// <summary>
        /// Locks every shown answer, tints the correct one of the given list kind and keeps it for
        /// the given seconds before its colour is restored.
        /// </summary>
        public async UniTask BlockButtonsAndHighlightCorrectAnswerButton(int listType, float delaySeconds)
        {
            // Locks every shown button, not only those of the list kind being highlighted.
            foreach (var button in _activeButtons.Where(b => b != null))
            {
                button.interactable = false;
            }

            // A list type with no stored correct button (including an int outside the enum) only
            // locks the buttons.
            if (!_correctButtons.TryGetValue((ButtonsListType)listType, out var correct) || correct == null || correct.image == null)
            {
                return;
            }

            // Restores the colour the button had before, so a button already tinted in
            // Demonstration stays tinted.
            var previous = correct.image.color;
            correct.image.color = _correctColor;

            if (delaySeconds > 0)
            {
                // With zero or negative seconds, the colour is restored at once and no highlight
                // is visible.
                await UniTask.Delay(TimeSpan.FromSeconds(delaySeconds));
            }

            // Checked again because the button may have been destroyed during the wait.
            if (correct != null && correct.image != null)
            {
                correct.image.color = previous;
            }
        }

        /// <summary>
        /// Shows the pair of buttons of a repeated action: the first repeats it, the second ends the
        /// repetition and hides both.
        /// </summary>
        public void CreateCycleButton(string actionButtonName, string stopButtonName, Action onActionPressed, Action onStopPressed)
        {
            if (cycleActionButton == null || cycleStopButton == null)
            {
                Debug.LogError("[ManipulationButtons] Cycle buttons are not set");
                return;
            }

            cycleActionButton.tmp.text = actionButtonName;
            cycleActionButton.btn.onClick.RemoveAllListeners();
            cycleActionButton.btn.onClick.AddListener(() => onActionPressed?.Invoke());

            cycleStopButton.tmp.text = stopButtonName;
            cycleStopButton.btn.onClick.RemoveAllListeners();
            // Both buttons are hidden before onStopPressed runs, so the callback can show them
            // again through CreateCycleButton.
            cycleStopButton.btn.onClick.AddListener(() =>
            {
                ShowCycleButtons(false);
                onStopPressed?.Invoke();
            });

            ShowCycleButtons(true);
        }

        private void ShowCycleButtons(bool value)
        {
            if (cycleActionButton != null) cycleActionButton.gameObject.SetActive(value);
            if (cycleStopButton != null) cycleStopButton.gameObject.SetActive(value);
        }

        /// <summary>
        /// Any name starting with either prefix counts as a tool, for example "ButtonLeft".
        /// </summary>
        private static bool IsSurgeryTool(Button button) =>
            button.name.StartsWith("ButtonL") || button.name.StartsWith("ButtonR");
    }
}
