/*
 * Serves as the controller that the panel builders extend. It holds the prefabs they instantiate,
 * the injected database and media service, the current ScenarioState and sets of visited ids.
 * Initialize must run before any builder, because builders read ScenarioState; Terminate closes
 * the panel and clears that state. While a dialog is active, the panel stops taking input.
 */
using System;
using System.Collections.Generic;
using Core.Abcde.ActionUI;
using Core.Abcde.Diagnostic;
using Core.Abcde.Models.ActionModels;
using Core.Books.V2;
using Core.Common;
using Core.Physiology.Internal;
using Core.UI;
using Supyrb;
using TMPro;
using UnityEngine;
using Zenject;

namespace Core.Abcde.UniversalPanel
{
    public class UniversalPanelViewController : CoreUniversalPanelViewController
    {
        [Header("[Build] Question prefabs")]
        [SerializeField] public TextMeshProUGUI questionTitlePrefab;
        [SerializeField] public AnswerButton answerButtonPrefab;

        [Header("[Build] Action prefabs")]
        [SerializeField] public ActionParameterOptionButton actionParameterOptionButtonPrefab;
        
        [Header("[Build] Actions menu prefabs")]
        [SerializeField] public TextButton textButtonPrefab;
        
        [Header("[Build] Checkup panel")]
        [SerializeField] public ToggleTextButton toggleAnswerButtonPrefab;
        
        [Inject, HideInInspector] public DbRef DbRef;
        [Inject] public readonly IMediaWarmupService MediaWarmupService;
        
        /// <summary>
        /// The builders fill this set as checkups are shown or answered. It is cleared only by
        /// Initialize, so it lasts across several builds within one scenario.
        /// </summary>
        public readonly HashSet<string> VisitedCheckUps = new HashSet<string>();
        public readonly HashSet<string> VisitedPhysiologyActionsAndParameters = new HashSet<string>();
        
        public ScenarioState ScenarioState { get; private set; }

        private AbcdeSignals.ToggleDialogSignal _toggleDialogSignal;

        protected virtual void Awake()
        {
            Supyrb.Signals.Get(out _toggleDialogSignal);
            _toggleDialogSignal.AddListener(OnToggleDialogSignal);
        }

        /// <summary>
        /// The parameter holds the whole scenario state, not just its diagnostic data. Both visited
        /// sets are reset here, so a new scenario starts with nothing marked visited.
        /// </summary>
        public virtual void Initialize(ScenarioState diagnosticData)
        {
            ScenarioState = diagnosticData;
            
            VisitedCheckUps.Clear();
            VisitedPhysiologyActionsAndParameters.Clear();
        }

        private void OnToggleDialogSignal(bool active)
        {
            // Interaction is the inverse of the dialog state: when the dialog opens the panel is
            // locked, and when it closes the panel is unlocked.
            rootCanvasGroup.interactable = !active;
        }

        public void Terminate()
        {
            ExternalClose();
            ScenarioState = null;
        }

        /// <summary>
        /// The builders route selections through this method and DeselectCheckUp into the
        /// scenario's diagnostic data. Both are virtual, so subclasses can change how a choice is
        /// recorded.
        /// </summary>
        public virtual void SelectCheckUp(CheckUpRef checkUp, Opt<DhType> dhType)
        {
            ScenarioState.DiagnosticData.SelectCheckUp(checkUp, dhType, null, true);
        }

        public virtual void DeselectCheckUp(CheckUpRef checkUp, Opt<DhType> dhType)
        {
            ScenarioState.DiagnosticData.DeselectCheckUp(checkUp, dhType, null);
        }

        /// <summary>
        /// The null check covers a controller destroyed before Awake fetched the signal.
        /// </summary>
        private void OnDestroy()
        {
            _toggleDialogSignal?.RemoveListener(OnToggleDialogSignal);
        }
    }

    /// <summary>
    /// Pairs an action with the ids of its chosen options. The list reference is fixed, but its
    /// contents are meant to be added to and cleared.
    /// </summary>
    public class UniversalPanelStateForAction
    {
        public ActionModel Action;
        public readonly List<string> SelectedOptionsIds = new List<string>();
        
        public UniversalPanelStateForAction(ActionModel action)
        {
            Action = action;
        }
    }
}
