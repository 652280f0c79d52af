/*
 * Builds a selectable list of diagnoses grouped by diagnosis type and keeps the player's picks per
 * type between panel rebuilds. The constructor fixes, once, which items each type shows: its
 * correct items plus, outside learning mode, shuffled-in distractors. Build turns each type into a
 * title and a toggle button per item on the shared panel controller. The toggle callbacks update
 * SelectedDiseases, keep the Disease group single-choice, lock the same item in the other groups
 * while it is picked, and enable the confirm button only while anything is selected. Confirming
 * goes through the overridable OnConfirm, which here raises the SelectDiagnosis trigger and closes
 * the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using static Core.Books.V2.Icd10;
using Core.UI;
using ModestTree;
using TMPro;

namespace Core.Communication
{
    public class DiagnosesDiseaseUiBuilder : IDiagnosesUiBuilder
    {
        private readonly TriggerProcessor _triggerProcessor;
        /// <summary>
        /// Items shown per type, in the order Build lays them out; the shuffle happens once in the
        /// constructor, so rebuilding the panel keeps the same order.
        /// </summary>
        public readonly Dictionary<DiagnosisType, List<Item>> AllDiseases = new();
        /// <summary>
        /// Correct items per type, copied before distractors are appended, so these lists never
        /// contain the added distractors.
        /// </summary>
        public readonly Dictionary<DiagnosisType, List<Item>> CorrectDiseases = new();
        /// <summary>
        /// Hashes of the currently picked items per type. Every valid type gets a set, even one
        /// left out of AllDiseases in learning mode; such a set stays empty because no button
        /// exists that could add to it.
        /// </summary>
        public readonly Dictionary<DiagnosisType, HashSet<string>> SelectedDiseases = new();

        public DiagnosesDiseaseUiBuilder(TriggerProcessor triggerProcessor, Dictionary<DiagnosisType, List<Item>> diseasesByType, List<Item> allDistractors, bool learningMode)
        {
            _triggerProcessor = triggerProcessor;
            
            foreach (var diagnosisType in DiagnosisTypeExtensions.AllValid())
            {
                SelectedDiseases[diagnosisType] = new HashSet<string>();
                // A fresh copy per type, so the other types' diseases added for one type do not
                // carry over into the next type's distractors.
                var diseasesDistractors = new List<Item>(allDistractors);
                
                if (!learningMode)
                {
                    // Outside learning mode the diseases correct for the other types act as
                    // distractors here; with Disease: [a] and another type: [b], the Disease group
                    // offers a, b and every shared distractor.
                    var otherDiseases = diseasesByType.Where(x => x.Key != diagnosisType).SelectMany(x => x.Value).ToList();
                    diseasesDistractors.AddRange(otherDiseases);
                }
                
                var correctDiseases = new List<Item>(diseasesByType.GetValueOrDefault(diagnosisType) ?? new List<Item>());
                // In learning mode a type with no correct items gets no group at all; outside
                // learning mode such a type still gets a group made only of distractors.
                if(correctDiseases.IsNullOrEmpty() && learningMode) continue;
                
                CorrectDiseases.Add(diagnosisType, new List<Item>(correctDiseases));
                
                if (!learningMode)
                {
                    correctDiseases.AddRange(diseasesDistractors);
                }

                correctDiseases = correctDiseases.Shuffle().ToList();
                
                AllDiseases.Add(diagnosisType, correctDiseases);
            }
        }
        
        protected virtual void OnConfirm(CommunicationUniversalPanelViewController vc, Action onPanelHide)
        {
            _triggerProcessor.RegisterTriggerInvoke("SelectDiagnosis", true, true, true);
            vc.ExternalClose();
        }

        public void Build(CommunicationUniversalPanelViewController vc, Action onPanelHide)
        {
            vc.CleanContent();
            vc.ShowBegin(null, null, null, null, new TextButtonConfig(TextData.Get(375),
                click: () => OnConfirm(vc, onPanelHide)), 
                onPanelHide: onPanelHide);
            
            var buttonGroupsByType = new Dictionary<DiagnosisType, Dictionary<string, ToggleTextButton>>();
            foreach (var (type, diagnosisRaws) in AllDiseases)
            {
                TMP_Text title = vc.InstantiateInContent(vc.titlePrefab);
                title.text = type.GetTextData();
                buttonGroupsByType.Add(type, new Dictionary<string, ToggleTextButton>());
                foreach (var disease in diagnosisRaws)
                {
                    var toggleTextButton = vc.InstantiateInContent(vc.toggleTextButtonPrefab);
                    // Hashes must be unique within a type, because Dictionary.Add throws when the
                    // same hash is added twice.
                    buttonGroupsByType[type].Add(disease.Hash, toggleTextButton);
                    toggleTextButton.SetText(disease.Icd.DisplayString);
                    toggleTextButton.AssignActions(onActivate: () => OnButtonSelected(buttonGroupsByType, type, disease, vc),
                        onDeactivate: () => OnButtonUnselected(buttonGroupsByType, type, disease, vc));
                }
            }

            // Reactivates the buttons picked in an earlier Build, so returning to this page, as
            // the extended builder does when going back, shows the previous choice.
            foreach (var keyValuePair in SelectedDiseases)
            {
                foreach (var value in keyValuePair.Value)
                {
                    buttonGroupsByType[keyValuePair.Key][value].Activate(false);
                }
            }

            ToggleFooterButton(vc);
            vc.ShowEnd(this);
        }

        private void OnButtonSelected(Dictionary<DiagnosisType, Dictionary<string, ToggleTextButton>> buttonGroupsByType,
            DiagnosisType selectedButtonGroupType, Item selectedButtonDisease, CommunicationUniversalPanelViewController vc)
        {
            SelectedDiseases[selectedButtonGroupType].Add(selectedButtonDisease.Hash);
            
            foreach (var type in buttonGroupsByType.Keys)
            {
                var groupButtons = buttonGroupsByType[type];
                if (type == selectedButtonGroupType)
                {
                    // Only the Disease group is single-choice: picking one removes every other
                    // hash of that group from the set and turns its button off, while the other
                    // groups allow several picks.
                    if (selectedButtonGroupType == DiagnosisType.Disease)
                    {
                        foreach (var (disease, button) in groupButtons)
                        {
                            if (disease != selectedButtonDisease.Hash)
                            {
                                SelectedDiseases[type].Remove(disease);
                                button.Deactivate(false);
                            }
                        }
                    }
                }
                else
                {
                    // In every other group the button with the same hash is made non-interactable,
                    // so one item cannot be picked under two types at once; OnButtonUnselected
                    // re-enables it.
                    foreach (var (disease, button) in groupButtons)
                    {
                        if (disease == selectedButtonDisease.Hash)
                        {
                            button.SetInteractable(false);
                            break;
                        }
                    }
                }
            }
            
            ToggleFooterButton(vc);
        }
        
        private void OnButtonUnselected(Dictionary<DiagnosisType, Dictionary<string, ToggleTextButton>> buttonGroupsByType,
            DiagnosisType selectedButtonGroupType, Item selectedButtonDisease, CommunicationUniversalPanelViewController vc)
        {
            SelectedDiseases[selectedButtonGroupType].Remove(selectedButtonDisease.Hash);

            foreach (var type in buttonGroupsByType.Keys)
            {
                if (type == selectedButtonGroupType) continue;
                
                var groupButtons = buttonGroupsByType[type];
                foreach (var (disease, button) in groupButtons)
                {
                    if (disease == selectedButtonDisease.Hash)
                    {
                        button.SetInteractable(true);
                        break;
                    }
                }
            }
            
            ToggleFooterButton(vc);
        }

        /// <summary>
        /// The confirm button is usable only while at least one type holds a pick.
        /// </summary>
        private void ToggleFooterButton(CommunicationUniversalPanelViewController vc)
        {
            var anyActive = SelectedDiseases.Any(k => k.Value.Any());
            vc.SetFooterButtonsInteractable(anyActive);
        }
    }
}
