/*
 * Attaches to the scene object named by a FreeAction's point menu, collects every action for that
 * object and exposes the subset that can be used now. AddActionToPointMenu finds or creates the
 * component and initializes it once with the controller, view and filters. After that, state
 * updates from the controller and hint selectors from learning mode rerun FilterActions, which
 * chains the filters over AllActions to produce AvailableActions. Each frame, Update and
 * LateUpdate advance an InteractableState, while SetState lets outside code replace that state.
 * Hints and button menus are shown through the view from AvailableActions.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.PlayerManager;
using Cysharp.Threading.Tasks;
using Modules.Type3.Common;
using Modules.Type3.Estimate;
using Modules.Type3.Interactables.InputProcessors;
using Modules.Type3.Interactables.States;
using Modules.Type3.Interactables.Visuals;
using Modules.Type3.View;
using UnityEngine;

namespace Modules.Type3.Interactables
{
    public class Interactable : MonoBehaviour
    {
        protected delegate void OnInitDelegate(Type3Controller controller, IPlayerManager playerManager);

        // Если активных действий нет, то выделения, анимации, интеракции с объектом не происходит
        public List<InteractableAction> AvailableActions = new();

        /// <summary>
        /// Every action registered for this object; the filters read from this list, and the exam
        /// and self-check processors remove executed actions from it.
        /// </summary>
        public readonly List<InteractableAction> AllActions = new();

        /// <summary>
        /// FilterActions applies these in insertion order, and each filter receives the previous
        /// filter's output.
        /// </summary>
        private readonly List<IActionsFilter> _actionsFilters = new();

        public bool Active => AvailableActions.Any();

        protected event OnInitDelegate OnInit;

        private Type3Controller _controller;
        private IType3View _view;

        private Visual _visual;

        private InteractableState _state;
        /// <summary>
        /// Set by SetState so that the next Update or LateUpdate keeps the externally set state
        /// instead of taking the returned next state; it is cleared after that one call.
        /// </summary>
        private bool _stateExternalUpdateRequest;

        public static void AddActionToPointMenu<T>(
            FreeAction freeAction,
            Type3Controller controller,
            IType3View view,
            IPlayerManager playerManager)
            where T : Interactable
        {
            if (!ValidateAction(freeAction, controller))
                return;

            var pointMenuName = freeAction.PointMenu;

            // Searches every Transform, inactive ones included, and takes the first with a
            // matching name; with unsorted results, duplicate names resolve to no particular
            // object.
            var pointMenu = Object
                .FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .FirstOrDefault(x => x.name == pointMenuName)
                ?.gameObject;

            if (pointMenu == null)
            {
                Debug.LogError($"PointMenu object {pointMenuName} not found");
                return;
            }

            // Reusing an existing component means Init runs once per object, and later actions
            // only append to its AllActions.
            if (!pointMenu.TryGetComponent<T>(out var interactable))
                interactable = pointMenu.AddComponent<T>().Init<T>(controller, view, playerManager);

            interactable.AllActions.Add(new InteractableAction(freeAction, interactable, controller, playerManager));
        }

        /// <summary>
        /// Outside self-check mode every action is accepted; in self-check mode only invokable
        /// actions, or ones the estimator ties to at least one step, are added.
        /// </summary>
        private static bool ValidateAction(FreeAction freeAction, Type3Controller controller)
        {
            if (controller.modeProcessor.GetMode() != CaseMode.Selfcheck)
                return true;

            return freeAction.HasInvokableAttribute ||
                   controller.Estimator.GetAssociatedAction(freeAction).Any();
        }

        private T Init<T>(Type3Controller c, IType3View v, IPlayerManager playerManager) where T : Interactable
        {
            _visual = Visual.CreateVisual(gameObject, c);

            _controller = c;
            _view = v;

            // The states filter runs first; in learning mode the hint filter then narrows its
            // output.
            _actionsFilters.Add(new ActionsFilterStates(gameObject.name));

            if (_controller.modeProcessor.GetMode() == CaseMode.Learning)
                _actionsFilters.Add(new ActionsFilterLearningMode());

            // Until the first StatesUpdated event the states filter has no state map, so
            // AvailableActions stays empty and Active is false.
            _controller.StatesUpdated += UpdateActionsFilterStates;

            OnInit?.Invoke(_controller, playerManager);

            _state = c.InputProcessor.CreateUnavailableState(this);

            return this as T;
        }

        public void SetState(InteractableState state)
        {
            _stateExternalUpdateRequest = true;
            _state = state;
        }

        public bool IsInState<T>() where T : InteractableState
        {
            return _state is T;
        }

        public void UpdateActionsFilterLearningMode(IReadOnlyCollection<string> hintSelectors)
        {
            _actionsFilters.OfType<ActionsFilterLearningMode>().ToList().ForEach(filterLearning =>
                filterLearning.UpdateHintSelectors(hintSelectors));

            FilterActions();
        }

        private void UpdateActionsFilterStates(IReadOnlyDictionary<string, string> statesToUpdate,
            IReadOnlyDictionary<string, string> globalStates)
        {
            _actionsFilters.OfType<ActionsFilterStates>().ToList().ForEach(filter => filter.UpdateStates(globalStates));

            FilterActions();
        }

        public void ToggleHint(bool value)
        {
            if (!value)
            {
                _view.HideHint(this);
                return;
            }

            // With non-touch input and exactly one action, the hint shows that action's
            // description; otherwise it shows a fixed text entry.
            if (_controller.InputProcessor is not TouchInputProcessor &&
                AvailableActions.Count == 1)
            {
                _view.ShowHint(AvailableActions.First().Description, this,
                    transform);
                return;
            }

            _view.ShowHint(TextData.Get(394), this, transform);
        }

        private void Update()
        {
            var next = _state.UpdateAndReturnNextState();
            if (!_stateExternalUpdateRequest && next != null)
                _state = next;

            _stateExternalUpdateRequest = false;
        }

        private void LateUpdate()
        {
            var next = _state.LateUpdateAndReturnNextState();
            if (!_stateExternalUpdateRequest && next != null)
                _state = next;

            _stateExternalUpdateRequest = false;
        }

        public void ToggleMenu(bool value)
        {
            if (value)
            {
                _view.ShowButtons(AvailableActions.Select(action =>
                    (action.Description, new System.Action(() => action.ActionCallbackAsync().Forget()))).ToList(),
                    this);
                return;
            }

            _view.HideButtons();
        }

        protected void OnDestroy()
        {
            _visual.Clean();
        }

        public void SetLayer(Visual.InteractableLayer layer)
        {
            _visual.SetLayer(layer);
        }

        public void ToggleCollider(bool value)
        {
            _visual.ToggleCollider(value);
        }

        public List<InteractableAction> GetDependentInteractableActionsThatCanBeExecutedByActionId(Action action)
        {
            // Relies on PossibleToExecute as written by ActionsFilterStates during the last
            // filtering, and matches each action's integer id against the given action's trigger
            // ids.
            return AllActions.Where(a => a.PossibleToExecute && action.ActionIdTriggers.Contains(a.FreeAction.IdActionInt)).ToList();
        }

        private void FilterActions()
            => AvailableActions = _actionsFilters.Aggregate(AllActions, (current, filter) => filter.Filter(current));
    }
}
