/*
 * Drives the pulse oximeter action of a diagnostic scenario: activating it puts the oximeter model
 * in hand, reads the pulse, saturation and breath values from the runtime vitals, and shows them
 * in the right data window and as tablet entries. The first activation builds the window elements
 * asynchronously through GenerateResult, which then shows them and registers the related checkups.
 * Later activations go straight to ShowResult, which hides the window when this instrument already
 * owns it. _isGenerating and _isUIGenerated keep building to a single run, Reset destroys what was
 * built, and Lock and Unlock disable and re-enable the button without touching the generated UI.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic.Actions;
using Core.Diagnostic.InteractableAssets;
using Core.Diagnostic.ScenarioUI.Components.DataWindowUniversal;
using Core.Diagnostic.ScenarioUI.Components.IpadUniversal;
using Core.Diagnostic.ScenarioUI.Components.PanelInstruments;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Core.Diagnostic.Actions
{
	public class ScenarioInstrumentPulseOximeter : ScenarioInstrument
	{
		/// <summary>
		/// The three checkup ids handled here; AddToDiseaseHistory walks all of them in order,
		/// while only the entry at index 1 supplies the image shown in the window.
		/// </summary>
		private readonly List<string> _checkUpIds = new()
		{
			"7774",
			"7768",
			"7772"
		};

		private readonly IpadUniversal _iIpadUniversal;
		private readonly InstrumentButton _instrumentButton;
		/// <summary>
		/// Entries written to the tablet; filled once by GenerateIPadUI and destroyed by Reset.
		/// </summary>
		private readonly List<GameObject> _iPadUIelements = new();
		/// <summary>
		/// Every element this instrument placed in the right window (title, optional image, value
		/// lines); ShowPanelTextUI and HidePanelTextUI switch them on and off together.
		/// </summary>
		private readonly List<GameObject> _panelOnlyTextUIelements = new();
		private readonly DataWindowUniversal _rightWindow;
		private PulseOximeter _instrument;
		private UnityEngine.UI.RawImage _rawImage;

		private bool _isLocked;
		private bool _isUIGenerated;
		/// <summary>
		/// Set while GenerateResult is awaiting the image, so a repeated activation in that span
		/// does not start a second build; _isUIGenerated is raised later, in ShowResult.
		/// </summary>
		private bool _isGenerating;
		private string _pulseCheck = "";
		private string _respiratory = "";
		private string _saturation = "";

		public ScenarioInstrumentPulseOximeter(InstrumentButton instrumentButton, DiagnosticController diagnosticController) :
			base(diagnosticController)
		{
			_instrumentButton = instrumentButton;
			// Runs before the window and tablet references are assigned; the lists are still empty
			// here, so it only clears the flags and disables the button, which the vitals check
			// below may enable again.
			Reset();
			_rightWindow = DiagnosticController.GetDataWindowUniversal_Right();
			_iIpadUniversal = DiagnosticController.GetIPadUniversal();

			LegacyVitals vitals = diagnosticController.RuntimeData.Vitals;
			// The button is usable only when all three vitals pass IsCorrect, so a case missing
			// any one of them leaves the oximeter unavailable.
			if (vitals.Pulse.IsCorrect()
			    && vitals.Breath.IsCorrect()
			    && vitals.Saturation.IsCorrect())
			{
				_instrumentButton.Enable();
			}
			else
			{
				_instrumentButton.Disable();
			}
		}

		public override void Activate()
		{
			if (!DiagnosticController.IsRunning())
			{
				return;
			}

			DiagnosticController.assets.ReturnItemInHands();
			if (_instrument == null)
			{
				// The scene model is looked up once and cached; if none exists the action still
				// runs and only the attach step is skipped.
				_instrument = Object.FindFirstObjectByType<PulseOximeter>();
			}

			if (_instrument != null)
			{
				_instrument.AttachToHands();
			}

			DiagnosticController.physicalExamController.StopAudio();
			_instrumentButton.SetVisitedState(true);
			// Clears the chosen mark from every other marked, non-null instrument button, so only
			// this one stays highlighted.
			foreach (InstrumentButton instrumentButton in DiagnosticController
				         .GetAllInstrumentButtons().Where(instrumentButton => instrumentButton != null)
				         .Where(instrumentButton =>
					         instrumentButton.IsMarked() && instrumentButton != _instrumentButton))
			{
				instrumentButton.SetChoosen(false);
			}

			GenerateOrShowResult();
			Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
		}

		private void GenerateOrShowResult()
		{
			if (!DiagnosticController.IsRunning() || DiagnosticController.RuntimeData?.Vitals == null)
			{
				return;
			}

			LegacyVitals vitals = DiagnosticController.RuntimeData.Vitals;

			// The vitals are re-read on every activation, but once the UI exists only the
			// indicators use the new values; the window text keeps what the first build wrote.
			_pulseCheck = vitals.Pulse;
			_saturation = vitals.Saturation;
			_respiratory = vitals.Breath;
			if (!_isUIGenerated)
			{
				// A build is in flight, so this activation returns without showing or hiding
				// anything.
				if (_isGenerating)
				{
					return;
				}

				_isGenerating = true;
				GenerateResult().Forget();
			}
			else
			{
				ShowResult();
			}
		}

		/// <summary>
		/// Runs once per generated state: builds the title, the optional image and the value lines,
		/// then shows them and records the checkups. It is fire-and-forget; activating again
		/// before the image load completes starts no second generation.
		/// </summary>
		private async UniTaskVoid GenerateResult()
		{
			string hr = TextData.Get(385);
			string saturation = TextData.Get(386);
			string title = hr + ", " + saturation;

			bool hasRespiratory = _respiratory.IsCorrect();
			string rr = TextData.Get(407);
			if (hasRespiratory)
			{
				title += ", " + rr;
			}

			_panelOnlyTextUIelements.Add(_rightWindow.GenerateTitle(title));

			// Only the checkup at index 1 is asked for media; a missing checkup or media file
			// falls through to a log message and a text-only panel.
			if (DBRef.CheckUpsRef.CheckUpsById.TryGetValue(_checkUpIds[1], out CheckUpRef checkup)
			    && checkup.MediaFile.IsSome(out MediaFileRef mediaFile))
			{
				if ((await DiagnosticController.MediaWarmupService.Get(mediaFile))
				    .IsErr(out var error, out Object value))
				{
					Debug.LogError($"[{nameof(ScenarioInstrumentPulseOximeter)}] " +
					               $"Failed to load image, will show text result. Error: {error}");
				}
				else
				{
					// The raw image is created once and reused; its texture and size are replaced
					// on each build.
					if (_rawImage == null)
					{
						_rawImage = _rightWindow.GenerateEmptyRawImage();
					}

					_panelOnlyTextUIelements.Add(_rawImage.gameObject);
					var texture = (Texture2D)value;
					_rawImage.texture = texture;
					// The width is fixed at 550 and the height keeps the texture's aspect: a 1100
					// by 825 texture gives a proportion of 1.333 and a height of 412.5.
					float proportion = (float)texture.width / texture.height;
					float height = 550 / proportion;
					_rawImage.GetComponent<RectTransform>().sizeDelta = new Vector2(550, height);
				}
			}
			else
			{
				Debug.Log($"[{nameof(ScenarioInstrumentPulseOximeter)}] " +
				          $"No media specified for checkup with id = {_checkUpIds[1]}");
			}

			_panelOnlyTextUIelements.Add(_rightWindow.GenerateText(hr + ": " + _pulseCheck));
			_panelOnlyTextUIelements.Add(_rightWindow.GenerateText(saturation + ": " + _saturation));
			if (hasRespiratory)
			{
				_panelOnlyTextUIelements.Add(_rightWindow.GenerateText(rr + ": " + _respiratory));
			}

			// Cleared before ShowResult, so the next activation sees a finished build rather than
			// one in flight.
			_isGenerating = false;
			ShowResult();
			AddToDiseaseHistory();
		}

		private void ShowResult()
		{
			// Acts as a toggle: if this instrument already has the window open, a second
			// activation hides it and returns, and a third shows it again.
			if (_rightWindow.IsVisible && _rightWindow.LastSender == this)
			{
				_rightWindow.DeactivateAllElementsInRoot();
				_rightWindow.SetVisibility(false, this);
				return;
			}

			// Recording the sender here is what lets the next call recognise its own open window.
			_rightWindow.LastSender = this;

			// GenerateIPadUI runs only on the first non-toggle show, so the tablet keeps a single
			// set of entries.
			if (!_isUIGenerated)
			{
				GenerateIPadUI();
			}

			_isUIGenerated = true;

			DiagnosticController.HideHistoryB();
			ShowPanelTextUI();
			// The heart rate and saturation indicators are always revealed; the breath indicator
			// only for a non-blank respiratory value.
			DiagnosticController.RevealHeartRateIndicator();
			DiagnosticController.RevealspO2Indicator();
			if (!string.IsNullOrEmpty(_respiratory) && !string.IsNullOrWhiteSpace(_respiratory))
			{
				DiagnosticController.RevealbreathIndicator();
			}
		}

		private void GenerateIPadUI()
		{
			GameObject ipadPiece = _iIpadUniversal.GenerateText(
				TextData.Get(385) + " " + _pulseCheck,
				"CommonInfo", false);

			_iPadUIelements.Add(ipadPiece);

			ipadPiece = _iIpadUniversal.GenerateText(
				TextData.Get(386) + " " + _saturation,
				"CommonInfo", false);

			_iPadUIelements.Add(ipadPiece);

			if (string.IsNullOrEmpty(_respiratory) || string.IsNullOrWhiteSpace(_respiratory))
			{
				return;
			}

			ipadPiece = _iIpadUniversal.GenerateText(
				TextData.Get(407) + " " + _respiratory,
				"CommonInfo", false);

			_iPadUIelements.Add(ipadPiece);
		}

		private void ShowPanelTextUI()
		{
			// Hides whatever any instrument left in the shared window root before activating this
			// instrument's elements; destroyed elements are skipped by the null check.
			_rightWindow.DeactivateAllElementsInRoot();

			foreach (GameObject panelOnlyTextUIelement in _panelOnlyTextUIelements)
			{
				if (panelOnlyTextUIelement != null)
				{
					panelOnlyTextUIelement.SetActive(true);
				}
			}

			_rightWindow.DeactivateAllExamButtons();
			_rightWindow.SetTopPanelStatus(true);
			_rightWindow.SetVisibility(true, this);
		}

		public void HidePanelTextUI()
		{
			_rightWindow.SetTopPanelStatus(false);
			_rightWindow.SetVisibility(false, this);
			foreach (GameObject panelOnlyTextUIelement in _panelOnlyTextUIelements)
			{
				if (panelOnlyTextUIelement != null)
				{
					panelOnlyTextUIelement.SetActive(false);
				}
			}
		}

		public override UniTask Deactivate()
		{
			// Hides synchronously, so the returned task is already complete.
			HidePanelTextUI();

			return UniTask.CompletedTask;
		}

		private void Disable()
		{
			_instrumentButton.Disable();
		}

		private void AddToDiseaseHistory()
		{
			// For each id, the default checkup and its IsNorm (false when absent) are the
			// fallback, overridden when the runtime data holds a checkup "7765" whose children
			// include that id.
			for (int i = 0; i < _checkUpIds.Count; i++)
			{
				var mainData = GetDefaultCheckUps(_checkUpIds, i);
				CheckUpRef checkUp = mainData.Item1;
				bool isMainCheckupSuccessful = checkUp?.IsNorm ?? false;

				DiagnosticController.RuntimeData.CheckUpsById.TryGetValue("7765", out CheckUpRef thumpCheckups);
				if (thumpCheckups != null)
				{
					var thoraxSubCheckup = thumpCheckups.Children.FirstOrDefault(x => x.Id == _checkUpIds[i]);

					if (thoraxSubCheckup != null)
					{
						// A matching child with children of its own supplies its first child; a
						// matching child without children clears checkUp, so nothing is registered
						// for this id.
						if (thoraxSubCheckup.Children.Any())
						{
							checkUp = thoraxSubCheckup.Children.First();
							isMainCheckupSuccessful = checkUp.IsNorm;
						}
						else
						{
							checkUp = null;
							isMainCheckupSuccessful = false;
						}
					}
				}

				if (checkUp != null)
				{
					// IsNorm maps to Correct and anything else to Incorrect; the registration is
					// fire-and-forget.
					var answerType = isMainCheckupSuccessful
						? PhysicalPointAnswerType.Correct
						: PhysicalPointAnswerType.Incorrect;

					DiagnosticController.physicalExamController.RegisterVitalCheckUps(checkUp, answerType)
						.Forget();
				}
			}
		}

		private void Reset()
		{
			_isLocked = false;
			_isUIGenerated = false;
			// Destroys every element built for the window and tablet, then empties the lists so a
			// new build starts from nothing.
			if (_panelOnlyTextUIelements.Any())
			{
				foreach (GameObject panelOnlyTextUIelement in _panelOnlyTextUIelements)
				{
					if (panelOnlyTextUIelement != null)
					{
						Object.Destroy(panelOnlyTextUIelement);
					}
				}

				_panelOnlyTextUIelements.Clear();
			}

			if (_iPadUIelements.Any())
			{
				foreach (GameObject iPadUIelement in _iPadUIelements)
				{
					if (iPadUIelement != null)
					{
						Object.Destroy(iPadUIelement);
					}
				}

				_iPadUIelements.Clear();
			}

			Disable();
		}

		public override void Lock()
		{
			// Locks only an enabled button, so Unlock never enables a button that was disabled for
			// missing vitals.
			if (_isLocked || !_instrumentButton.IsEnabled)
			{
				return;
			}

			_instrumentButton.Disable(false);
			_isLocked = true;
		}

		public override void Unlock()
		{
			if (!_isLocked)
			{
				return;
			}

			_instrumentButton.Enable();
			_isLocked = false;
		}
	}
}
