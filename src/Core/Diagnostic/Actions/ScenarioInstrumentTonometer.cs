/*
 * Drives the tonometer step of a diagnostic scenario: activating it puts the tonometer in hand,
 * clears the choice on other marked instrument buttons, and shows the patient's pressure value in
 * the right data window. The first activation builds the window content asynchronously (a title,
 * an optional check-up image and the value text) plus an iPad text entry, then shows it and
 * registers the vital check-up. Later activations reuse the built elements and only toggle the
 * window. The _isUIGenerated and _isGenerating flags track that one-time build, and Lock and
 * Unlock switch the button without overriding a disabled state set at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic;
using Core.Diagnostic.InteractableAssets;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Core.Diagnostic.Actions
{
	using Signals = Supyrb.Signals;

	public class ScenarioInstrumentTonometer : ScenarioInstrument
	{
		/// <summary>
		/// Id list passed to GetDefaultCheckUps and matched against child ids in
		/// AddToDiseaseHistory.
		/// </summary>
		private readonly List<string> _checkUpIds = new List<string> { "7766" };
		private readonly IpadUniversal _iIpadUniversal;
		private readonly InstrumentButton _instrumentButton;
		private readonly List<GameObject> _iPadUIelements = new List<GameObject>();
		/// <summary>
		/// Elements this instrument adds to the right window; they are switched on together when
		/// shown, switched off when hidden, and destroyed by Reset.
		/// </summary>
		private readonly List<GameObject> _panelOnlyTextUIelements = new List<GameObject>();
		private readonly DataWindowUniversal _rightWindow;
		private Tonometer _instrument;
		private RawImage _rawImage;
		private string _result;
		private bool _isLocked;
		private bool _isUIGenerated;
		private bool _isGenerating;

		public ScenarioInstrumentTonometer(InstrumentButton instrumentButton, DiagnosticController diagnosticController) : base(diagnosticController)
		{
			_instrumentButton = instrumentButton;
			// Reset clears any generated elements and disables the button, so the pressure check
			// below alone decides the starting button state.
			Reset();
			_rightWindow = DiagnosticController.GetDataWindowUniversal_Right();
			_iIpadUniversal = DiagnosticController.GetIPadUniversal();
			if (diagnosticController.RuntimeData.Vitals.Pressure.IsCorrect())
			{
				_instrumentButton.Enable();
			}
			else
			{
				_instrumentButton.Disable(true);
			}
		}

		public override void Activate()
		{
			if (!DiagnosticController.IsRunning()) return;
			DiagnosticController.assets.ReturnItemInHands();

			// The found tonometer is cached, so the scene search runs again only while none has
			// been found.
			if (_instrument == null) _instrument = Object.FindFirstObjectByType<Tonometer>();
			if (_instrument != null) _instrument.AttachToHands();

			DiagnosticController.physicalExamController.StopAudio();

			List<InstrumentButton> buttons = DiagnosticController.GetAllInstrumentButtons();
			_instrumentButton.SetVisitedState(true);

			// Only buttons that are marked, other than this one, lose their chosen state, so this
			// instrument stays the single selection.
			foreach (var btnInstr in buttons
				.Where(btnInstr => btnInstr != null)
				.Where(btnInstr => btnInstr.IsMarked() && btnInstr != _instrumentButton))
			{
				btnInstr.SetChoosen(false);
			}

			GenerateOrShowResult();
			Signals.Get<ToggleCursorSignal>().Dispatch(true);
		}

		private void GenerateOrShowResult()
		{
			if (!DiagnosticController.IsRunning() || DiagnosticController.RuntimeData?.Vitals == null) return;

			_result = DiagnosticController.RuntimeData.Vitals.Pressure ?? "";
			// With an empty pressure value nothing is built or shown, and the build flags stay
			// unset, so a later activation tries again.
			if (_result.IsNullOrEmpty()) return;

			if (!_isUIGenerated)
			{
				if (_isGenerating)
				{
					return;
				}

				_isGenerating = true;
				GenerateResult();
			}
			else
			{
				ShowResult();
			}
		}

		private void GenerateResult()
		{
			InitializeResults().Forget();
		}

		private async UniTaskVoid InitializeResults()
		{
			_panelOnlyTextUIelements.Add(_rightWindow.GenerateTitle(TextData.Get(383)));

			// The image is optional: a missing check-up, missing media or a failed load all fall
			// through to a text-only result with the title and value.
			if (DBRef.CheckUpsRef.CheckUpsById.TryGetValue("7766", out CheckUpRef checkUpRef) && checkUpRef.MediaFile.IsSome(out MediaFileRef imageMediaFileRef))
			{
				var loadTask = await DiagnosticController.MediaWarmupService.Get(imageMediaFileRef);
				if (loadTask.IsErr(out var error, out var obj))
				{
					Debug.LogError($"[{nameof(ScenarioInstrumentTonometer)}] Failed to load image, will show text result. Error: {error}");
				}
				else
				{
					if (_rawImage == null) _rawImage = _rightWindow.GenerateEmptyRawImage();
					_panelOnlyTextUIelements.Add(_rawImage.gameObject);
					var texture = (Texture2D)obj;
					_rawImage.texture = texture;
					// Width is fixed at 550 and height follows the texture's ratio; a 1100x825
					// texture gives a ratio of about 1.333 and a 550 by 412.5 image.
					float aspectRatio = (float)texture.width / texture.height;
					int neededWidth = 550;
					_rawImage.GetComponent<RectTransform>().sizeDelta = new Vector2(neededWidth, neededWidth / aspectRatio);
				}
			}
			else
			{
				Debug.Log($"[{nameof(ScenarioInstrumentTonometer)}] No media specified for checkup with id = {"7766"}");
			}

			_panelOnlyTextUIelements.Add(_rightWindow.GenerateText(_result ?? ""));
			GenerateIPadUI();
			// The flag is set only after the await finishes; _isGenerating keeps activating again
			// while the image is loading from starting a second generation.
			_isUIGenerated = true;
			_isGenerating = false;
			ShowResult();
			AddToDiseaseHistory();
		}

		private void ShowResult()
		{
			DiagnosticController.HideHistoryB();
			ShowPanelTextUI();
			// The pressure indicator is revealed on every call, even when ShowPanelTextUI has just
			// closed the window.
			DiagnosticController.RevealPressureIndicator(_result);
		}

		private void GenerateIPadUI()
		{
			var ui = _iIpadUniversal.GenerateText($"{TextData.Get(383)} {_result}", "CommonInfo", false);
			_iPadUIelements.Add(ui);
		}

		private void ShowPanelTextUI()
		{
			// Acts as a toggle: if this instrument already owns the visible window, a repeat
			// activation hides it instead of showing it again.
			if (_rightWindow.IsVisible && _rightWindow.LastSender == this)
			{
				_rightWindow.DeactivateAllElementsInRoot();
				_rightWindow.SetVisibility(false, this);
				return;
			}

			_rightWindow.LastSender = this;
			_rightWindow.DeactivateAllElementsInRoot();

			foreach (var ui in _panelOnlyTextUIelements)
			{
				if (ui != null)
				{
					ui.SetActive(true);
				}
			}

			_rightWindow.SetVisibilityLeftButton(false);
			_rightWindow.SetVisibilityRightButton(false);
			_rightWindow.SetVisibilityRegisterVisualExButton(false);
			_rightWindow.SetTopPanelStatus(true);
			_rightWindow.SetVisibility(true, this);
		}

		private void AddToDiseaseHistory()
		{
			// Starts from the default check-up for the ids; if runtime data holds check-up 7765
			// with a child whose id is in the list, that child's first child replaces it.
			var checkUp = GetDefaultCheckUps(_checkUpIds, -1).Item1;

			if (DiagnosticController.RuntimeData.CheckUpsById.TryGetValue("7765", out CheckUpRef checkUpRef))
			{
				var item = checkUpRef.Children.FirstOrDefault(x => _checkUpIds.Contains(x.Id));
				if (item != null) checkUp = item.Children[0];
			}

			// Only an explicit IsNorm of true counts as normal; a null check-up is registered as
			// pathology.
			var answerType = checkUp?.IsNorm == true ? PhysicalPointAnswerType.Normal : PhysicalPointAnswerType.Pathology;
			DiagnosticController.physicalExamController.RegisterVitalCheckUps(checkUp, answerType, true).Forget();
		}

		private void HidePanelTextUI()
		{
			_rightWindow.SetTopPanelStatus(false);
			_rightWindow.SetVisibility(false, this);

			foreach (var item in _panelOnlyTextUIelements.Where(item => item != null))
			{
				item.SetActive(false);
			}
		}

		public override UniTask Deactivate()
		{
			HidePanelTextUI();
			return UniTask.CompletedTask;
		}

		private void Disable()
		{
			_instrumentButton.Disable(true);
		}

		/// <summary>
		/// Destroys generated elements so the next activation rebuilds them; _isGenerating is left
		/// as it is.
		/// </summary>
		private void Reset()
		{
			_isLocked = false;
			_isUIGenerated = false;

			foreach (var item in _panelOnlyTextUIelements)
			{
				if (item != null) Object.Destroy(item);
			}

			foreach (var item in _iPadUIelements)
			{
				Object.Destroy(item);
			}

			_panelOnlyTextUIelements.Clear();
			_iPadUIelements.Clear();

			Disable();
		}

		public override void Lock()
		{
			// Does nothing when the button is already disabled, so a button disabled at
			// construction is never enabled later by Unlock.
			if (_isLocked || !_instrumentButton.IsEnabled) return;
			_instrumentButton.Disable(false);
			_isLocked = true;
		}

		public override void Unlock()
		{
			// Only undoes a lock that this instance set itself.
			if (!_isLocked) return;
			_instrumentButton.Enable();
			_isLocked = false;
		}
	}
}
