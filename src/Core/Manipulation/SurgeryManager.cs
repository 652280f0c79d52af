/*
 * Manages left and right surgical-tool buttons so that the expected tool, and in some modes a set
 * of decoys, can be clicked. FindAndFillSurgeryToolsList must run first because it builds the
 * lists every other method reads. After that, TrySetCorrectTool marks the expected tool, and
 * CheckAndShowClickableSurgeryTools recolours the buttons, strips their listeners and wires each
 * decoy to the mistake callback. Three flags track whether the tools are activated, showing a
 * step, or greyed by LockSurgeryTools; UnlockSurgeryTools undoes the greying. Each side remembers
 * its last chosen tool as the in-use tool.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Core.Manipulation
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Core.Common;


    public class SurgeryManager
    {
        /// <summary>
        /// Both colours have alpha zero, so disabled and in-use tools are drawn fully transparent.
        /// </summary>
        private readonly Color _surgeryToolColorInUse = new Color(0, 0, 0, 0);
        private readonly Color _surgeryToolColorDisabled = new Color(0, 0, 0, 0);

        /// <summary>
        /// TrySetCorrectTool accepts a button only if its name appears in this list.
        /// </summary>
        private List<string> _surgeryToolsByName;
        private List<Button> _surgeryTools;
        private List<Button> _surgeryToolsL;
        private List<Button> _surgeryToolsR;
        private bool _isSurgeryToolsActivated;
        private bool _isSurgeryToolsInUse;
        private bool _isSurgeryToolsInGrey;

        private Button _correctSurgeryTool;
        /// <summary>
        /// These fields keep each side's last correct tool from one step to the next and show it in
        /// the in-use colour.
        /// </summary>
        private Button _correctSurgeryToolInUseR;
        private Button _correctSurgeryToolInUseL;

        /// <summary>
        /// Probes ButtonL1..ButtonL99 and ButtonR1..ButtonR99, allowing gaps, and adds the left
        /// button before the right for each index, so _surgeryTools interleaves the sides. A repeat
        /// call rebuilds the lists and resets activation but keeps the correct and in-use tools.
        /// </summary>
        public void FindAndFillSurgeryToolsList(IReadOnlyDictionary<string, Button> existingButtonByName)
        {
            _surgeryToolsByName = new List<string>();
            _surgeryTools = new List<Button>();
            _surgeryToolsL = new List<Button>();
            _surgeryToolsR = new List<Button>();
            _isSurgeryToolsActivated = false;

            for (int i = 1; i < 100; ++i)
            {
                string buttonNameL = "ButtonL" + i;
                if (existingButtonByName.TryGetValue(buttonNameL, out var buttonL))
                {
                    _surgeryToolsByName.Add(buttonNameL);
                    _surgeryTools.Add(buttonL);
                    _surgeryToolsL.Add(buttonL);
                }

                string buttonNameR = "ButtonR" + i;
                if (existingButtonByName.TryGetValue(buttonNameR, out var buttonR))
                {
                    _surgeryToolsByName.Add(buttonNameR);
                    _surgeryTools.Add(buttonR);
                    _surgeryToolsR.Add(buttonR);
                }
            }
        }

        public void CheckAndShowClickableSurgeryTools(CaseMode mode, Action<Button> recordMistake)
        {
            // Activation turns on the first time a correct tool is set and stays on until the
            // lists are rebuilt.
            if (!_isSurgeryToolsActivated && _correctSurgeryTool != null)
            {
                _isSurgeryToolsActivated = true;
            }

            if (!_isSurgeryToolsActivated) return;
            if (!_surgeryTools.Any()) return;

            // If the expected tool already became a side's in-use tool on an earlier call, it is
            // cleared here, so this call adds no white tool and no decoys.
            if (_correctSurgeryToolInUseR == _correctSurgeryTool || _correctSurgeryToolInUseL == _correctSurgeryTool)
            {
                _correctSurgeryTool = null;
            }

            var existingSurgeryTools = _surgeryTools
                .Where(button => button != null);
            foreach (var surgeryTool in existingSurgeryTools)
            {
                surgeryTool.gameObject.SetActive(true);
                // The expected tool keeps its listeners; every other tool is blanked and made
                // unclickable.
                if (_correctSurgeryTool != surgeryTool)
                {
                    surgeryTool.image.color = _surgeryToolColorDisabled;
                    surgeryTool.onClick.RemoveAllListeners();
                }
            }

            // подставить неправильные кнопки
            int buttonsLAdded = 0;
            int buttonsRAdded = 0;
            // The copies let decoy picking remove buttons without shrinking the stored side lists.
            var surgeryToolsLTemp = _surgeryToolsL.ToList();
            var surgeryToolsRTemp = _surgeryToolsR.ToList();

            if (_correctSurgeryToolInUseL != null)
            {
                surgeryToolsLTemp.Remove(_correctSurgeryToolInUseL);
                _correctSurgeryToolInUseL.image.color = _surgeryToolColorInUse;
            }

            if (_correctSurgeryToolInUseR != null)
            {
                surgeryToolsRTemp.Remove(_correctSurgeryToolInUseR);
                _correctSurgeryToolInUseR.image.color = _surgeryToolColorInUse;
            }

            if (_correctSurgeryTool != null)
            {
                surgeryToolsLTemp.Remove(_correctSurgeryTool);
                surgeryToolsRTemp.Remove(_correctSurgeryTool);
                // A name without "ButtonL" counts as right. Starting that side's count at 1 leaves
                // room for three decoys there and four on the other side.
                if (_correctSurgeryTool.name.Contains("ButtonL"))
                {
                    buttonsLAdded++;
                    _correctSurgeryToolInUseL = _correctSurgeryTool;
                }
                else
                {
                    buttonsRAdded++;
                    _correctSurgeryToolInUseR = _correctSurgeryTool;
                }
            }

            if (_correctSurgeryTool != null)
            {
                //make correct button white
                _correctSurgeryTool.image.color = Color.white;
                if (mode != CaseMode.Demonstration)
                {
                    MakeDecoyButtons(4, surgeryToolsLTemp, buttonsLAdded, mode, recordMistake);
                    MakeDecoyButtons(4, surgeryToolsRTemp, buttonsRAdded, mode, recordMistake);
                }
            }

            // This flag makes LockSurgeryTools do nothing until UnlockSurgeryTools clears it.
            _isSurgeryToolsInUse = true;
        }

        /// <summary>
        /// Greys every tool and removes all listeners, keeping the in-use colour on each side's
        /// in-use tool.
        /// </summary>
        public void LockSurgeryTools()
        {
            if (_isSurgeryToolsInUse) return;

            if (!_isSurgeryToolsActivated) return;
            if (!_surgeryTools.Any()) return;

            var existingSurgeryTools = _surgeryTools
                .Where(button => button != null);
            foreach (var surgeryTool in existingSurgeryTools)
            {
                surgeryTool.gameObject.SetActive(true);

                if (_correctSurgeryToolInUseR == surgeryTool ||
                    _correctSurgeryToolInUseL == surgeryTool)
                {
                    surgeryTool.image.color = _surgeryToolColorInUse;
                }
                else
                {
                    surgeryTool.image.color = _surgeryToolColorDisabled;
                }

                surgeryTool.onClick.RemoveAllListeners();
            }

            _isSurgeryToolsInGrey = true;
        }

        public void UnlockSurgeryTools()
        {
            if (!_isSurgeryToolsActivated)
            {
                return;
            }

            // The shown-step state ends even when the tools were never greyed; listeners removed
            // by LockSurgeryTools are not restored here.
            _isSurgeryToolsInUse = false;

            if (!_isSurgeryToolsInGrey)
            {
                return;
            }

            _isSurgeryToolsInGrey = false;

            if (!_surgeryTools.Any()) return;

            var existingSurgeryTools = _surgeryTools
                .Where(button => button != null);
            foreach (var surgeryTool in existingSurgeryTools)
            {
                surgeryTool.gameObject.SetActive(true);
                surgeryTool.image.color = _surgeryToolColorDisabled;
            }
        }

        /// <summary>
        /// In Knowledge mode every remaining tool on the side becomes a clickable decoy. In other
        /// modes, random tools are drawn without repetition until the side holds four enabled tools
        /// or the list runs out. Example: if the correct tool is on this side, buttonsAdded starts
        /// at 1 and three decoys are added.
        /// </summary>
        private static void MakeDecoyButtons(int amount, List<Button> surgeryToolsTemp, int buttonsAdded, CaseMode mode, Action<Button> recordMistake)
        {
            if (mode == CaseMode.Knowledge)
            {
                //Hard Mode
                foreach (var button in surgeryToolsTemp)
                {
                    button.image.color = Color.white;
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => recordMistake(button));
                }
                return;
            }

            amount = amount > 6 ? 6 : amount;
            // The loop can run amount+1 times, but the buttonsAdded limit usually ends it first.
            for (int i = 0; i <= amount; ++i)
            {
                if (surgeryToolsTemp.Count < 1 || buttonsAdded > 3)
                {
                    break;
                }

                // The integer overload of Random.Range excludes its upper bound, so the index is
                // always in range.
                var randomButton = surgeryToolsTemp[UnityEngine.Random.Range(0, surgeryToolsTemp.Count)];
                surgeryToolsTemp.Remove(randomButton);
                buttonsAdded++;

                //make decoy button white
                randomButton.image.color = Color.white;
                randomButton.onClick.RemoveAllListeners();
                // randomButton is declared inside the loop, so each listener reports its own
                // button.
                randomButton.onClick.AddListener(() => recordMistake(randomButton));
            }
        }

        /// <summary>
        /// Leaves the name list, the flags and the chosen tools unchanged.
        /// </summary>
        public void Clear()
        {
            _surgeryTools.Clear();
            _surgeryToolsL.Clear();
            _surgeryToolsR.Clear();
        }

        public void ResetCorrectTool()
        {
            _correctSurgeryTool = null;
        }

        public void TrySetCorrectTool(Button button)
        {
            // Matching is by GameObject name; an unknown name leaves the current choice unchanged.
            if (_surgeryToolsByName.Contains(button.name))
            {
                this._correctSurgeryTool = button;
            }
        }
    }
}
