/*
 * Extends the default instruction: it fills several named text panels before playing and hides
 * their shared root in Clean. Build requires exactly one control text per panel name given in the
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Core.SpeechKit;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.ControlInstructions {
    // MTP
    public class MultiTextPanelControlInstruction : DefaultControlInstruction {
        private readonly GameObject _textPanelRoot;

        private MultiTextPanelControlInstruction(
            IControllableByInstruction controllable,
            Speaker speaker,
            string textPanelRootObjetName,
            List<string> textPanelNames,
            List<string> texts
        ) : base(controllable, speaker) {
            // The search includes inactive objects, so a hidden root is still found; it is
            // unsorted, so with duplicate names any match may be picked.
            _textPanelRoot = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include,
                    FindObjectsSortMode.None)
                .FirstOrDefault(o => o.name == textPanelRootObjetName)?.gameObject;

            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(true);
            }

            for (var i = 0; i < textPanelNames.Count; i++) {
                var textPanelName = textPanelNames[i];
                // Names and texts pair by index; a name without a text is skipped.
                if (texts.Count <= i)
                    break;
                var text = texts[i];

                var textPanel = Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Include,
                        FindObjectsSortMode.None)
                    .FirstOrDefault(o => o.name == textPanelName);

                if (textPanel != null) {
                    textPanel.text = text;
                }
            }
        }

        public static MultiTextPanelControlInstruction Build(
            IControllableByInstruction controllable,
            Speaker speaker,
            List<string> parameters,
            string[] controlText
            ) {
            // Parameters are [1] the root name and [2..] the panel names, so 5 parameters mean 3
            // panels, which need exactly 3 texts.
            var textPanelsCount = parameters.Count - 2;

            if (controlText != null && controlText.Length == textPanelsCount) {
                return new MultiTextPanelControlInstruction(controllable, speaker, parameters[1],
                    parameters.GetRange(2, textPanelsCount), controlText.ToList());
            }

            Debug.LogError("MTP | 'control_text' length must be equal to the number of text panels");
            return null;
        }

        public override void Clean() {
            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(false);
            }

            base.Clean();
        }
    }
}
