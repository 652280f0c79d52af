/*
 * Shows a named root panel, writes one text into a named text element and plays the default
 * instruction; Clean hides the root again.
 */
using System.Collections.Generic;
using System.Linq;
using Core.SpeechKit;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.ControlInstructions {
    // TP
    public class TextPanelControlInstruction : DefaultControlInstruction {
        private readonly GameObject _textPanelRoot;

        private TextPanelControlInstruction(IControllableByInstruction controllable, Speaker speaker,
            string textPanelRootObjetName, string textPanelName, string text) : base(controllable, speaker) {
            // Both lookups include inactive objects and take the first name match from an unsorted
            // search, so the names must be unique in the scene.
            _textPanelRoot = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include,
                    FindObjectsSortMode.None)
                .FirstOrDefault(o => o.name == textPanelRootObjetName)?.gameObject;
            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(true);
            }

            var textPanel = Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Include,
                    FindObjectsSortMode.None)
                .FirstOrDefault(o => o.name == textPanelName);
            if (textPanel != null) {
                textPanel.text = text;
            }
        }

        /// <summary>
        /// Parameters [1] and [2] are the root name and the text element name; Build returns null
        /// unless there is exactly one control text.
        /// </summary>
        public static TextPanelControlInstruction Build(IControllableByInstruction controllable, Speaker speaker,
            List<string> parameters, string[] controlText) {
            if (controlText == null || controlText.Length != 1) {
                Debug.LogError("TP | 'control_text' parameter error");
                return null;
            }

            return new TextPanelControlInstruction(controllable, speaker, parameters[1], parameters[2], controlText[0]);
        }

        /// <summary>
        /// The panel is hidden at once, and the base cancellation then stops the playback loop or
        /// the speech wait.
        /// </summary>
        public override void Clean() {
            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(false);
            }

            base.Clean();
        }
    }
}
