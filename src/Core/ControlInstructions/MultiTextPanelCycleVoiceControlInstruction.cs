/*
 * Combines cycle-voice playback with filling several named text panels under a root, which is
 * shown on construction and hidden in Clean. Build parses the loop start and checks the texts
 * against the panel names; any failure logs an error and returns null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core.SpeechKit;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.ControlInstructions {
    // MTPCV(R)
    public class MultiTextPanelCycleVoiceControlInstruction : CycleVoiceControlInstruction {
        private readonly GameObject _textPanelRoot;

        private MultiTextPanelCycleVoiceControlInstruction(
            IControllableByInstruction controllable,
            string textPanelRootObjetName,
            List<string> textPanelNames,
            List<string> texts,
            float cycleStartTime,
            Speaker speaker,
            bool reverse
        ) : base(controllable, cycleStartTime, speaker, reverse) {
            // The search includes inactive objects; a missing root is tolerated and leaves nothing
            // to show or hide.
            _textPanelRoot = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include,
                    FindObjectsSortMode.None)
                .FirstOrDefault(o => o.name == textPanelRootObjetName)?.gameObject;

            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(true);
            }

            for (var i = 0; i < textPanelNames.Count; i++) {
                var textPanelName = textPanelNames[i];
                // Texts pair with panel names by index; a panel without a text keeps its current
                // content.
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

        public static MultiTextPanelCycleVoiceControlInstruction Build(
            IControllableByInstruction controllable,
            List<string> parameters,
            string[] controlText,
            Speaker speaker,
            bool reverse = false
        ) {
            var cycleStartTimeRaw = parameters[1];
            if (!float.TryParse(cycleStartTimeRaw, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var cycleStartTime)) {
                Debug.LogError("MTPCV(R) | 'cycle start time' parameter error");
                return null;
            }

            // An empty text list is rejected here, so a parameter list with no panel names can
            // never pass the equality check with zero texts.
            if (controlText == null || controlText.Length == 0) {
                Debug.LogError("MTPCV(R) | 'control_text' length must be greater than 0");
                return null;
            }


            // The layout is [1] loop start, [2] root name and [3..] panel names; 6 parameters give
            // 3 panels, so exactly 3 texts are required.
            var textPanelsCount = parameters.Count - 3;
            if (controlText.Length != textPanelsCount) {
                Debug.LogError("MTPCV(R) | 'control_text' length must be equal to the number of text panels");
                return null;
            }

            return new MultiTextPanelCycleVoiceControlInstruction(controllable, parameters[2],
                parameters.GetRange(3, textPanelsCount), controlText.ToList(), cycleStartTime, speaker, reverse);
        }

        /// <summary>
        /// The root is hidden first, then the base cancels the running loop.
        /// </summary>
        public override void Clean() {
            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(false);
            }

            base.Clean();
        }
    }
}
