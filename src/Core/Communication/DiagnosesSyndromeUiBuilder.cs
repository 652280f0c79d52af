/*
 * Shows syndromes as a flat multi-select list and remembers the picked hashes in Selected across
 * rebuilds. The list is fixed and shuffled once in the constructor, so every Build shows the same
 * order. Confirming raises the SelectDiagnosis trigger and closes the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.UI;
using ModestTree;

namespace Core.Communication
{
    public class DiagnosesSyndromeUiBuilder : IDiagnosesUiBuilder
    {
        public readonly List<SyndromeRaw> Correct;
        public readonly List<SyndromeRaw> Distractors;
        public readonly List<SyndromeRaw> Syndromes;
        private readonly TriggerProcessor _triggerProcessor;
        public readonly HashSet<string> Selected;

        public DiagnosesSyndromeUiBuilder(Books.V2.Syndromes syndromes, bool learningMode, TriggerProcessor triggerProcessor)
        {
            _triggerProcessor = triggerProcessor;
            Selected = new HashSet<string>();
            Correct = new List<SyndromeRaw>(syndromes.Correct);
            Distractors = new List<SyndromeRaw>(syndromes.Distractor);
            // Correct syndromes always appear; distractors are added only outside learning mode.
            Syndromes = new List<SyndromeRaw>(Correct);
            if (!learningMode)
            {
                Syndromes.AddRange(Distractors);
            }

            Syndromes = Syndromes.Shuffle().ToList();
        }
        
        public void Build(CommunicationUniversalPanelViewController vc, Action onPanelHide)
        {
            vc.CleanContent();
            vc.ShowBegin(TextData.Get(461), null, null, null, new TextButtonConfig(TextData.Get(375), 
                click: () =>
                {
                    _triggerProcessor.RegisterTriggerInvoke("SelectDiagnosis", true, true, true);
                    vc.ExternalClose();
                }), onPanelHide: onPanelHide);
            
            foreach (var syndrome in Syndromes)
            {
                var toggleTextButton = vc.InstantiateInContent(vc.toggleTextButtonPrefab);
                toggleTextButton.SetText(syndrome.Name);
                toggleTextButton.AssignActions(
                    onActivate: () =>
                    {
                        Selected.Add(syndrome.Hash);
                        vc.SetFooterButtonsInteractable(true);
                    },
                    onDeactivate: () =>
                    {
                        Selected.Remove(syndrome.Hash);
                        // Removing the last pick disables the confirm button again; any pick
                        // enables it.
                        vc.SetFooterButtonsInteractable(Selected.Any());
                    });

                // Reactivates picks made in an earlier Build of this panel, since Selected
                // outlives the buttons.
                if (Selected.Contains(syndrome.Hash))
                {
                    toggleTextButton.Activate(true);
                }
            }
            
            vc.ShowEnd(this);
        }
    }
}
