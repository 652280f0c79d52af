/*
 * Adds a second stage to the diagnosis picker: after the type-grouped selection is confirmed, one
 * page per type with picks asks for a description of each picked item. _currentIndex walks
 * SelectedDiseases in enumeration order, and OnConfirm is re-entered for every forward, back and
 * skip step. Below zero it falls back to the base selection page, and past the last type it closes
 * the panel. Chosen description hashes persist in SelectedExtendedDiseases, so revisiting a page
 * restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using static Core.Books.V2.Icd10;
using Core.Books.V2.Source;
using Core.Common;
using Core.UI;
using ModestTree;
using TMPro;

namespace Core.Communication
{
    public class DiagnosesExtendedDiseaseUiBuilder : DiagnosesDiseaseUiBuilder
    {
        /// <summary>
        /// Per type and per shown item hash, the chosen description hash or None. It is filled for
        /// every item in AllDiseases, so the lookups in OnConfirm always find an entry.
        /// </summary>
        public readonly Dictionary<DiagnosisType, Dictionary<string, Opt<string>>> SelectedExtendedDiseases = new();
        public readonly Dictionary<DiagnosisType, List<Item>> CorrectExtendedDiseases = new();
        /// <summary>
        /// Position in SelectedDiseases of the page being shown; it becomes -1 after going back
        /// from the first page that has picks.
        /// </summary>
        private int _currentIndex;

        public DiagnosesExtendedDiseaseUiBuilder(TriggerProcessor triggerProcessor, Dictionary<DiagnosisType, List<Item>> diseasesByType, List<Item> allDistractors, bool learningMode) 
            : base(triggerProcessor, diseasesByType, allDistractors, learningMode)
        {
            foreach (var type in CorrectDiseases.Keys)
            {
                var diseaseRaws = CorrectDiseases[type];
                CorrectExtendedDiseases.Add(type, new List<Item>(diseaseRaws));
            }
            
            foreach (var type in AllDiseases.Keys)
            {
                var diseaseRaws = AllDiseases[type];
                SelectedExtendedDiseases.Add(type, new Dictionary<string, Opt<string>>());
                foreach (var diseaseRaw in diseaseRaws)
                {
                    SelectedExtendedDiseases[type].Add(diseaseRaw.Hash, Opt<string>.None());
                }
            }
        }

        protected override void OnConfirm(CommunicationUniversalPanelViewController vc, Action onPanelHide)
        {
            if (_currentIndex < 0)
            {
                _currentIndex = 0;
                Build(vc, onPanelHide);
                return;
            }

            // Past the last type: reset so the next opening starts from the first type again, then
            // close.
            if (_currentIndex >= SelectedDiseases.Count)
            {
                _currentIndex = 0;
                vc.ExternalClose();
                return;
            }
            
            // ElementAt relies on SelectedDiseases enumerating in the same order on every call;
            // its keys are only added in the base constructor. With [A: none, B: two picks, C:
            // none], confirming the base page gives index 0, A is skipped to 1 and B's page shows.
            // Confirming B moves to 2, C is skipped to 3 and the panel closes. Going back from B
            // steps to 0, then to -1 because A is empty, which rebuilds the base page.
            var (type, diseaseHashes) = SelectedDiseases.ElementAt(_currentIndex);

            // Types without picks are skipped recursively going forward; the back action skips
            // them itself before coming here.
            if (!diseaseHashes.Any())
            {
                _currentIndex++;
                OnConfirm(vc, onPanelHide);
                return;
            }
            
            vc.CleanContent();
            vc.ShowBegin(type.GetTextData() + "\n" + TextData.Get(563),
                null,
                () =>
                {
                    do
                    {
                        _currentIndex--;
                    } while (_currentIndex >= 0 && !SelectedDiseases.ElementAt(_currentIndex).Value.Any());
                    OnConfirm(vc, onPanelHide);
                },
                null,
                new TextButtonConfig(TextData.Get(375),
                    click: () =>
                    {
                        _currentIndex++;
                        OnConfirm(vc, onPanelHide);
                    }),
                onPanelHide: () =>
                {
                    _currentIndex = 0;
                    onPanelHide?.Invoke();
                });

            var title = vc.InstantiateInContent(vc.titlePrefab);
            title.text = TextData.Get(562);
            
            foreach (var diseaseHash in diseaseHashes)
            {
                // First cannot miss here, since selected hashes only come from buttons made from
                // AllDiseases[type].
                var disease = AllDiseases[type].First(d => d.Hash == diseaseHash);
                
                var diseaseTitle = vc.InstantiateInContent(vc.titlePrefab);
                diseaseTitle.text = disease.Icd.DisplayString;
                
                var buttonsByHash = new Dictionary<string, ToggleTextButton>();
                var descriptions = new List<DiagnosisDescriptionRaw>(disease.DistractorDescriptions);
                if (disease.CorrectDescription.IsSome(out var correctDescription))
                {
                    descriptions.Add(correctDescription);
                }
                
                // Ordering by fresh GUIDs shuffles the descriptions again on every visit, unlike
                // the item order, which is fixed at construction.
                descriptions = descriptions.OrderBy(_ => Guid.NewGuid()).ToList();

                foreach (var description in descriptions)
                {
                    var button = vc.InstantiateInContent(vc.toggleTextButtonPrefab);
                    buttonsByHash.Add(description.Hash, button);
                    button.SetText(description.Name);
                    
                    button.AssignActions(onActivate: () =>
                    {
                        // Descriptions are single-choice per item, so the previously chosen button
                        // is turned off first. The new hash is written after that, so it is what
                        // ends up stored even if that deactivation clears the entry.
                        if (SelectedExtendedDiseases[type][diseaseHash].IsSome(out var alreadySelectedHash))
                        {
                            buttonsByHash[alreadySelectedHash].Deactivate(false);
                        }

                        SelectedExtendedDiseases[type][diseaseHash] = description.Hash;
                    }, onDeactivate: () =>
                    {
                        SelectedExtendedDiseases[type][diseaseHash] = Opt<string>.None();
                    });
                }
                
                // Restores the description picked on an earlier visit to this page.
                if (SelectedExtendedDiseases[type][diseaseHash].IsSome(out var selectedHash))
                {
                    buttonsByHash[selectedHash].Activate(true);
                }
            }
            
            // Choosing descriptions is optional, so the footer stays enabled whatever is picked.
            vc.SetFooterButtonsInteractable(true);
            vc.ShowEnd(this);
        }
    }
}
