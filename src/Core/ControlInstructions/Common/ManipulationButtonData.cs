/*
 * Holds one answer's text, pointer, correctness flag and click callback, and binds them to a UI
 * button; AssignButton must be called before InitButton.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.ControlInstructions.Common {
    public class ManipulationButtonData {
        private readonly string _text;
        public readonly string pointer;
        public Action<Button> call;
        public Button assignedButton;
        public readonly bool correct;

        public ManipulationButtonData(string text, string pointer, bool correct) {
            _text = text;
            this.pointer = pointer;
            this.correct = correct;
        }

        public void AssignButton(Button button) {
            assignedButton = button;
        }

        /// <summary>
        /// Replaces any earlier listeners, and call is read only at click time, so it may be set
        /// after this. If the button sits inside a TextButton, that parent's visibility follows
        /// activateTextButton; otherwise the button itself is shown.
        /// </summary>
        public void InitButton(bool activateTextButton) {
            assignedButton.GetComponentInChildren<TextMeshProUGUI>(true).text = _text;
            assignedButton.onClick.RemoveAllListeners();
            assignedButton.onClick.AddListener(() => {
                call(assignedButton);
            });

            if (assignedButton.transform.parent.TryGetComponent(out Core.UI.TextButton _)) {
                assignedButton.transform.parent.gameObject.SetActive(activateTextButton);
                return;
            }

            assignedButton.gameObject.SetActive(true);
        }
    }
}
