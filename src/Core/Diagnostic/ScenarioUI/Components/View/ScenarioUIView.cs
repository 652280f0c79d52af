/*
 * Drives the on-screen interface of a diagnostic scenario: the step buttons along the bottom, the
 * instrument buttons on the left, the history and vitals windows, the vitals indicators and an
 * optional AI chat panel. Awake and Start hook into the sibling DiagnosticController and the
 * buttons, and the canvas stays hidden until the controller raises its init event. OnScenarioInit
 * then rebuilds the stage and instrument objects and re-shows the canvas, and the finish event
 * resets and hides everything again. LockUI and UnlockUI share the IsBlocked flag and the stage
 * and instrument collections. The AI chat mode decides whether the three dialog step buttons open
 * the classic stage panels or the chat panel with an orbit camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.CorrectnessIndicator;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Characters.Patient;
using Core.Diagnostic.Data.AiChat;
using Core.Diagnostic.ScenarioUI.Components.FullScreenTable;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.VitalSignsMonitor;
using Core.Signals;
using TMPro;
using UnityEngine;
using Zenject;
using UnityEngine.Serialization;
using Core.Common;
using Core.Books;
using Core.Assets;
using Core.Diagnostic.ScenarioUI.Components.AiChat;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.General;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Diagnostic.ScenarioUI.Components.PanelOnlyButtons;
using Core.Diagnostic.ScenarioUI.Components.PanelScenarioSteps;
using Core.PlayerManager;
using Core.Skin;
using Core.SpeechKit;
using JetBrains.Annotations;
using UnityEngine.UI;
using Supyrb;

namespace Core.Diagnostic.ScenarioUI.Components.View
{
	public class ScenarioUIView : MonoBehaviour
	{
		public GameObject canvas;

		public VitalSignsMonitor.VitalSignsMonitor ipad;
		public FullScreenTable.FullScreenTable table;
		public InstrumentalScreenTable instrumentalScreenTable;
		[FormerlySerializedAs("iIpadUniversal")]
		public IpadUniversal.IpadUniversal iPadUniversalWindow;
		public AiChatPanel aiChatPanel;
		/// <summary>
		/// True while the Begin, DialogMain and Ending step buttons are wired to the AI chat panel.
		/// ToggleAiChatCounterButtons stores the inverse of its argument here, and LockUI and
		/// UnlockUI then leave the dialog stages and buttons alone.
		/// </summary>
		private bool _aiChatEnabled;
		/// <summary>
		/// Owns the pending camera switch. SetOrbitCamera and SetFreeCamera cancel it and replace
		/// it, so a switch that is still in its delay is dropped in favour of the newest request.
		/// </summary>
		private CancellationTokenSource _changeCameraCts;

		[Inject]
		private ICorrectnessIndicator _correctnessIndicator;

		[Inject]
		private Language _language;
		
		[Inject]
		private Speaker _speaker;

		[Inject]
		private IBlackout _blackout;

		[Inject]
		private IPlayerManager _playerManager;

		[Inject]
		private AssetRegistry _assetRegistry;

		[Header("Top buttons")]
		public ButtonUI2022 btn_Home;

		public ButtonUI2022 btn_Prev;
		public ButtonUI2022 btn_Pause;
		public ButtonUI2022 btn_Next;

		public ButtonUI2022 btn_FinishScenario;


		public ScenarioStageBegin Stage1Begin;
		public ScenarioStageDialogMainPanel Stage2DialogMain;
		public ScenarioStageAsepsis Stage3Asepsis;
		public ScenarioStageCommands Stage4Commands;
		public ScenarioStageLabResearch Step5LabResearch;
		public ScenarioStageInstrumentalResearch Step6InstrumentalResearch;
		public ScenarioStageDiagnosis Step7Diagnosis;
		public ScenarioStageTreatment Step9Treatment;
		public ScenarioStageEnding Step10Ending;
		/// <summary>
		/// Filled by InitStepButtons on each scenario init. Until then it is null, which LockUI and
		/// UnlockUI check for.
		/// </summary>
		private ScenarioStage[] _allStages;

		[Header("Bottom buttons (Steps)")]
		public List<ScenarioStageButton> ScenarioStepButtons;

		[Header("Left buttons (Instruments)")]
		public List<InstrumentButton> InstrumentsButtons;

		private ScenarioInstrumentWeightScale _instrumentWeightScale;
		private ScenarioInstrumentTemperatureReader _instrumentTemperaturereader;
		private ScenarioInstrumentTonometer _instrumentTonometer;

		public ScenarioInstrumentVisualInspection InstrumentVisualInspection { get; private set; }
		public ScenarioInstrumentPalpation InstrumentPalpation { get; private set; }
		public ScenarioInstrumentAuscultation InstrumentAuscultation { get; private set; }
		public ScenarioInstrumentPercussion InstrumentPercussion { get; private set; }
		private ScenarioInstrumentPulseOximeter _instrumentPulseoximeter;
		private ScenarioInstrumentGlucometer _instrumentGlucometer;
		private ScenarioInstrumentOtoscope _instrumentOtoscope;
		private ScenarioInstrumentOphthalmoscope _instrumentOphthalmoscope;

		[Header("Right buttons")]
		public ButtonUI2022 btn_VitalSign;

		public ButtonUI2022 btn_HistoryB;

		[Header("Data Window (Universal)")]
		public DataWindowUniversal.DataWindowUniversal dataWindowUniversal_Left;

		public DataWindowUniversal.DataWindowUniversal dataWindowUniversal_Right;
		public SystemsWindow systemsWindow;


		[Header("Panel only buttons")]
		public PanelButtons panelButtons_Left;


		/// <summary>
		/// The history window entries built by GenerateCommonInfo, kept so the next scenario init
		/// can destroy them before building new ones.
		/// </summary>
		private readonly List<GameObject> _iPadUIElements = new List<GameObject>();

		/// <summary>
		/// Rebuilt by InitScenarioInstruments. Instruments removed by DeactivateNotExistsExams drop
		/// out of this list, so LockUI and UnlockUI no longer touch them and they stay locked for
		/// the rest of the scenario.
		/// </summary>
		private List<ScenarioInstrument> _allInstruments;


		[Header("Vitals indicators")]
		public GameObject heartRateIndicator;

		public GameObject breathIndicator;
		public GameObject spO2Indicator;
		public GameObject pressureIndicator;
		public GameObject temperatureIndicator;

        [SerializeField] private Sprite _pauseOnSprite;
        [SerializeField] private Sprite _pauseOffSprite;

		public GameObject ScenarioStageRoot;

		public Button btn_UpTools;
		public Button btn_DownTools;
		public RectTransform ScrollT_Tools;

		/// <summary>
		/// Wires the right-hand buttons. The vitals button is optional and is skipped when
		/// unassigned, but the history button and the history window's close button must be
		/// assigned.
		/// </summary>
		private void ViewAwake()
		{
			if (btn_VitalSign != null)
			{
				btn_VitalSign.OnPress += ShowVitalsIpad;
				btn_VitalSign.OnFocusLost += HideVitalsIpad;
			}

			btn_HistoryB.OnPress += ShowIPadWindow;
			btn_HistoryB.OnFocusLost += HideIpadTextWindow;
			iPadUniversalWindow.closeButton.onClick.AddListener(HideIpadTextWindow);
            if (btn_UpTools != null) btn_UpTools.onClick.AddListener(ScrollUpTools);
            if (btn_DownTools != null) btn_DownTools.onClick.AddListener(ScrollDownTools);
		}

		/// <summary>
		/// Moves the tools strip by a fixed 60 units on y and resets x to 0. For example, an
		/// anchored y of 120 becomes 60 here and 180 in ScrollDownTools. No bounds are applied, so
		/// repeated presses keep moving the strip.
		/// </summary>
		private void ScrollUpTools()
		{
            Vector2 cur = ScrollT_Tools.anchoredPosition;
            ScrollT_Tools.anchoredPosition = new Vector3(0, cur.y - 60, 0);
		}
        
		private void ScrollDownTools()
		{
            Vector2 cur = ScrollT_Tools.anchoredPosition;
            ScrollT_Tools.anchoredPosition = new Vector3(0, cur.y + 60, 0);
		}

		/// <summary>
		/// Pressing the vitals button toggles the monitor, so a second press hides it. Losing focus
		/// only hides it.
		/// </summary>
		private void ShowVitalsIpad()
		{
			ipad.gameObject.SetActive(!ipad.gameObject.activeSelf);
		}

		private void HideVitalsIpad()
		{
			if (ipad.gameObject.activeSelf)
				ipad.gameObject.SetActive(false);
		}

		/// <summary>
		/// If the history window is already open, a press clears the button's chosen state instead
		/// of closing the window.
		/// </summary>
		private void ShowIPadWindow()
		{
			if (!iPadUniversalWindow.IsVisible)
			{
				iPadUniversalWindow.SetVisible(true);
			}
			else
			{
				btn_HistoryB.ResetChoosenStatus();
			}
		}

		private void HideIpadTextWindow()
		{
			btn_HistoryB.ResetChoosenStatus();
			if (iPadUniversalWindow.IsVisible)
				iPadUniversalWindow.SetVisible(false);
		}

		/// <summary>
		/// Looks up each step button by its stage type with First, so the list must hold a button
		/// for all nine step types or this throws.
		/// </summary>
		private void SetButtonStepsTitle()
		{
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Begin)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(360));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.DialogMain)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(361));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Asepsis)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(362));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Commands)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(363));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.LabResearch)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(364));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.InstrumentalResearch)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(365));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Diagnosis)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(147));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Treatment)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(155));
			ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Ending)
				.GetComponent<ButtonUI2022>().SetTitle(TextData.Get(366));

			btn_HistoryB.SetTitle(TextData.Get(433));
		}

		
		private void SetVisibleStageRootPanel(bool val)
		{
			ScenarioStageRoot.SetActive(val);
		}

		/// <summary>
		/// Prev, Pause and Next are enabled only when ResetDevToolsStatus passes the controller's
		/// learning mode flag.
		/// </summary>
		private void SetDevToolsStatus(bool status)
		{
			if (status)
			{
				btn_Prev.Enable();
				btn_Pause.Enable();
				btn_Next.Enable();
			}
			else
			{
				btn_Prev.Disable(true);
				btn_Pause.Disable(true);
				btn_Next.Disable(true);
			}
		}

		/// <summary>
		/// Set by LockUI and cleared by UnlockUI and UnlockResetUI. LockUI returns early while it
		/// is set, so nested locks do not lock twice.
		/// </summary>
		public bool IsBlocked { get; private set; }

		private DiagnosticController _diagnosticController;
		private ConnectionSignal _connectionSignal;

		/// <summary>
		/// Hooks the connection signal and the controller's init and finish events, along with the
		/// AI chat panel events when that panel is assigned. OnDestroy removes all of these except
		/// the controller events.
		/// </summary>
		private void Awake()
		{
			Supyrb.Signals.Get(out _connectionSignal);
			_connectionSignal.AddListener(OnConnection);
			_diagnosticController = GetComponent<DiagnosticController>();
			_diagnosticController.OnScenarioInit += OnScenarioInit;
			_diagnosticController.OnStartFinishScenario += OnFinishScenario;

			if (aiChatPanel != null)
			{
				aiChatPanel.OnCommandExecuted += SetOrbitCamera;
				aiChatPanel.OnRequestToDisable += DisableAiChatPanelUntilScenarioFinish;
				aiChatPanel.OnPatientSpeech += OnAiChatPanelPatientSpeech;
			}

			ViewAwake();
		}

		/// <summary>
		/// Keeps the interface locked while the patient speaks an AI chat reply. Any exception is
		/// logged rather than rethrown, and the finally block makes sure UnlockUI runs whether the
		/// speech completes or fails.
		/// </summary>
		private async UniTask OnAiChatPanelPatientSpeech(LlmTtsDialog dialog)
		{
			LockUI();
			try
			{
				PatientController patientController = _diagnosticController.assets.patientController;
				patientController.SetSkipDialogModeEnabled(false);
				await patientController.PatientAiSpeech(dialog);
			}
			catch (Exception e)
			{
				Debug.LogError("[AiChatPanel] Error PlayPatientSpeech: " + e.Message);
			}
			finally
			{
				UnlockUI();
			}
		}

		private void OnDestroy()
		{
			if (aiChatPanel != null)
			{
				aiChatPanel.OnCommandExecuted -= SetOrbitCamera;
				aiChatPanel.OnRequestToDisable -= DisableAiChatPanelUntilScenarioFinish;
				aiChatPanel.OnPatientSpeech -= OnAiChatPanelPatientSpeech;
			}

			_changeCameraCts?.Cancel();
			
			_connectionSignal?.RemoveListener(OnConnection);
		}
		
		/// <summary>
		/// Records whether the AI chat panel initialised successfully for the current scenario.
		/// Connection changes only switch modes while this is true, and a disable request from the
		/// panel clears it until the next init.
		/// </summary>
		private bool _aiChatWasEnabled;
		
		/// <summary>
		/// Switches the dialog buttons by connection state: a lost connection falls back to the
		/// classic stage panels, and a restored one returns to AI chat mode. Nothing happens when
		/// no scenario is running or when the chat never initialised.
		/// </summary>
		private void OnConnection(bool connected)
		{
			if (!_diagnosticController.IsRunning()) return;
			if (!_aiChatWasEnabled) return;

			ToggleAiChatCounterButtons(!connected);
		}

		/// <summary>
		/// Keys are ignored while the canvas is hidden or while the chat input has focus, so typing
		/// in the chat cannot trigger these shortcuts.
		/// </summary>
		private void Update()
		{
			if (!canvas.activeSelf)
				return;

			if (aiChatPanel != null && aiChatPanel.IsInputFocused) return;

			if (Application.isEditor)
			{
				// Editor only: passing the current flag flips the mode. When AI mode is on, the
				// call receives true and switches to the classic panels, and the reverse also
				// holds.
				if (Input.GetKeyDown(KeyCode.P))
				{
					ToggleAiChatCounterButtons(_aiChatEnabled);
				}
			}
			
			if (Input.GetKeyDown(KeyCode.Q))
			{
				btn_HistoryB.Press();
			}
		}

		/// <summary>
		/// Hides the canvas until the first scenario init and subscribes every instrument and step
		/// button. ToggleAiChatCounterButtons later replaces the handlers of the three dialog step
		/// buttons.
		/// </summary>
		private void Start()
		{
			SetCanvasStatus(false);
			foreach (var ib in InstrumentsButtons)
			{
				ib.OnPress += InstrumentButtonPressed;
				ib.OnFocusLost += InstrumentButtonFocusLost;
			}

			foreach (var ssb in ScenarioStepButtons)
			{
				ssb.OnPress += StepButtonPressed;
				ssb.OnFocusLost += StepButtonFocusLost;
			}
		}

		public List<InstrumentButton> GetAllInstrumentButtons()
		{
			return InstrumentsButtons;
		}

		/// <summary>
		/// Maps each given exam ID to one physical examination instrument, then locks that
		/// instrument and removes it from the instrument list. Unknown IDs are ignored, and
		/// repeated IDs do no harm. This must run after InitScenarioInstruments, because that
		/// method rebuilds the list and creates the instruments anew.
		/// </summary>
		public void DeactivateNotExistsExams(List<string> examsIDs)
		{
			foreach (var examID in examsIDs)
			{
				switch (examID)
				{
					case "5849":
						if (InstrumentAuscultation != null)
						{
							InstrumentAuscultation.Lock();
							_allInstruments.Remove(InstrumentAuscultation);
						}

						break;
					case "5787":
						if (InstrumentPalpation != null)
						{
							InstrumentPalpation.Lock();
							_allInstruments.Remove(InstrumentPalpation);
						}

						break;
					case "6067":
						if (InstrumentPercussion != null)
						{
							InstrumentPercussion.Lock();
							_allInstruments.Remove(InstrumentPercussion);
						}

						break;
					case "5831":
						if (InstrumentVisualInspection != null)
						{
							InstrumentVisualInspection.Lock();
							_allInstruments.Remove(InstrumentVisualInspection);
						}

						break;
				}
			}
		}

		/// <summary>
		/// In dialog-only mode the scale button can be hidden but never shown.
		/// </summary>
		public void SetWeightScaleStatus(bool status)
		{
			if (_diagnosticController.IsDialogOnlyMode && status) return;
			var button = InstrumentsButtons.FirstOrDefault(x => x.GetInstrumentType() == InstrumentType.WeightScale);
			if (button != null) button.gameObject.SetActive(status);
		}
		
		private void DisablePause()
		{
			_diagnosticController.DisablePause();
		}

		/// <summary>
		/// A status of true restores the classic stage handlers on Begin, DialogMain and Ending. A
		/// status of false first closes any open stage panel for those buttons, then routes them to
		/// the chat panel. RemoveAllListeners runs first so that the handlers added here do not
		/// stack on top of the ones added in Start or by earlier calls.
		/// </summary>
		private void ToggleAiChatCounterButtons(bool status)
		{
			_aiChatEnabled = !status;
			ScenarioStepButtons
				.Where(s => s._scenarioStep is ScenarioStep.Begin or ScenarioStep.Ending
					or ScenarioStep.DialogMain)
				.ForEach(
					s =>
					{
						s.Unpress();
						s.RemoveAllListeners();
						if (status)
						{
							s.OnPress += StepButtonPressed;
							s.OnFocusLost += StepButtonFocusLost;
						}
						else
						{
							StepButtonFocusLost(s._scenarioStep);
							s.OnPress += OnStepButtonPressAiMode;
							s.OnFocusLost += OnStepButtonFocusLostWithAi;
						}
					});
		}

		private void OnStepButtonPressAiMode(ScenarioStep _) => OnStepButtonPressAiModeAsync().Forget();

		/// <summary>
		/// If the patient was last placed at the weight scale point, a blackout covers the move
		/// back to centre. Its signals are passed on so the blackout lifts only after the camera
		/// switch completes. Otherwise a null is passed, and ChangeCameraType then shows its own
		/// blackout.
		/// </summary>
		private async UniTaskVoid OnStepButtonPressAiModeAsync()
		{
			BlackoutSignals signals = null;
			if (_diagnosticController.assets.patientController.LastActionPoint == PatientActionPoint.WeightScalePoint)
			{
				signals = await _blackout.ShowAndGetHideTask();
				await _diagnosticController.View.Stage4Commands.MovePatientInCenter();
			}
			
			aiChatPanel.SetVisible(true);
			SetOrbitCamera(signals);
		}

		private void OnStepButtonFocusLostWithAi(ScenarioStep _)
		{
			aiChatPanel.SetVisible(false);
			SetFreeCamera();
		}

		/// <summary>
		/// The order matters here. Stages are built before TryInitAiChatPanel, because the mode
		/// toggle can call StepButtonFocusLost, which uses them. Instruments are built before
		/// UnlockResetUI, because that method iterates them. Old history entries are destroyed
		/// before new ones are generated. The canvas is shown only after everything is reset.
		/// </summary>
		private void OnScenarioInit(DiagnosticInitPayload initPayload)
		{
			iPadUniversalWindow.Reset();

			SetButtonStepsTitle();
			table.Reset();
			instrumentalScreenTable.Reset();
			dataWindowUniversal_Left.Reset();
			dataWindowUniversal_Right.Reset();

			InitTopLeftButtons();
			InitStepButtons();
			TryInitAiChatPanel(initPayload);
			
			InitScenarioInstruments();
			_diagnosticController.visualExamController.InitPanel();
			_diagnosticController.AbdPalpationController.InitPanel();
			UnlockResetUI();

			RemoveCommonInfo();
			GenerateCommonInfo();
			HideAllIndicators();
			_diagnosticController.scrollHintController.SetText(string.Empty);
			_diagnosticController.scrollHintController.SetActivePanel(false);
			_diagnosticController.assets.patientController.SetSkipDialogModeEnabled(false);
			ResetDevToolsStatus();
			HideHistoryB();
			_diagnosticController.physicalExamController.OnTextureLoad = null;
			SetCanvasStatus(true);
			iPadUniversalWindow.SetTitle(TextData.Get(68));
			ToggleDialogOnlyModeButtons();
		}

		/// <summary>
		/// In dialog-only mode, hides the vitals button, five step buttons and the instruments. The
		/// instruments are hidden as a whole panel when the object five levels above the first
		/// instrument button has a name containing Panel_Instruments, and one button at a time
		/// otherwise. InstrumentsButtons must not be empty.
		/// </summary>
		private void ToggleDialogOnlyModeButtons()
		{
			var show = !_diagnosticController.IsDialogOnlyMode;
			if (btn_VitalSign)
				btn_VitalSign.gameObject.SetActive(show);
			var allowedBtns = new List<ScenarioStep>
				{ ScenarioStep.Asepsis, ScenarioStep.Commands, ScenarioStep.LabResearch, ScenarioStep.InstrumentalResearch, ScenarioStep.Treatment };
			ScenarioStepButtons.Where(b => allowedBtns.Contains(b._scenarioStep))
				.ForEach(b => b.gameObject.SetActive(show));
			var go = InstrumentsButtons.First().transform.parent.parent.parent.parent.parent.gameObject;
			if (go.name.Contains("Panel_Instruments"))
				go.SetActive(show);
			else
				InstrumentsButtons.ForEach(ib => ib.gameObject.SetActive(show));
		}

		private void OnFinishScenario()
		{
			_allStages.ForEach(s => s.Reset());
			SetCanvasStatus(false);
			DisablePause();
			_changeCameraCts?.Cancel();
			if (aiChatPanel != null)
			{
				aiChatPanel.Finish();
			}
		}

		/// <summary>
		/// Leaves the chat disabled when the language package failed to process, when the session
		/// marks the network as unstable (missing means stable), or when the panel's own Init
		/// returns an error. The voice is chosen for either the patient alone or the
		/// child-and-mother pairing, together with the current language. The panel then always
		/// starts hidden, and the dialog buttons enter AI mode only on success.
		/// </summary>
		private void TryInitAiChatPanel(DiagnosticInitPayload initPayload)
		{
			if (aiChatPanel == null) return;

			if (initPayload.LanguagePackageProcessRes.IsErr(out var languagePackageProcessError))
			{
				_aiChatWasEnabled = false;
				Debug.Log($"[AiChatPanel] Unable to init: {languagePackageProcessError}");
			}
			else
			{
				if (!SessionData.Get(SessionData.Key.NetworkStability, defaultValue: true))
				{
					_aiChatWasEnabled = false;
					Debug.Log("[AiChatPanel] Unable to init: network is unstable");
				}
				else
				{
					var characterType = initPayload.IsPatientWithParent
						? CharacterType.ChildAndMother
						: CharacterType.Patient;
					var characterGender = _speaker.GetCharacterTypeGender(characterType);
					var tableVoice = Speaker.GetVoiceConfigFromLanguage(characterType, characterGender, _language.CurrentLanguage);

					_aiChatWasEnabled = !aiChatPanel
						.Init(
							new ReportCheckTableExecutor(_speaker, _diagnosticController),
							new PatientActionExecutor(_blackout, _diagnosticController),
							_diagnosticController.checkTableController.CurrentStatusCheckTable,
							_diagnosticController.RuntimeData,
							tableVoice,
							initPayload.OlympiadMode
						)
						.IsErr(out var aiChatError);
					if (!_aiChatWasEnabled)
					{
						Debug.Log($"[AiChatPanel] Unable to init: {aiChatError}");
					}
				}
			}
			
			aiChatPanel.SetVisible(false);
			ToggleAiChatCounterButtons(!_aiChatWasEnabled);
		}

		private void ResetDevToolsStatus()
		{
			SetDevToolsStatus(_diagnosticController.IsLearningMode);
		}

		/// <summary>
		/// Destroys from a copy of the list, so the list is not modified while it is being walked,
		/// and then clears it.
		/// </summary>
		private void RemoveCommonInfo()
		{
			foreach (var go in _iPadUIElements.ToArray())
			{
				Destroy(go);
			}

			_iPadUIElements.Clear();
		}

		/// <summary>
		/// The briefing section appears only when the selector data carries a briefing. Each
		/// section is a title, a single-space spacer line and its text, tagged with the group name
		/// passed to the window.
		/// </summary>
		private void GenerateCommonInfo()
		{
			var patient = _diagnosticController.RuntimeData.Patient;
			var iPadUniversal = iPadUniversalWindow;

			if (_diagnosticController.SelectorData.Briefing.IsSome(out var briefingText))
			{
				_iPadUIElements.Add(iPadUniversal.GenerateTitle(TextData.Get(449), "Briefing"));
				_iPadUIElements.Add(iPadUniversal.GenerateText(" ", "Briefing", false));
				_iPadUIElements.Add(iPadUniversal.GenerateText(briefingText, "Briefing", false));
			}

			_iPadUIElements.Add(iPadUniversal.GenerateTitle(TextData.Get(69), "CommonInfo"));
			_iPadUIElements.Add(iPadUniversal.GenerateText(" ", "CommonInfo", false));
			_iPadUIElements.Add(
				iPadUniversal.GenerateText(TextData.Get(70) + ": " + patient.FullName, "CommonInfo", false));
			_iPadUIElements.Add(iPadUniversal.GenerateText(
				TextData.Get(71) + ": " + patient.Age + " " + TextData.Get(62),
				"CommonInfo", false));
		}

		public void SetCanvasStatus(bool status)
		{
			canvas.SetActive(status);
		}

		/// <summary>
		/// Disables each step button and clears its visited mark, then creates a new stage object
		/// for each step type. Each stage is bound to the button found by First, so a missing step
		/// type throws.
		/// </summary>
		private void InitStepButtons()
		{
			foreach (var b in ScenarioStepButtons)
			{
				b.Disable();
				b.ResetVisited();
			}

			_instrumentWeightScale = new ScenarioInstrumentWeightScale(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.WeightScale),
				_blackout,
				_diagnosticController);
			Stage1Begin = new ScenarioStageBegin(
				ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Begin), _correctnessIndicator, _speaker,
				_diagnosticController);
			Stage2DialogMain = new ScenarioStageDialogMainPanel(
				ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.DialogMain), _speaker,
				_diagnosticController);
			Stage3Asepsis = new ScenarioStageAsepsis(
				ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Asepsis), _diagnosticController,
				_playerManager);
			Stage4Commands = new ScenarioStageCommands(
				ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Commands),
				_blackout, _diagnosticController);
			Step5LabResearch =
				new ScenarioStageLabResearch(ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.LabResearch),
					_diagnosticController);
			Step6InstrumentalResearch = new ScenarioStageInstrumentalResearch(
				ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.InstrumentalResearch),
				_diagnosticController, _speaker);
			Step7Diagnosis =
				new ScenarioStageDiagnosis(ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Diagnosis),
					_diagnosticController);
			Step9Treatment =
				new ScenarioStageTreatment(ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Treatment),
					_diagnosticController);
			Step10Ending =
				new ScenarioStageEnding(ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Ending),
					_blackout,
					_diagnosticController);

			_allStages = new ScenarioStage[]
			{
				Stage1Begin,
				Stage2DialogMain,
				Stage3Asepsis,
				Stage4Commands,
				Step5LabResearch,
				Step6InstrumentalResearch,
				Step7Diagnosis,
				Step9Treatment,
				Step10Ending
			};
		}

		/// <summary>
		/// A null blackout means ChangeCameraType shows its own blackout if the switch proceeds.
		/// </summary>
		private void SetOrbitCamera(BlackoutSignals blackoutSignals)
		{
			_changeCameraCts?.Cancel();
			_changeCameraCts = new CancellationTokenSource();

			ChangeCameraType(ChangePlayerManagerCameraType.Type.Orbit, blackoutSignals, _changeCameraCts.Token)
				.Forget();
		}

		/// <summary>
		/// Returns the dialog buttons to the classic panels, and clearing the flag stops
		/// OnConnection from re-enabling the chat until the next scenario init.
		/// </summary>
		private void DisableAiChatPanelUntilScenarioFinish()
		{
			ToggleAiChatCounterButtons(true);
			_aiChatWasEnabled = false;
		}

		private void SetFreeCamera()
		{
			_changeCameraCts?.Cancel();
			_changeCameraCts = new CancellationTokenSource();

			ChangeCameraType(ChangePlayerManagerCameraType.Type.Free, null, _changeCameraCts.Token)
				.Forget();
		}

		/// <summary>
		/// Waits 100 ms of scaled time, and a cancellation during that wait ends the switch before
		/// any blackout is shown. The switch is skipped, and any given blackout is released at
		/// once, for non-adult patients, in table mode, and for a switch to the free camera during
		/// a physical exam. Otherwise a blackout covers the switch. An orbit request during an exam
		/// stops after the blackout, but the finally block still points the camera at the patient's
		/// face and releases the blackout.
		/// </summary>
		private async UniTask ChangeCameraType(ChangePlayerManagerCameraType.Type type,
			[CanBeNull] BlackoutSignals blackoutSignals, CancellationToken cancellationToken)
		{
			await UniTask.Delay(TimeSpan.FromMilliseconds(100), ignoreTimeScale: false, PlayerLoopTiming.Update,
				cancellationToken);
			bool notInAdult = _diagnosticController.RuntimeData.Patient.AgePeriod.ContactPointCategory !=
			                  ContactPointCategory.Adult;
			bool duringPhisycalExam = _diagnosticController.physicalExamController.ExaminationActive;
			if (notInAdult || (type == ChangePlayerManagerCameraType.Type.Free && duringPhisycalExam) || _diagnosticController.SelectorData.IsTableMode())
			{
				blackoutSignals?.FireOperation();
				return;
			}

			blackoutSignals ??= await _blackout.ShowAndGetHideTask();

			
			var pController = _diagnosticController.assets.patientController;
			try
			{
			if (type == ChangePlayerManagerCameraType.Type.Orbit && duringPhisycalExam)
			{
				return;
			}

			_diagnosticController.physicalExamController.SwitchCamera(type);
			if (!duringPhisycalExam)
			{
				pController.FollowPlayer(
					followBody: true,
					followHead: true,
					targetFromPlayer: null,
					lookAtNose: true);
			}
			}
			finally
			{
				Supyrb.Signals.Get<CameraLookAtPatientFaceSignal>().Dispatch(pController.CurrentPointTransform, pController.GetNoseTransform(), "ChangeCameraType");
				blackoutSignals.FireOperation();
			}
		}
		
		/// <summary>
		/// True when any of the Begin, DialogMain or Ending step buttons is currently chosen.
		/// </summary>
		public bool IsOneOfTalkWindowIsActive()
		{
			return ScenarioStepButtons.Where(
				b => b._scenarioStep is ScenarioStep.Begin or ScenarioStep.DialogMain
					or ScenarioStep.Ending
			).Any(
				b => b.GetButtonUi().IsChosen
			);
		}

		/// <summary>
		/// The three dialog steps also switch to the orbit camera. Every case first unpresses all
		/// other step buttons, so only one stage panel is open at a time.
		/// </summary>
		private void StepButtonPressed(ScenarioStep step)
		{
			if (step is ScenarioStep.Begin or ScenarioStep.DialogMain or ScenarioStep.Ending)
			{
				SetOrbitCamera(null);
			}

			switch (step)
			{
				case ScenarioStep.Begin:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Stage1Begin.SetVisible(true);
					break;
				case ScenarioStep.DialogMain:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Stage2DialogMain.SetVisible(true);
					break;
				case ScenarioStep.Asepsis:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Stage3Asepsis.SetVisible(true);
					break;
				case ScenarioStep.Commands:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Stage4Commands.SetVisible(true);
					break;
				case ScenarioStep.LabResearch:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Step5LabResearch.SetVisible(true);
					break;
				case ScenarioStep.InstrumentalResearch:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Step6InstrumentalResearch.SetVisible(true);
					break;
				case ScenarioStep.Diagnosis:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Step7Diagnosis.SetVisible(true);
					break;
				case ScenarioStep.Treatment:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Step9Treatment.SetVisible(true);
					break;
				case ScenarioStep.Ending:
					ScenarioStepButtons.Where(x => x.GetStageType() != step).ForEach(x => { x.Unpress(); });
					Step10Ending.SetVisible(true);
					break;
			}
		}

		/// <summary>
		/// Unlike the press handler, an unknown step here throws.
		/// </summary>
		private void StepButtonFocusLost(ScenarioStep step)
		{
			if (step is ScenarioStep.Begin or ScenarioStep.DialogMain or ScenarioStep.Ending)
			{
				SetFreeCamera();
			}

			switch (step)
			{
				case ScenarioStep.Begin:
					Stage1Begin.SetVisible(false);
					break;
				case ScenarioStep.DialogMain:
					Stage2DialogMain.SetVisible(false);
					break;
				case ScenarioStep.Asepsis:
					Stage3Asepsis.SetVisible(false);
					break;
				case ScenarioStep.Commands:
					Stage4Commands.SetVisible(false);
					break;
				case ScenarioStep.LabResearch:
					Step5LabResearch.SetVisible(false);
					break;
				case ScenarioStep.InstrumentalResearch:
					Step6InstrumentalResearch.SetVisible(false);
					break;
				case ScenarioStep.Diagnosis:
					Step7Diagnosis.SetVisible(false);
					break;
				case ScenarioStep.Treatment:
					Step9Treatment.SetVisible(false);
					break;
				case ScenarioStep.Ending:
					Step10Ending.SetVisible(false);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(step), step, null);
			}
		}

		/// <summary>
		/// Presses only an unpressed button, so repeated calls do not toggle the Commands stage
		/// closed.
		/// </summary>
		public void PressCommandsButtonExternal()
		{
			var btn = ScenarioStepButtons.First(x => x.GetStageType() == ScenarioStep.Commands).GetButtonUi();
			if (btn.IsUnpressed())
				btn.Press();
		}

		/// <summary>
		/// Rebuilds every instrument from its button. A button missing for any instrument type
		/// makes First throw. The four physical examination instruments are reset before they are
		/// replaced, and the order of the final list matches the fields above.
		/// </summary>
		private void InitScenarioInstruments()
		{
			foreach (var ib in InstrumentsButtons)
			{
				ib.Disable();
				ib.SetVisitedState(false);
			}

			_instrumentWeightScale = new ScenarioInstrumentWeightScale(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.WeightScale),
				_blackout,
				_diagnosticController);
			_instrumentTemperaturereader = new ScenarioInstrumentTemperatureReader(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Temperaturereader),
				_diagnosticController);
			_instrumentTonometer =
				new ScenarioInstrumentTonometer(
					InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Tonometer),
					_diagnosticController);

			InstrumentVisualInspection?.Reset();
			InstrumentVisualInspection = new ScenarioInstrumentVisualInspection(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.VisualInspection),
				_diagnosticController, _assetRegistry);

			InstrumentPalpation?.Reset();
			InstrumentPalpation = new ScenarioInstrumentPalpation(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Palpation),
				_diagnosticController);

			InstrumentAuscultation?.Reset();
			InstrumentAuscultation = new ScenarioInstrumentAuscultation(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Auscultation),
				_diagnosticController, _assetRegistry);

			InstrumentPercussion?.Reset();
			InstrumentPercussion = new ScenarioInstrumentPercussion(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Percussion),
				_diagnosticController);

			_instrumentPulseoximeter = new ScenarioInstrumentPulseOximeter(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Pulseoximeter),
				_diagnosticController);
			_instrumentGlucometer = new ScenarioInstrumentGlucometer(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Glucometer),
				_diagnosticController);
			_instrumentOphthalmoscope = new ScenarioInstrumentOphthalmoscope(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Ophthalmoscope),
				_diagnosticController);
			_instrumentOtoscope = new ScenarioInstrumentOtoscope(
				InstrumentsButtons.First(x => x.GetInstrumentType() == InstrumentType.Otoscope),
				_diagnosticController);

			_allInstruments = new List<ScenarioInstrument>
			{
				_instrumentWeightScale,
				_instrumentTemperaturereader,
				_instrumentTonometer,
				InstrumentVisualInspection,
				InstrumentPalpation,
				InstrumentAuscultation,
				InstrumentPercussion,
				_instrumentPulseoximeter,
				_instrumentGlucometer,
				_instrumentOphthalmoscope,
				_instrumentOtoscope
			};
		}

		/// <summary>
		/// Drops every handler on the physical exam controller's checkup callbacks. The weight
		/// scale and the four physical examinations call this before they activate, so checkup info
		/// no longer reaches the instrument that was used before.
		/// </summary>
		public void ResetPhysicalExamSubscribers()
		{
			_diagnosticController.physicalExamController.OnSetCheckupInfo = null;
			_diagnosticController.physicalExamController.OnSetChoiceCheckupInfo = null;
		}

		private void InstrumentButtonPressed(InstrumentType type)
		{
			switch (type)
			{
				// MARK: InstrumentType.WeightScale
				case InstrumentType.WeightScale:
					ResetPhysicalExamSubscribers();
					_instrumentWeightScale.Activate();
					break;
				// MARK: InstrumentType.Tonometer
				case InstrumentType.Tonometer:
					_instrumentTonometer.Activate();
					break;
				// MARK: InstrumentType.Temperaturereader
				case InstrumentType.Temperaturereader:
					_instrumentTemperaturereader.Activate();
					break;
				// MARK: InstrumentType.Pulseoximeter
				case InstrumentType.Pulseoximeter:
					_instrumentPulseoximeter.Activate();
					break;
				// MARK: InstrumentType.Otoscope
				case InstrumentType.Otoscope:
					_instrumentOtoscope.Activate();
					break;
				// MARK: InstrumentType.Ophthalmoscope
				case InstrumentType.Ophthalmoscope:
					_instrumentOphthalmoscope.Activate();
					break;
				// MARK: InstrumentType.Glucometer
				case InstrumentType.Glucometer:
					_instrumentGlucometer.Activate();
					break;
				// MARK: InstrumentType.VisualInspection
				case InstrumentType.VisualInspection:
					ResetPhysicalExamSubscribers();
					InstrumentVisualInspection.Activate();
					break;
				// MARK: InstrumentType.Palpation
				case InstrumentType.Palpation:
					ResetPhysicalExamSubscribers();
					InstrumentPalpation.Activate();
					break;
				// MARK: InstrumentType.Auscultation
				case InstrumentType.Auscultation:
					ResetPhysicalExamSubscribers();
					InstrumentAuscultation.Activate();
					break;
				// MARK: InstrumentType.Percussion
				case InstrumentType.Percussion:
					ResetPhysicalExamSubscribers();
					InstrumentPercussion.Activate();
					break;
			}
		}

		/// <summary>
		/// Device instruments deactivate asynchronously and are not awaited. The physical
		/// examinations only have their examination status switched off.
		/// </summary>
		private void InstrumentButtonFocusLost(InstrumentType type)
		{
			switch (type)
			{
				// MARK: InstrumentType.WeightScale
				case InstrumentType.WeightScale:
					_instrumentWeightScale.Deactivate().Forget();
					break;
				// MARK: InstrumentType.Tonometer
				case InstrumentType.Tonometer:
					_instrumentTonometer.Deactivate().Forget();
					break;
				// MARK: InstrumentType.Temperaturereader
				case InstrumentType.Temperaturereader:
					_instrumentTemperaturereader.Deactivate().Forget();
					break;
				// MARK: InstrumentType.Pulseoximeter
				case InstrumentType.Pulseoximeter:
					_instrumentPulseoximeter.Deactivate().Forget();
					break;
				// MARK: InstrumentType.Otoscope
				case InstrumentType.Otoscope:
					_instrumentOtoscope.Deactivate().Forget();
					break;
				// MARK: InstrumentType.Ophthalmoscope
				case InstrumentType.Ophthalmoscope:
					_instrumentOphthalmoscope.Deactivate().Forget();
					break;
				// MARK: InstrumentType.Glucometer
				case InstrumentType.Glucometer:
					_instrumentGlucometer.Deactivate().Forget();
					break;
				// MARK: InstrumentType.VisualInspection
				case InstrumentType.VisualInspection:
					InstrumentVisualInspection.SetExaminationStatus(false);
					break;

				// MARK: InstrumentType.Palpation
				case InstrumentType.Palpation:
					InstrumentPalpation.SetExaminationStatus(false);
					break;
				// MARK: InstrumentType.Auscultation
				case InstrumentType.Auscultation:
					InstrumentAuscultation.SetExaminationStatus(false);
					break;
				// MARK: InstrumentType.Percussion
				case InstrumentType.Percussion:
					InstrumentPercussion.SetExaminationStatus(false);
					break;
			}
		}

		/// <summary>
		/// Assigns the handlers rather than adding them, so each scenario init replaces the
		/// previous closures instead of stacking them. Finish passes true to CloseAction and Home
		/// passes false.
		/// </summary>
		private void InitTopLeftButtons()
		{
			btn_FinishScenario.OnPress = () => { _diagnosticController.CloseAction(true); };
			btn_FinishScenario.SetVisitedState(false);
			
			btn_Home.OnPress = () => { _diagnosticController.CloseAction(false); };
			btn_Home.SetVisitedState(false);
		}

		public void SetHomeButtonLockStatus(bool lockStatus)
		{
			btn_Home.SetDisabled(lockStatus);
		}
		
		/// <summary>
		/// IsBlocked is set before the null check on the stages, so a lock taken before the first
		/// init still counts as blocked. In AI chat mode the dialog stages and their three step
		/// buttons stay usable so the chat can continue. The stage root is hidden, and every
		/// instrument left in the list is locked.
		/// </summary>
		public void LockUI()
		{
			if (IsBlocked) return;
			IsBlocked = true;
			if (_allStages is not {Length: > 0}) return;
			foreach (var s in _allStages) {
				if (_aiChatEnabled && s is ScenarioStageBegin or ScenarioStageDialogMainPanel or ScenarioStageDialogComplaint or ScenarioStageDialogAnamnesisDisease or ScenarioStageDialogAnamnesisLife or ScenarioStageEnding) continue;
				s?.Lock();
			}
			SetVisibleStageRootPanel(false);
        
			foreach (var ssb in ScenarioStepButtons)
            {
				if (_aiChatEnabled && ssb._scenarioStep is ScenarioStep.Begin or ScenarioStep.DialogMain or ScenarioStep.Ending) continue;
				ssb.GetButtonUi().SetDisabled(true, false);
			}
			foreach (var i in _allInstruments)
				i?.Lock();
		}

		/// <summary>
		/// Hides the message hint and always clears IsBlocked, even when no stages exist yet. With
		/// stages present, it unlocks them and the instruments, shows the cursor, and then either
		/// re-marks the last examination's button or asks the controller to restore the last
		/// examination state.
		/// </summary>
		public void UnlockUI(bool markPreviousExamination = true)
		{
			_diagnosticController.messageHintController.SetActivePanel(false);
			if (_allStages is {Length: > 0})
			{
				foreach (var s in _allStages)
				{
					if (_aiChatEnabled && s is ScenarioStageBegin or ScenarioStageDialogMainPanel or ScenarioStageDialogComplaint or ScenarioStageDialogAnamnesisDisease or ScenarioStageDialogAnamnesisLife or ScenarioStageEnding) continue;
					s?.Unlock();
				}
				SetVisibleStageRootPanel(true);
				foreach (var i in _allInstruments)
					i?.Unlock();
				Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
				if (markPreviousExamination)
				{
					SetLastBtnExamStatus(true);
				}
				else
				{
					_diagnosticController.ActivateLastExaminationState();
				}
			}

			IsBlocked = false;
		}

		/// <summary>
		/// Finds the button whose instrument type matches the last opened examination. Nothing
		/// happens when there is no such examination or no matching button.
		/// </summary>
		public void SetLastBtnExamStatus(bool status)
		{
			var instrument = _diagnosticController.GetLastOpenedExamination();
			if (instrument == null) return;
			var buttonWithInstrumentType = InstrumentsButtons.FirstOrDefault(x => x._instrumentType == instrument.CurrentInstrumentType);
			if (buttonWithInstrumentType != null)
			{
				buttonWithInstrumentType.SetChoosen(status);
			}
		}

		/// <summary>
		/// Used at scenario init. It clears the block and unlocks instruments without touching
		/// stages, the cursor or the last examination.
		/// </summary>
		private void UnlockResetUI()
		{
			IsBlocked = false;
			SetVisibleStageRootPanel(true);
			foreach (var i in _allInstruments)
				i?.Unlock();
		}

		public void RevealTemperatureIndicator(string text)
		{
			if (!temperatureIndicator.activeInHierarchy)
			{
				temperatureIndicator.SetActive(true);
			}

			temperatureIndicator.GetComponentInChildren<TextMeshProUGUI>().text = text;
		}

		/// <summary>
		/// Splits on a slash: "120/80" sets the first text child to "120" and the second to "80".
		/// Anything after a comma in the second part is cut, so "120/80,5" shows "80". Input that
		/// does not yield exactly two parts shows a fixed placeholder pair. Only the first two text
		/// components found in the hierarchy are written.
		/// </summary>
		public void RevealPressureIndicator(string text)
		{
			var arr = text.Split('/', System.StringSplitOptions.None);
			if (arr.Length != 2) arr = new string[] {"N", "X"};

			if (!pressureIndicator.activeInHierarchy)
			{
				pressureIndicator.SetActive(true);
			}

			int iter = 0;
			foreach (var tmp in pressureIndicator.GetComponentsInChildren<TextMeshProUGUI>())
			{
				if (iter == 0)
				{
					tmp.text = arr[0];
				}
				else if (iter == 1)
				{
					var sp = arr[1].Split(',', System.StringSplitOptions.None);
					if (sp.Length > 1) arr[1] = sp[0];
					tmp.text = arr[1];
					break;
				}

				iter += 1;
			}
		}

		public void RevealHeartRateIndicator()
		{
			if (!heartRateIndicator.activeSelf)
			{
				heartRateIndicator.SetActive(true);
			}

			heartRateIndicator.GetComponentInChildren<TextMeshProUGUI>().text = _diagnosticController.RuntimeData.Vitals.Pulse;
		}

		public void RevealspO2Indicator()
		{
			if (!spO2Indicator.activeSelf)
			{
				spO2Indicator.SetActive(true);
			}
			spO2Indicator.GetComponentInChildren<TextMeshProUGUI>().text = _diagnosticController.RuntimeData.Vitals.Saturation;
		}

		public void RevealbreathIndicator()
		{
			if (!breathIndicator.activeSelf)
			{
				breathIndicator.SetActive(true);
			}

			breathIndicator.GetComponentInChildren<TextMeshProUGUI>().text = _diagnosticController.RuntimeData.Vitals.Breath;
		}

		private void HideAllIndicators()
		{
			if (temperatureIndicator.activeSelf)
			{
				temperatureIndicator.SetActive(false);
			}

			if (pressureIndicator.activeSelf)
			{
				pressureIndicator.SetActive(false);
			}

			if (heartRateIndicator.activeSelf)
			{
				heartRateIndicator.SetActive(false);
			}

			if (spO2Indicator.activeSelf)
			{
				spO2Indicator.SetActive(false);
			}

			if (breathIndicator.activeSelf)
			{
				breathIndicator.SetActive(false);
			}
		}

		public Sprite GetPauseOffSprite()
		{
			return _pauseOnSprite;
		}

		public Sprite GetPauseOnSprite()
		{
			return _pauseOffSprite;
		}


		public void ShowHistoryB()
		{
			if (!iPadUniversalWindow.IsVisible) btn_HistoryB.Press();
		}

		public void HideHistoryB()
		{
			if (iPadUniversalWindow.IsVisible) btn_HistoryB.Unpress();
		}

		/// <summary>
		/// Never returns null: before the first init, or when the list is empty, a new empty list
		/// is returned on each call.
		/// </summary>
		public List<ScenarioInstrument> GetAllInstruments()
		{
			if (_allInstruments.IsNullOrEmpty() == false)
			{
				return _allInstruments;
			}
			else
			{
				return new List<ScenarioInstrument>();
			}
		}

		[SerializeField]
		public Sprite buttonChosenSprite;
		private Sprite _buttonChosenSprite;

		/// <summary>
		/// Repaints the serialized sprite through the reskin manager on first access and caches the
		/// result for later calls.
		/// </summary>
		public Sprite ButtonChosenSprite
		{
			get
			{
				if (_buttonChosenSprite == null)
				{
					_buttonChosenSprite = ReskinManager.RepaintSprite(buttonChosenSprite);
				}

				return _buttonChosenSprite;
			}
		}
	}
}
