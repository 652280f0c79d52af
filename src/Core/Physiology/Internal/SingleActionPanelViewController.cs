/*
 * Shows a panel for editing the parameters of one action picked in the actions panel, and raises
 * the edited action when the user applies it. ShowAction stores the picked model, sets the title
 * and calls BuildParametersUI. That method creates one widget per parameter under content through
 * the Zenject container and wires each widget's callbacks to write straight back into the
 * parameter models. A sub-selection parameter also builds the parameters of its selected option,
 * and changing that option clears and rebuilds the whole form from _currentAction. The apply
 * button is locked around numeric edits and re-enabled one second after an edit ends, using one
 * shared cancellation token source so that a newer lock or a clear cancels a pending unlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Physiology.Internal.ActionUIComponents;
using Core.Physiology.Internal.Models.Action;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Physiology.Internal
{
    public class SingleActionPanelViewController : MonoBehaviour
    {
        /// <summary>
        /// Source of ShowAction calls: Awake subscribes to its OnActionButtonClicked event, so each
        /// click there reopens this panel for that action.
        /// </summary>
        [SerializeField] private ActionsPanelViewController actionsPanelViewController;

        [SerializeField] private GameObject root;
        [SerializeField] private TMPro.TextMeshProUGUI titleTMP;
        /// <summary>
        /// Parent of every generated widget; ClearParametersUI destroys all of its children, so
        /// anything else placed here would be removed too.
        /// </summary>
        [SerializeField] private Transform content;
        [SerializeField] private Button applyButton;
        [SerializeField] private Button closeButton;

        [Header("UI Elements")]
        [SerializeField] private RangedScalarComponent rangedScalarComponentPrefab;
        [SerializeField] private DropdownComponent dropdownComponentPrefab;
        [SerializeField] private RangedScalarWithDropdownComponent rangedScalarWithDropdownComponentPrefab;
        /// <summary>
        /// Used for both toggle-group display modes, which differ only in the first Init argument:
        /// true for ToggleGroup and false for HorizontalToggleGroup.
        /// </summary>
        [SerializeField] private SelectionComponent selectionComponent;

        [Inject] private DiContainer _container;

        public event Action<ImmutComplexActionModel> OnActionRequest;
        public event Action<bool> OnChangeVisibility;

        /// <summary>
        /// Model last passed to ShowAction; widget callbacks mutate its parameter objects in place,
        /// so edits stay in that instance even if the panel is closed without applying.
        /// </summary>
        private ComplexActionModel _currentAction;
        /// <summary>
        /// Created by LockApplyButton, replaced on each later lock, and cancelled and set to null
        /// by ClearParametersUI; its token bounds the delayed unlock.
        /// </summary>
        private CancellationTokenSource _applyButtonUnlockCts;

        private void Awake()
        {
            applyButton.onClick.AddListener(() =>
            {
                // On a failed conversion the error is logged and OnActionRequest is not raised.
                if (_currentAction.ToImmut().IsErr(out var immutErr, out var immut))
                    Debug.LogError($"[SingleActionPanelViewController] Failed to convert action to immut: {immutErr}");
                else
                    OnActionRequest?.Invoke(immut);

                // Runs on both paths, so the panel closes and its widgets are destroyed even when
                // conversion failed.
                Hide();
            });

            closeButton.onClick.AddListener(Hide);

            actionsPanelViewController.OnActionButtonClicked += ShowAction;
        }

        private void ShowAction(ComplexActionModel actionModel)
        {
            // Clearing first removes the previous action's widgets and cancels any pending unlock
            // before the new form is built.
            ClearParametersUI();

            titleTMP.text = actionModel.Name;

            root.SetActive(true);
            OnChangeVisibility?.Invoke(true);

            // Must be set before building, because sub-selection callbacks rebuild from
            // _currentAction.Parameters.
            _currentAction = actionModel;

            BuildParametersUI(_currentAction.Parameters);
        }

        /// <summary>
        /// Appends widgets in list order and recurses into the selected option of each
        /// sub-selection; a parameter of any type not matched below gets no widget.
        /// </summary>
        private void BuildParametersUI(List<IComplexActionParameterModel> parameters)
        {
            foreach (var parameter in parameters)
            {
                switch (parameter)
                {
                    case ComplexActionParameterNumberModel rangedScalar:
                    {
                        var component = InstantiateInContent(rangedScalarComponentPrefab);
                        // The last two callbacks disable Apply while this component is being
                        // edited and re-enable it a second after the edit ends.
                        component.Init(rangedScalar.Min, rangedScalar.SelectedValue, rangedScalar.Max, rangedScalar.Name)
                            .AddListener(value => rangedScalar.SelectedValue = value, LockApplyButton, UnlockApplyButton);
                    }
                        break;
                    case ComplexActionParameterUnitNumberModel rangedScalarWithDropdown:
                    {
                        var component = InstantiateInContent(rangedScalarWithDropdownComponentPrefab);
                        component.Init(rangedScalarWithDropdown.Min, rangedScalarWithDropdown.SelectedValue,
                                rangedScalarWithDropdown.Max, rangedScalarWithDropdown.Units, rangedScalarWithDropdown.SelectedUnitId,
                                rangedScalarWithDropdown.Name)
                            .AddListeners(value => rangedScalarWithDropdown.SelectedValue = value,
                                unitId => rangedScalarWithDropdown.SelectedUnitId = unitId, 
                                LockApplyButton,
                                UnlockApplyButton);
                    }
                        break;
                    case ComplexActionParameterSelectionModel selectionModel:
                    {
                        switch (selectionModel.DisplayMode)
                        {
                            case SelectionUiDisplayMode.Dropdown:
                            {
                                // A plain selection only updates the model; unlike a sub-selection
                                // it carries no nested parameters, so no rebuild is needed.
                                InstantiateInContent(dropdownComponentPrefab)
                                    .Init(selectionModel.Options, selectionModel.SelectedOptionId, selectionModel.Name)
                                    .AddIdListener(optionId => selectionModel.SelectedOptionId = optionId);
                            }
                                break;
                            case SelectionUiDisplayMode.ToggleGroup:
                            {
                                InstantiateInContent(selectionComponent).Init(true, selectionModel.Options,
                                        selectionModel.SelectedOptionId,
                                        selectionModel.Name)
                                    .AddListener(optionId => selectionModel.SelectedOptionId = optionId);
                            }
                                break;
                            case SelectionUiDisplayMode.HorizontalToggleGroup:
                            {
                                InstantiateInContent(selectionComponent).Init(false, selectionModel.Options,
                                        selectionModel.SelectedOptionId,
                                        selectionModel.Name)
                                    .AddListener(optionId => selectionModel.SelectedOptionId = optionId);
                            }
                                break;
                            default:
                                // An unknown display mode aborts the build, and widgets created so
                                // far stay in content.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                        break;
                    case ComplexActionParameterSubSelectionModel subSelectionModel:
                    {
                        switch (subSelectionModel.DisplayMode)
                        {
                            case SelectionUiDisplayMode.Dropdown:
                            {
                                InstantiateInContent(dropdownComponentPrefab).Init(subSelectionModel.Options,
                                        subSelectionModel.SelectedOptionId, subSelectionModel.Name)
                                    .AddIdListener(optionId =>
                                    {
                                        subSelectionModel.SelectedOptionId = optionId;
                                        // A new option changes which nested parameters apply, so
                                        // the whole form is rebuilt; values already entered
                                        // survive because they live in the models, not the
                                        // widgets.
                                        ClearParametersUI();
                                        BuildParametersUI(_currentAction.Parameters);
                                    });
                            }
                                break;
                            case SelectionUiDisplayMode.ToggleGroup:
                            {
                                InstantiateInContent(selectionComponent).Init(true,
                                        subSelectionModel.Options,
                                        subSelectionModel.SelectedOptionId, 
                                        subSelectionModel.Name)
                                    .AddListener(optionId =>
                                    {
                                        subSelectionModel.SelectedOptionId = optionId;
                                        ClearParametersUI();
                                        BuildParametersUI(_currentAction.Parameters);
                                    });
                            }
                                break;
                            case SelectionUiDisplayMode.HorizontalToggleGroup:
                            {
                                InstantiateInContent(selectionComponent).Init(false,
                                        subSelectionModel.Options,
                                        subSelectionModel.SelectedOptionId, 
                                        subSelectionModel.Name)
                                    .AddListener(optionId =>
                                    {
                                        subSelectionModel.SelectedOptionId = optionId;
                                        ClearParametersUI();
                                        BuildParametersUI(_currentAction.Parameters);
                                    });
                            }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // Nested parameters of the chosen option are added right after its
                        // selector. For example, options IV with [Rate] and Oral with [] and IV
                        // selected give the selector followed by a Rate widget. First throws if no
                        // option has SelectedOptionId.
                        BuildParametersUI(subSelectionModel.Options.First(o => o.Id == subSelectionModel.SelectedOptionId)
                            .Parameters);
                    }
                        break;
                }
            }
        }

        /// <summary>
        /// Cancelling the previous source first stops an earlier edit's pending unlock from
        /// re-enabling the button during this newer edit.
        /// </summary>
        private void LockApplyButton()
        {
            _applyButtonUnlockCts?.Cancel();
            _applyButtonUnlockCts = new CancellationTokenSource();
            applyButton.interactable = false;
        }

        /// <summary>
        /// Example: an edit ends at 0 s and schedules an unlock for 1 s; a new edit starting at 0.5
        /// s cancels it, and the button stays disabled until 1 s after the second edit ends.
        /// </summary>
        private void UnlockApplyButton() => UnlockApplyButtonWithDelay(TimeSpan.FromSeconds(1)).Forget();

        private T InstantiateInContent<T>(T prefab) where T : MonoBehaviour
        {
            // Going through the container lets the widget components receive their injected
            // dependencies.
            var instance = _container.InstantiatePrefabForComponent<T>(prefab);

            // Passing false keeps the prefab's local position and scale instead of preserving its
            // world position.
            instance.transform.SetParent(content, false);

            return instance;
        }

        private void ClearParametersUI()
        {
            // Destroy takes effect at the end of the frame, so childCount does not shrink while
            // this loop runs.
            for (int i = content.childCount - 1; i >= 0; i--)
                Destroy(content.GetChild(i).gameObject);
            
            // A fresh or closed form always starts with Apply enabled and no pending unlock.
            _applyButtonUnlockCts?.Cancel();
            _applyButtonUnlockCts = null;
            applyButton.interactable = true;
        }

        async UniTaskVoid UnlockApplyButtonWithDelay(TimeSpan time)
        {
            // The token is read when the unlock starts, so a later Cancel on that source ends the
            // wait before the button is re-enabled.
            await UniTask.Delay(time, cancellationToken: _applyButtonUnlockCts.Token);

            applyButton.interactable = true;
        }

        /// <summary>
        /// Shared by the close button and the apply path; besides hiding, it destroys the widgets
        /// and resets the apply button.
        /// </summary>
        public void Hide()
        {
            root.SetActive(false);
            OnChangeVisibility?.Invoke(false);
            ClearParametersUI();
        }
    }
}
