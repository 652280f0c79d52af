/*
 * Single-panel form of the cycle-voice instruction. Before playback it writes one text into a
 * named element and shows a named root; Clean hides that root before cancelling the loop.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core.SpeechKit;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.ControlInstructions {
    // TPCV(R)
    public class TextPanelCycleVoiceControlInstruction : CycleVoiceControlInstruction {
        private readonly GameObject _textPanelRoot;

        private TextPanelCycleVoiceControlInstruction(
            IControllableByInstruction controllable,
            string textPanelRootObjetName,
            string textPanelName,
            string text,
            float cycleStartTime,
            Speaker speaker,
            bool reverse
        ) : base(controllable, cycleStartTime, speaker, reverse) {
            // The text is written before the root is shown; the lookup includes inactive objects,
            // so this works while the root is still hidden.
            var textPanel = Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Include,
                    FindObjectsSortMode.None)
                .FirstOrDefault(o => o.name == textPanelName);

            if (textPanel != null) {
                textPanel.text = text;
            }

            _textPanelRoot = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include,
                    FindObjectsSortMode.None)
                .FirstOrDefault(o => o.name == textPanelRootObjetName)?.gameObject;

            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(true);
            }
        }

        public static TextPanelCycleVoiceControlInstruction Build(IControllableByInstruction controllable,
            List<string> parameters, string[] controlText, Speaker speaker, bool reverse = false) {
            // Here the loop start is parameters[3], after [1] the root name and [2] the element
            // name; it is parsed before the text count is checked, so a bad number is reported
            // first.
            var cycleStartTimeRaw = parameters[3];
            if (!float.TryParse(cycleStartTimeRaw, NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var cycleStartTime)) {
                Debug.LogError("TPCV(R) | 'cycle start time' parameter error");
                return null;
            }

            // Exactly one control text is required; a null list or any other count makes Build
            // return null.
            if (controlText == null || controlText.Length != 1) {
                Debug.LogError("TPCV(R) | 'control_text' parameter error");
                return null;
            }

            return new TextPanelCycleVoiceControlInstruction(controllable, parameters[1], parameters[2], controlText[0],
                cycleStartTime, speaker, reverse);
        }

        public override void Clean() {
            if (_textPanelRoot != null) {
                _textPanelRoot.SetActive(false);
            }

            base.Clean();
        }
    }
}
