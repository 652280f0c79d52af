/*
 * Builds the scenario screen and connects its buttons to the panels, the scenario state and the
 * signal hub. Awake wires every button to a handler once. Launch then stores the ScenarioState and
 * GradingManager that those handlers read, so no handler may run before Launch or after Finish
 * clears them. Picking an item in a group list goes through OnGroupItemSelected. That method
 * either shows a panel or animates the pupil check, or it unlocks vital-sign fields and writes
 * their latest simulated values into the check-up tree. Simulation speed is chosen from a fixed
 * table and sent out with SetSimulationSpeedSignal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using TMPro;
using Core.Abcde.Diagnostic;
using Core.Abcde.ContactPoints;
using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Questions;
using Core.Abcde.UniversalPanel;
using Core.Abcde.DiseaseHistory;
using Core.Books;
using Core.Books.V2;
using Core.Blackout;
using Core.Common;
using Core.Physiology.Internal;
using Core.Physiology.Internal.Models.DataRequest;
using Core.PlayerManager;
using Core.UI;
using Core.Signals;
using OneOf.Types;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Zenject;

namespace Core.Abcde
{
	using Signals = Supyrb.Signals;

	public class AbcdeView : MonoBehaviour
	{
		/// <summary>
		/// Container of the whole screen; Launch shows it, Finish hides it, and the pupil animation
		/// hides it while the camera moves.
		/// </summary>
		[SerializeField] protected GameObject root;

		[SerializeField]
		public TextMeshProUGUI timerTmp;

		[Header("Top buttons")]
		[SerializeField] private Button homeButton;
		[SerializeField] private Button slowDownButton;
		[SerializeField] private TextMeshProUGUI speedDisplay;
		[SerializeField] private Button speedUpButton;
		[SerializeField] protected Button finishScenarioButton;

		[Header("Left toggle buttons")]
		[SerializeField] private ToggleButton vsmButton;
		[SerializeField] private ToggleButton diseaseHistoryButton;

		[Header("Bottom toggle buttons")]
		[SerializeField] private ToggleButton researchButton;
		[SerializeField] private ToggleButton diagnoseButton;
		[SerializeField] private ToggleButton oxygenButton;
		[SerializeField] private ToggleButton infusionButton;
		[SerializeField] private ToggleButton substanceButton;
		[SerializeField] private ToggleButton manipulationButton;
		[SerializeField] private ToggleButton finishButton;

		[Header("Right toggle buttons")]
		[SerializeField] private ToggleButton aButton;
		[SerializeField] private ToggleButton bButton;
		[SerializeField] private ToggleButton cButton;
		[SerializeField] private ToggleButton dButton;
		[SerializeField] private ToggleButton eButton;

		/// <summary>
		/// Speed multipliers picked by index: 0 → 0x, 1 → 1x, 2 → 2x, 3 → 4x. Launch and Finish
		/// both reset to index 1.
		/// </summary>
		private static readonly float[] SimulationSpeeds = new float[] {0f, 1f, 2f, 4f};

		public AbcdeDiseaseHistoryPanelViewController DiseaseHistoryPanelViewController;
		protected ResearchPanelViewController _researchPanelViewController;
		protected ScenarioState ScenarioState;
		private GradingManager _gradingManager;
		private UniversalPanelViewController _universalPanelViewController;
		private DataRequestViewController _dataRequestViewController;
		protected VSMViewController _vsmViewController;
		[Inject] protected IPlayerManager PlayerManager;
		[Inject] private IBlackout _blackout;
		[Inject] protected DbRef _dbRef;
		/// <summary>
		/// Index into SimulationSpeeds, changed only by SetSpeed, so it always stays between 0 and
		/// 3.
		/// </summary>
		private int _currentSimulationSpeedIndex;
		/// <summary>
		/// Set from outside; the oxygen, infusion, substance and manipulation panels forward their
		/// action requests through it, and if it is null nothing is forwarded.
		/// </summary>
		public OnActionRequest OnPulseActionRequest;

		/// <summary>
		/// Kept in a field so that OnDestroy can remove the listener from the shared signal
		/// instance.
		/// </summary>
		private AbcdeSignals.SetGroupButtonsInteractableSignal _setGroupButtonsInteractableSignal;

		protected virtual void Awake()
		{
			// The up and down buttons pass an index that may fall outside the table; SetSpeed
			// ignores such values, so pressing at either end does nothing.
			speedUpButton.onClick.AddListener(() =>
			{
				SetSpeed(_currentSimulationSpeedIndex + 1);
			});

			slowDownButton.onClick.AddListener(() =>
			{
				SetSpeed(_currentSimulationSpeedIndex - 1);
			});

			// The sub-controllers are read from this same GameObject, so their components must sit
			// next to this one.
			_dataRequestViewController = GetComponent<DataRequestViewController>();
			_vsmViewController = GetComponent<VSMViewController>();
			DiseaseHistoryPanelViewController = GetComponent<AbcdeDiseaseHistoryPanelViewController>();
			_universalPanelViewController = GetComponent<UniversalPanelViewController>();
			_researchPanelViewController = GetComponent<ResearchPanelViewController>();

			vsmButton.AssignActions(
				() =>
				{
					_vsmViewController.Toggle(true).Forget();
				},
				() =>
				{
					_vsmViewController.Toggle(false).Forget();
				}
			);

			// The button is only switched off when the panel hides itself; showing the panel does
			// not switch the button on here.
			_vsmViewController.OnChangeVisibility += (visible) =>
			{
				if (visible) return;
				
				vsmButton.Deactivate();
			};

			var controller = GetComponent<AbcdeController>();

			// The home button asks to finish without debriefing and the finish button asks to
			// finish with it; both go through a confirmation warning first.
			homeButton.onClick.AddListener(() => FinishButtonListener(false, controller));
			finishScenarioButton.onClick.AddListener(() => FinishButtonListener(true, controller));

			diseaseHistoryButton.AssignActions(
				() =>
				{
					DiseaseHistoryPanelViewController.ToggleVisibility(true);
				},
				() =>
				{
					DiseaseHistoryPanelViewController.ToggleVisibility(false);
				}
			);

			// Unlike the VSM panel, the disease-history button follows both visibility changes, so
			// the button and the panel always match.
			DiseaseHistoryPanelViewController.OnChangeVisibility += visible =>
			{
				if (visible)
				{
					diseaseHistoryButton.Activate();
				}
				else
				{
					diseaseHistoryButton.Deactivate();
				}
			};

			researchButton.AssignActions(
				() =>
				{
					// Each panel button first closes whatever the universal panel is showing, so
					// only one panel's callbacks are live at a time.
					ExternalCloseUniversalPanelExternal();

					UniversalPanelBuilderForResearches.BuildResearches(
						_universalPanelViewController,
						_dataRequestViewController,
						_researchPanelViewController,
						onPanelClose: () => researchButton.Deactivate(),
						onResearchSelected: () => researchButton.SetVisited()
					);
				},
				ExternalCloseUniversalPanelExternal
			);

			diagnoseButton.AssignActions(
				() =>
				{
					ExternalCloseUniversalPanelExternal();

					UniversalPanelBuilderForQuestions.BuildQuestions(
						_universalPanelViewController,
						ScenarioState.ScenarioData.Diagnose,
						onPanelClose: () => diagnoseButton.Deactivate(),
						ScenarioState.CaseMode,
						() =>
						{
							// Visited is set once any diagnosis is answered, but the started
							// signal "DiagnoseCompleted" is sent only when every diagnosis is
							// correct. All() on an empty list would be true; Launch passes
							// Diagnose.Any() to the button's Toggle.
							if (ScenarioState.ScenarioData.Diagnose.Any(d => d.Answered))
							{
								diagnoseButton.SetVisited();
							}

							bool allDiagnosesCorrect = ScenarioState.ScenarioData.Diagnose.All(q => q.IsCorrect);
							Signals.Get<AbcdeSignals.HintCorrectSignal>().Dispatch(SimpleCorrectableAction.FromAnswerValidation(allDiagnosesCorrect));
							if (allDiagnosesCorrect)
							{
								Signals.Get<AbcdeSignals.ActionStartedSignal>().Dispatch("DiagnoseCompleted");
							}
						}
					);
				},
				ExternalCloseUniversalPanelExternal
			);

			finishButton.AssignActions(
				() =>
				{
					ExternalCloseUniversalPanelExternal();

					// With no questions the scenario goes straight to the finish confirmation.
					// Otherwise the questions come first, and answering them triggers
					// finishScenarioButton, which opens that confirmation.
					if (ScenarioState.ScenarioData.Questions.Any())
					{
						UniversalPanelBuilderForQuestions.BuildQuestions(
							_universalPanelViewController,
							ScenarioState.ScenarioData.Questions,
							onPanelClose: () => finishButton.Deactivate(),
							ScenarioState.CaseMode,
							() =>
							{
								if (ScenarioState.ScenarioData.Questions.Any(q => q.Answered))
								{
									finishButton.SetVisited();
								}

								finishScenarioButton.onClick.Invoke();

								bool areAllAnswersCorrect = ScenarioState.ScenarioData.Questions.All(q => q.IsCorrect);
								Signals.Get<AbcdeSignals.HintCorrectSignal>()
									.Dispatch(SimpleCorrectableAction.FromAnswerValidation(areAllAnswersCorrect));
							}
						);

						return;
					}

					finishButton.Deactivate();
					finishScenarioButton.onClick.Invoke();
				},
				ExternalCloseUniversalPanelExternal
			);

			oxygenButton.AssignActions(
				() =>
				{
					ExternalCloseUniversalPanelExternal();

					// First throws if no base action has the id "SupplementalOxygen".
					var initialOxygenAction = ScenarioState.BaseActions.First(ba => ba.Id == "SupplementalOxygen");

					UniversalPanelBuilderForAction.BuildAction(
						_universalPanelViewController,
						initialOxygenAction,
						onActionRequest: (action, senderName) =>
						{
							oxygenButton.SetVisited();

							OnPulseActionRequest?.Invoke(action, senderName);
							// Giving oxygen unlocks the two CO2 fields before the forced state
							// update, so the update shows them.
							UnlockVsmDataFields("EndTidalCarbonDioxidePressure(mmHg)", "Carina-CarbonDioxide-PartialPressure(mmHg)");
							ScenarioState.ForceUpdate();
						},
						onPanelHide: () =>
						{
							// When the panel hides, its state still holds the action the user
							// edited. That action replaces the entry with the same id, so it moves
							// to the end of the list. A new list is assigned to BaseActions
							// instead of changing the old one in place.
							var modifiedAction = (_universalPanelViewController.State as UniversalPanelStateForAction)!.Action;
							oxygenButton.Deactivate();
							var actionsModified = new List<ActionModel>(ScenarioState.BaseActions);
							actionsModified.RemoveAll(a => a.Id == modifiedAction.Id);
							actionsModified.Add(modifiedAction);
							ScenarioState.BaseActions = actionsModified;
						}
					);
				},
				ExternalCloseUniversalPanelExternal
			);

			// Each of the three buttons is given a getter rather than a list, so the list is read
			// from the current ScenarioState each time the button is pressed.
			var actionButtonMatching = new List<(ToggleButton button, Func<List<ActionModel>> actionListGetter)>()
			{
				(infusionButton, () => ScenarioState.ScenarioData.Actions.Infusions),
				(substanceButton, () => ScenarioState.ScenarioData.Actions.Substances),
				(manipulationButton, () => ScenarioState.ScenarioData.Actions.Manipulations),
			};

			foreach (var (button, actionListGetter) in actionButtonMatching)
			{
				button.AssignActions(
					() =>
					{
						ExternalCloseUniversalPanelExternal();

						UniversalPanelBuilderForActionsList.BuildActionsList(
							_universalPanelViewController,
							_gradingManager.PhysiologyReportDataCooker.ReportActions,
							actionListGetter(),
							onPulseActionRequest: (action, senderName) =>
							{
								button.SetVisited();

								OnPulseActionRequest?.Invoke(action, senderName);
							},
							onActionsListPanelCloseExternal: () => button.Deactivate(),
							onActionPanelHide: () =>
							{
								var modifiedAction =
									(_universalPanelViewController.State as UniversalPanelStateForAction)!.Action;

								// Unlike the oxygen handler, this one changes the scenario's own
								// list in place: the old entry is removed and the edited action is
								// appended.
								var actionsMod = actionListGetter();
								actionsMod.RemoveAll(a => a.Id == modifiedAction.Id);
								actionsMod.Add(modifiedAction);
							},
							onBackFromActionPanel: () => button.ForceActivate(setInteractableNonVisited: false),
							onActionPanelExternalClose: () => button.Deactivate()
						);
					},
					ExternalCloseUniversalPanelExternal
				);
			}

			// Pairs each group button with its root check-up id; the grading manager uses that id
			// to order the items in the list.
			var groupCheckUpsMatching = new List<(ToggleButton button, int groupCheckUpId)>
			{
				(aButton, Status.GroupARootCheckUpId),
				(bButton, Status.GroupBRootCheckUpId),
				(cButton, Status.GroupCRootCheckUpId),
				(dButton, Status.GroupDRootCheckUpId),
				(eButton, Status.GroupERootCheckUpId),
			};

			foreach (var (button, groupCheckUpId) in groupCheckUpsMatching)
			{
				button.AssignActions(
					() =>
					{
						// The trigger order is read before the current panel is closed.
						var orderedTriggerIds = _gradingManager.GetOrderedTriggersForItemsInGroup(groupCheckUpId);

						ExternalCloseUniversalPanelExternal();

						UniversalPanelBuilderForGroupItemsList.BuildGroupItemsList(
							_universalPanelViewController,
							ScenarioState.DiagnosticData,
							groupCheckUpId,
							orderedTriggerIds,
							onCheckUpSelected: (checkUp) =>
							{
								button.SetVisited();

								OnGroupItemSelected(
									checkUp,
									reopenGroupMenu: () =>
									{
										// Switching the button off and on again, with false passed
										// both times, sends the user back to this group's list
										// after a result is shown.
										button.Deactivate(false);
										button.Activate(false);
									},
									deactivateGroupMenu: () => button.Deactivate()
								);
							},
							onPanelCloseExternal: () => button.Deactivate()
						);
					},
					ExternalCloseUniversalPanelExternal
				);
			}

			Signals.Get(out _setGroupButtonsInteractableSignal);
			_setGroupButtonsInteractableSignal.AddListener(OnSetGroupButtonsInteractable);
		}

		/// <summary>
		/// Handler for SetGroupButtonsInteractableSignal; it switches all five group buttons at
		/// once.
		/// </summary>
		private void OnSetGroupButtonsInteractable(bool active)
		{
			aButton.SetInteractable(active);
			bButton.SetInteractable(active);
			cButton.SetInteractable(active);
			dButton.SetInteractable(active);
			eButton.SetInteractable(active);
		}

		private void SetSpeed(int speedIndex)
		{
			// Out-of-range indices return before any state changes. This is what keeps
			// _currentSimulationSpeedIndex valid and the button colours in step with it.
			if (speedIndex < 0) return;
			if (speedIndex >= SimulationSpeeds.Length) return;

			{
				// At index 3 speed-up is disabled and greyed; at index 0 slow-down is. At any
				// middle index both are enabled.
				bool isMax = speedIndex == SimulationSpeeds.Length - 1;
				speedUpButton.interactable = !isMax;
				speedUpButton.targetGraphic.color = isMax ? Colors.Disabled : Colors.DefaultTransparent;
			}
			{
				bool isMin = speedIndex == 0;
				slowDownButton.interactable = !isMin;
				slowDownButton.targetGraphic.color = isMin ? Colors.Disabled : Colors.DefaultTransparent;

			}

			_currentSimulationSpeedIndex = speedIndex;

			var speed = SimulationSpeeds[_currentSimulationSpeedIndex];
			// Whole speeds print without decimals, so 2f → "2x". A fractional speed such as 1.5f
			// would print as "1.5x", though the current table has none.
			speedDisplay.text = speed % 1f == 0f ?
				string.Format("{0:0}x", speed) :
				string.Format("{0:0.0}x", speed);

			Signals.Get<AbcdeSignals.SetSimulationSpeedSignal>().Dispatch(speed);
		}

		private void OnGroupItemSelected(CheckUpRef checkUp, Action reopenGroupMenu, Action deactivateGroupMenu)
		{
			// The first three cases send their toggle signal and then fall into default for the
			// normal handling. The venous-access case does not fall through: it sends two toggles,
			// records the check-up and returns to the group list without opening any panel.
			switch (checkUp.Id)
			{
				case "10008":
					Signals.Get<AbcdeSignals.SetPatientChildToggleSignal>().Dispatch("mdl_obj_heartmonitor", _blackout);
					goto default;
				case "9950":
					Signals.Get<AbcdeSignals.SetPatientChildToggleSignal>().Dispatch("mtl_obj_manzhet", _blackout);
					goto default;
				case "10011":
					Signals.Get<AbcdeSignals.SetPatientChildToggleSignal>().Dispatch("otvedenie", _blackout);
					goto default;
				case Status.VenousAccessProvisionCheckUpRootID:
					Signals.Get<AbcdeSignals.SetPatientChildToggleSignal>().Dispatch("mtl_obj_catheter", _blackout);
					Signals.Get<AbcdeSignals.SetPatientChildToggleSignal>().Dispatch("mtl_obj_catheterLeft", _blackout);
					ScenarioState.DiagnosticData.SelectCheckUp(checkUp);
					reopenGroupMenu?.Invoke();
					break;
				default:
					Debug.Log($"[T] GROUP ITEM SELECTED: {checkUp.Id}");

					// The branches are checked in order, and the first match wins: complaint
					// dialog, pupil animation, physical exam, then a choice based on the first
					// child's numeric id.
					if (CheckUpRefTools.IsDescendantOf(checkUp, Status.ComplaintRootCheckUpId, _dbRef))
					{
						UniversalPanelBuilderForDialog.BuildDialog(_universalPanelViewController, checkUp, reopenGroupMenu, deactivateGroupMenu);
						break;
					}

					if (checkUp.Id == Status.PupillaryPhotoreactionRootId)
					{
						// The first child holds the result for the left eye and the last for the
						// right. With a single child, that child decides both eyes.
						bool eyeOneIsNarrow = checkUp.Children.First().Id is Status.PupillaryPhotoreactionBothNarrow or Status.PupillaryPhotoreactionLeftNarrow;
						bool eyeTwoIsNarrow = checkUp.Children.Last().Id is Status.PupillaryPhotoreactionBothNarrow or Status.PupillaryPhotoreactionRightNarrow;
						ShowPupillaryPhotoreaction(checkUp, reopenGroupMenu, deactivateGroupMenu, leftEyeIsNarrow: eyeOneIsNarrow, rightEyeIsNarrow: eyeTwoIsNarrow).Forget();
						break;
					}

					if (Status.PhysicalExamRootIds.Contains(checkUp.Id))
					{
						GetComponent<PhysicalExamManager>().ShowExam(checkUp, reopenGroupMenu, deactivateGroupMenu).Forget();
						break;
					}

					// Items with no children, or whose first child matches no case and is not a
					// research item, throw an exception.
					var firstChild = checkUp.Children.FirstOrDefault();

					if (firstChild != null)
					{
						switch (firstChild.IdInt)
						{
							case Status.CheckUpNameToId.ShowMonitorSaturation:
							{
								// The unlock is silent, so ForceUpdate follows it to refresh the
								// state before the latest values are read.
								UnlockVsmDataFields(
									"OxygenSaturation", "HeartRate(1/min)", "RespirationRate(1/min)", "ArterialPressure(mmHg)"
								);
								ScenarioState.ForceUpdate();

								// Saturation is stored as a fraction and shown as a percentage, so
								// 0.973 → "97". A field that cannot be read shows "N/A".
								string o2 = GetPulseDataCurrentFieldValue("OxygenSaturation").IsSome(out var o2pre) ? (o2pre * 100).ToString("F0") : "N/A";
								string hr = GetPulseDataCurrentFieldValue("HeartRate(1/min)").IsSome(out var hrPre) ? hrPre.ToString("F0") : "N/A";
								string etCo2 = GetPulseDataCurrentFieldValue("EndTidalCarbonDioxidePressure(mmHg)").IsSome(out var etCo2Pre) ? etCo2Pre.ToString("F0") : "N/A";

								string pulseData = $"SpO2%: {o2}\nHR/min: {hr}\netCO2: {etCo2}";

								// The formatted reading is added as a new child of the first child
								// each time this item is picked, and then the parent check-up is
								// recorded as selected.
								firstChild.Children.Add(new CheckUpRefWrapper(firstChild.Id, pulseData));
								ScenarioState.DiagnosticData.SelectCheckUp(checkUp);

								reopenGroupMenu?.Invoke();

								break;
							}

							case Status.CheckUpNameToId.ShowMonitorBp:
							{
								UnlockVsmDataFields(
									"SystolicArterialPressure(mmHg)", "DiastolicArterialPressure(mmHg)", "RespirationRate(1/min)"
								);
								ScenarioState.ForceUpdate();

								string nibpSys = GetPulseDataCurrentFieldValue("SystolicArterialPressure(mmHg)").IsSome(out var nibpSysPre) ? nibpSysPre.ToString("F0") : "N/A";
								string nibpDia = GetPulseDataCurrentFieldValue("DiastolicArterialPressure(mmHg)").IsSome(out var nibpDiaPre) ? nibpDiaPre.ToString("F0") : "N/A";
								string rr = GetPulseDataCurrentFieldValue("RespirationRate(1/min)").IsSome(out var rrPre) ? rrPre.ToString("F0") : "N/A";

								string nibpText = $"NIBP mmHg: {nibpSys}/{nibpDia}\nRR: {rr}";

								firstChild.Children.Add(new CheckUpRefWrapper(firstChild.Id, nibpText));
								ScenarioState.DiagnosticData.SelectCheckUp(checkUp);

								reopenGroupMenu?.Invoke();

								break;
							}

							case Status.CheckUpNameToId.ShowMonitorEcg:
							{
								UnlockVsmDataFields(
									"ECG-Lead3ElectricPotential(mV)", "HeartRate(1/min)", "RespirationRate(1/min)"
								);
								ScenarioState.ForceUpdate();

								string hr = GetPulseDataCurrentFieldValue("HeartRate(1/min)").IsSome(out var hrPre) ? hrPre.ToString("F0") : "N/A";

								string ecgText = "HR/min: " + hr;

								firstChild.Children.Add(new CheckUpRefWrapper(firstChild.Id, ecgText));
								ScenarioState.DiagnosticData.SelectCheckUp(checkUp);

								reopenGroupMenu?.Invoke();

								break;
							}

							// Temperature is not added to the tree. A wrapper that carries the
							// value is recorded as the selection, and the value is shown in a text
							// panel with one decimal, e.g. 36.64 → "36.6".
							case Status.CheckUpNameToId.DisplayMonitorTemp:
							{
								const string skinTemperatureDataFieldName = "SkinTemperature(degC)";

								UnlockVsmDataFields(skinTemperatureDataFieldName);
								ScenarioState.ForceUpdate();

								var value = GetPulseDataCurrentFieldValue(skinTemperatureDataFieldName).IsSome(out var v) ? v.ToString("F1") : "N/A";

								var checkUpWithData = new CheckUpRefWrapper(
									checkUp.IdInt,
									checkUp.Id,
									checkUp.Name,
									value,
									new CheckUpRefWrapper(checkUp.Id)
								);

								ScenarioState.DiagnosticData.SelectCheckUp(checkUpWithData);

								UniversalPanelBuilderForCheckUp.BuildCheckUpForSimpleText(_universalPanelViewController, checkUp.Name, value, reopenGroupMenu, deactivateGroupMenu);
								break;
							}

							case Status.CheckUpNameToId.ShowMonitorRr:
							{
								const string dataFieldName = "RespirationRate(1/min)";

								UnlockVsmDataFields(dataFieldName);
								ScenarioState.ForceUpdate();

								var value = GetPulseDataCurrentFieldValue(dataFieldName).IsSome(out var v) ? v.ToString("F0") : "N/A";
								var text = $"RR: {value}";
								firstChild.Children.Add(new CheckUpRefWrapper(firstChild.Id, text));

								ScenarioState.DiagnosticData.SelectCheckUp(checkUp);

								reopenGroupMenu?.Invoke();
								break;
							}

							// This case and the research cases below do not unlock any vital-sign
							// fields.
							case Status.CheckUpNameToId.ShowImageOnce:
								UniversalPanelBuilderForCheckUp.BuildCheckUpForShowImageOnce(_universalPanelViewController, checkUp, reopenGroupMenu, deactivateGroupMenu, ScenarioState.CaseMode).Forget();
								break;
							default:
							{
								// Research items open the research panel. The glucose root instead
								// records its first child and shows that child's name as plain
								// text.
								if (CheckUpRefTools.IsDescendantOf(firstChild, ScenarioState.DiagnosticData.Status.ResearchRootCheckUpIds, _dbRef))
								{
									if (checkUp.Id == Status.GlucoseResearchRootId)
									{
										var secondSub = checkUp.Children.First();
										ScenarioState.DiagnosticData.SelectCheckUp(secondSub);
										UniversalPanelBuilderForCheckUp.BuildCheckUpForSimpleText(_universalPanelViewController, checkUp.Name, secondSub.Name, reopenGroupMenu, deactivateGroupMenu);
										break;
									}

									_researchPanelViewController.Show(checkUp, ScenarioState.CaseMode, reopenGroupMenu);
									break;
								}
								else
								{
									throw new Exception($"[ABCDE] Unknown action for checkup with id {checkUp.Id}");
								}
							}
						}
					}
					else
					{
						throw new Exception($"[ABCDE] Unknown action for checkup with id {checkUp.Id}");
					}
					break;
			}
		}

		/// <summary>
		/// Moves a temporary camera to one eye and lights it, then does the same for the other eye,
		/// and finally returns the camera and opens the result panel. While this runs the
		/// simulation speed is set to 0 and the UI root is hidden. Both are restored at the end to
		/// the speed index that was saved before.
		/// </summary>
		private async UniTaskVoid ShowPupillaryPhotoreaction(CheckUpRef checkUp, Action reopenGroupMenu, Action deactivateGroupMenu, bool leftEyeIsNarrow, bool rightEyeIsNarrow)
		{
			var prevSpeedIndex = _currentSimulationSpeedIndex;
			SetSpeed(0);

			root.SetActive(false);

			var cam = PlayerManager.GetCamera();

			var tempCamera = new GameObject("TempCamera").AddComponent<Camera>();
			var tempCameraData = tempCamera.gameObject.AddComponent<UniversalAdditionalCameraData>();
			// CopyFrom also copies the main camera's transform, so prevPosition and prevRotation
			// below hold the main camera's pose, which is where the camera flies back to.
			tempCamera.CopyFrom(cam);
			tempCameraData.renderPostProcessing = true;

			var spotlight = new GameObject("Spotlight").AddComponent<UnityEngine.Light>();
			spotlight.type = LightType.Spot;
			spotlight.range = 1f;
			spotlight.innerSpotAngle = 30f;
			spotlight.spotAngle = 40f;
			spotlight.intensity = 0.006f;
			// The spotlight is a child of the temporary camera with a small offset. It moves with
			// the camera and is destroyed along with it.
			spotlight.transform.SetParent(tempCamera.transform, false);
			spotlight.transform.localPosition = new Vector3(0.01f, 0.01f, 0f);
			spotlight.transform.localEulerAngles = new Vector3(13f, -13f, 0f);
			spotlight.gameObject.SetActive(false);

			var prevPosition = tempCamera.transform.position;
			var prevRotation = tempCamera.transform.rotation;

			cam.enabled = false;

			{
				var leftEye = GameObject.Find("CC_Base_R_Eye");
				// The camera stops 0.06 units along each eye's negative up axis and looks along
				// that up axis.
				var leftEyePosition = leftEye.transform.position + leftEye.transform.up * -0.06f;
				var leftEyeRotation = Quaternion.LookRotation(leftEye.transform.up, leftEye.transform.forward);

				var rightEye = GameObject.Find("CC_Base_L_Eye");
				var rightEyePosition = rightEye.transform.position + rightEye.transform.up * -0.06f;
				var rightEyeRotation = Quaternion.LookRotation(rightEye.transform.up, rightEye.transform.forward);

				// move camera to eye
				{
					float timeElapsed = 0f;
					const float duration = 1.5f;
					while (timeElapsed < duration)
					{
						timeElapsed += Time.deltaTime;
						// t goes past 1 on the last frame; Vector3.Lerp and Quaternion.Lerp clamp
						// t, so the camera ends exactly on the target pose.
						tempCamera.transform.position = Vector3.Lerp(prevPosition, leftEyePosition, timeElapsed / duration);
						tempCamera.transform.rotation = Quaternion.Lerp(prevRotation, leftEyeRotation, timeElapsed / duration);
						await UniTask.Yield();
					}
				}

				await UniTask.Delay(TimeSpan.FromSeconds(0.2f));

				// turn on flashlight and apply pupil narrowing
				spotlight.gameObject.SetActive(true);
				// fastToggle Yes with the narrow flag applies that eye's result. The dispatch
				// after the 1.5 s wait sends fastToggle No and toggle No to undo it before the
				// camera moves on.
				Signals.Get<AbcdeSignals.SetPatientEyeNarrowSignal>().Dispatch(
					new AbcdeSignals.SetPatientEyeNarrowSignal.Config(
						fastToggle: new Yes(),
						rightOrLeft: new AbcdeSignals.SetPatientEyeNarrowSignal.Config.Left(),
						toggle: leftEyeIsNarrow ? new Yes() : new No()
					)
				);

				// turn off pupil narrowing delay
				await UniTask.Delay(TimeSpan.FromSeconds(1.5f));

				// turn off pupil narrowing
				Signals.Get<AbcdeSignals.SetPatientEyeNarrowSignal>().Dispatch(
					new AbcdeSignals.SetPatientEyeNarrowSignal.Config(
						fastToggle: new No(),
						rightOrLeft: new AbcdeSignals.SetPatientEyeNarrowSignal.Config.Left(),
						toggle: new No()
					)
				);

				// move camera to other eye
				{
					float timeElapsed = 0f;
					const float duration = 0.3f;
					while (timeElapsed < duration)
					{
						timeElapsed += Time.deltaTime;
						tempCamera.transform.position = Vector3.Lerp(leftEyePosition, rightEyePosition, timeElapsed / duration);
						tempCamera.transform.rotation = Quaternion.Lerp(leftEyeRotation, rightEyeRotation, timeElapsed / duration);
						await UniTask.Yield();
					}
				}

				// turn on pupil narrowing and keep module flashlight turned on
				Signals.Get<AbcdeSignals.SetPatientEyeNarrowSignal>().Dispatch(
					new AbcdeSignals.SetPatientEyeNarrowSignal.Config(
						fastToggle: new Yes(),
						rightOrLeft: new AbcdeSignals.SetPatientEyeNarrowSignal.Config.Right(),
						toggle: rightEyeIsNarrow ? new Yes() : new No()
					)
				);

				// turn off pupil narrowing delay
				await UniTask.Delay(TimeSpan.FromSeconds(1.5f));

				// turn off pupil narrowing
				Signals.Get<AbcdeSignals.SetPatientEyeNarrowSignal>().Dispatch(
					new AbcdeSignals.SetPatientEyeNarrowSignal.Config(
						fastToggle: new No(),
						rightOrLeft: new AbcdeSignals.SetPatientEyeNarrowSignal.Config.Right(),
						toggle: new No()
					)
				);

				// turn off spotlight
				spotlight.gameObject.SetActive(false);

				// move camera back
				{
					float timeElapsed = 0f;
					const float duration = 1.5f;
					while (timeElapsed < duration)
					{
						timeElapsed += Time.deltaTime;
						tempCamera.transform.position = Vector3.Lerp(rightEyePosition, prevPosition, timeElapsed / duration);
						tempCamera.transform.rotation = Quaternion.Lerp(rightEyeRotation, prevRotation, timeElapsed / duration);
						await UniTask.Yield();
					}
				}
			}

			// re-enable camera
			cam.enabled = true;
			// Destroying the temporary camera also removes the spotlight. The main camera was
			// re-enabled just before, so rendering carries on.
			Destroy(tempCamera.gameObject);

			root.SetActive(true);

			SetSpeed(prevSpeedIndex);

			UniversalPanelBuilderForCheckUp.BuildCheckUpForPupillaryPhotoreaction(
				_universalPanelViewController,
				checkUp,
				reopenGroupMenu,
				deactivateGroupMenu,
				ScenarioState.CaseMode
			).Forget();
		}

		/// <summary>
		/// Each field is unlocked silently, then the VSM button is switched on without being marked
		/// unvisited. Callers then call ForceUpdate themselves.
		/// </summary>
		protected virtual void UnlockVsmDataFields(params string[] dataFieldNames)
		{
			dataFieldNames.ForEach(dataFieldName =>
			{
				ScenarioState.UnlockVsmDataFieldSilent(dataFieldName);
			});

			vsmButton.Activate(setInteractableNonVisited: false);
		}

		/// <summary>
		/// Must run before any button is used, because every handler reads ScenarioState or
		/// _gradingManager.
		/// </summary>
		public virtual void Launch(ScenarioState state, GradingManager gradingManager)
		{
			ScenarioState = state;
			_gradingManager = gradingManager;

			// The research button is enabled if the research root check-up exists and has
			// children, or if the scenario has any research data requests.
			var researchAllowed =
				ScenarioState.DiagnosticData.ScenarioRuntimeData.CheckUpsById.TryGetValue(Status.GroupResearchesRootCheckUpId, out var researchRootCheckUp) &&
				researchRootCheckUp.Children.Any();

			var researchButtonEnabled =
				researchAllowed ||
				ScenarioState.ScenarioData.ResearchDataRequests.Any();

			researchButton.Toggle(researchButtonEnabled);
			diagnoseButton.Toggle(ScenarioState.ScenarioData.Diagnose.Any());

			_universalPanelViewController.Initialize(state);
			_researchPanelViewController.Initialize(state);
			_vsmViewController.SetDataSource(state.PulseData);
			_dataRequestViewController.Init(state.PulseData, state.ScenarioData.ResearchDataRequests);

			root.SetActive(true);

			// Starting at index 1 runs the simulation at 1x and also dispatches the speed signal.
			SetSpeed(1);

			researchButton.SetVisited(false);
			diagnoseButton.SetVisited(false);
			oxygenButton.SetVisited(false);
			infusionButton.SetVisited(false);
			substanceButton.SetVisited(false);
			manipulationButton.SetVisited(false);
			finishButton.SetVisited(false);
			aButton.SetVisited(false);
			bButton.SetVisited(false);
			cButton.SetVisited(false);
			dButton.SetVisited(false);
			eButton.SetVisited(false);
		}

		/// <summary>
		/// Static; it gets the controller from Awake's closure. The scenario finishes only through
		/// the warning's positive callback, so closing the warning any other way does nothing.
		/// </summary>
		private static void FinishButtonListener(bool isWithDebriefing, AbcdeController controller)
		{
			Signals.Get<ShowWarningSignal>().Dispatch(
				new Warning2Config(
					Core.Books.TextData.Get(isWithDebriefing ? 227 : 387),
					positiveCallback: () =>
					{
						controller.Finish(isWithDebriefing).Forget();
					}
				)
			);
		}

		protected void ExternalCloseUniversalPanelExternal()
		{
			_universalPanelViewController.ExternalClose();
		}

		/// <summary>
		/// Resets speed to index 1 and clears or ends each sub-controller. It then sets the
		/// scenario state to null, so any panel handler that runs afterwards would find no state.
		/// </summary>
		public virtual void Finish()
		{
			root.SetActive(false);
			SetSpeed(1);
			_vsmViewController.Clear();
			DiseaseHistoryPanelViewController.Clear();
			_universalPanelViewController.Terminate();
			_researchPanelViewController.Terminate();
			_researchPanelViewController.Hide();
			_dataRequestViewController.Terminate();

			ScenarioState = null;
			_gradingManager = null;

			vsmButton.Deactivate(setInteractableNonVisited: false);
			diseaseHistoryButton.Deactivate(setInteractableNonVisited: false);
			researchButton.Deactivate(setInteractableNonVisited: false);
			diagnoseButton.Deactivate(setInteractableNonVisited: false);
			oxygenButton.Deactivate(setInteractableNonVisited: false);
			infusionButton.Deactivate(setInteractableNonVisited: false);
			substanceButton.Deactivate(setInteractableNonVisited: false);
			manipulationButton.Deactivate(setInteractableNonVisited: false);
			finishButton.Deactivate(setInteractableNonVisited: false);
		}

		private void OnDestroy()
		{
			// The signal instance comes from the shared Signals registry, so the listener is
			// removed here to stop a destroyed view from being called.
			_setGroupButtonsInteractableSignal?.RemoveListener(OnSetGroupButtonsInteractable);
		}

		/// <summary>
		/// Returns the last value recorded for a data field. Any failure, such as an unknown field
		/// or an empty series, is logged and returned as None, which the callers show as "N/A".
		/// </summary>
		private Opt<double> GetPulseDataCurrentFieldValue(string fieldName)
		{
			try
			{
				return ScenarioState.PulseData.valuesTable[VSMViewController.GetDataFieldIndex(ScenarioState.PulseData, fieldName)].list.Last();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return Opt<double>.None();
			}
		}
	}
}
