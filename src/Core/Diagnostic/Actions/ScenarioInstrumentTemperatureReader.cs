/*
 * Drives the infrared thermometer action of a diagnostic scenario: activating it puts the
 * thermometer model in hand, reads the temperature from the runtime vitals, and shows it in the
 * right data window and on the tablet. The first activation builds the title, an optional image
 * and the value line through the asynchronous GenerateResult, which also writes the tablet entry,
 * marks the UI as generated, shows it and registers the checkup. Later activations call
 * ShowResult, which hides the window when this instrument already owns it and shows it otherwise.
 * Reset destroys the built elements, and Lock and Unlock toggle the button.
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
using Object = UnityEngine.Object;

namespace Core.Diagnostic.Actions
{
	public class ScenarioInstrumentTemperatureReader : ScenarioInstrument
	{
		/// <summary>
		/// A single checkup id; it selects both the image and the checkup registered in
		/// AddToDiseaseHistory.
		/// </summary>
		private readonly List<string> _checkUpIds = new()
		{
			"7770"
		};

		private readonly IpadUniversal _iIpadUniversal;
		private readonly InstrumentButton _instrumentButton;
		private readonly List<GameObject> _iPadUIelements = new();

		private readonly List<GameObject> _panelOnlyTextUIelements = new();

		private readonly DataWindowUniversal _rightWindow;
		private string _infraredThermometerResult;
		private InfraredThermometer _instrument;
		private bool _isLocked;
		private bool _isUIGenerated;
		private bool _isGenerating;
		private UnityEngine.UI.RawImage _rawImage;

		public ScenarioInstrumentTemperatureReader(InstrumentButton instrumentButon,
			DiagnosticController diagnosticController) : base(diagnosticController)
		{
			_instrumentButton = instrumentButon;
			// The lists are still empty here, so Reset only clears the flags and disables the
			// button before the temperature check decides its state.
			Reset();
			_rightWindow = DiagnosticController.GetDataWindowUniversal_Right();
			_iIpadUniversal = DiagnosticController.GetIPadUniversal();

			if (diagnosticController.RuntimeData.Vitals.Temperature.IsCorrect())
			{
				_instrumentButton.Enable();
			}
			else
			{
				_instrumentButton.Disable();
			}
		}

		private void AddToDiseaseHistory()
		{
			// The default checkup is the fallback; it is replaced by the first child of the
			// runtime checkup "7765" child whose id is in _checkUpIds, when such a child exists.
			CheckUpRef checkUp = GetDefaultCheckUps(_checkUpIds).Item1;

			string checkupName = GetDefaultCheckUps(_checkUpIds).Item2.Name;

			DiagnosticController.RuntimeData.CheckUpsById.TryGetValue("7765", out CheckUpRef thumpCheckups);
			if (thumpCheckups != null)
			{
				var thoraxSubCheckup =
					thumpCheckups.Children.FirstOrDefault(x => _checkUpIds.Contains(x.Id));

				if (thoraxSubCheckup != null)
				{
					checkUp = thoraxSubCheckup.Children[0];
				}
			}

			// A null or non-norm checkup maps to Incorrect, and the registration call is made even
			// when checkUp is null.
			PhysicalPointAnswerType answerType = checkUp?.IsNorm ?? false
				? PhysicalPointAnswerType.Correct
				: PhysicalPointAnswerType.Incorrect;

			DiagnosticController.physicalExamController.RegisterVitalCheckUps(checkUp, answerType).Forget();
		}


		private void GenerateOrShowResult()
		{
			if (!DiagnosticController.IsRunning() || DiagnosticController.RuntimeData?.Vitals == null)
			{
				return;
			}

			// A null temperature becomes an empty string, so the window line and the tablet entry
			// get a defined value.
			_infraredThermometerResult = DiagnosticController.RuntimeData.Vitals.Temperature ?? "";
			if (!_isUIGenerated)
			{
				// While a build is awaiting its image, further activations return without effect.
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

		private async UniTaskVoid GenerateResult()
		{
			_panelOnlyTextUIelements.Add(_rightWindow.GenerateTitle(TextData.Get(382)));

			if (DBRef.CheckUpsRef.CheckUpsById.TryGetValue(_checkUpIds[0], out CheckUpRef checkup)
			    && checkup.MediaFile.IsSome(out MediaFileRef mediaFile))
			{
				if ((await DiagnosticController.MediaWarmupService.Get(mediaFile)).IsErr(out var error,
					    out Object value))
				{
					Debug.LogError($"[{nameof(ScenarioInstrumentTemperatureReader)}] " +
					               $"Failed to load image, will show text result. Error: {error}");
				}
				else
				{
					if (_rawImage == null)
					{
						_rawImage = _rightWindow.GenerateEmptyRawImage();
					}

					_panelOnlyTextUIelements.Add(_rawImage.gameObject);
					var texture = (Texture2D)value;
					_rawImage.texture = texture;
					// The width is fixed at 550 and the height follows the texture's aspect; for
					// 800 by 600 the proportion is 1.333 and the height 412.5.
					float proportion = (float) texture.width / texture.height;
					float height = 550 / proportion;
					_rawImage.GetComponent<RectTransform>().sizeDelta = new Vector2(550, height);
				}
			}
			else
			{
				Debug.Log($"[{nameof(ScenarioInstrumentTemperatureReader)}] " +
				          $"No media specified for checkup with id = {_checkUpIds[0]}");
			}

			// The window line shows the bare temperature, while the tablet entry prefixes it with
			// the same label used for the title.
			_panelOnlyTextUIelements.Add(_rightWindow.GenerateText(_infraredThermometerResult));

			GenerateIPadUI();
			// The flag is raised before ShowResult, so any later activation takes the ShowResult
			// branch of GenerateOrShowResult.
			_isUIGenerated = true;
			_isGenerating = false;
			ShowResult();
			AddToDiseaseHistory();
		}

		private void ShowResult()
		{
			// Toggle: a repeated activation while this instrument's window is open hides it
			// instead of showing it again.
			if (_rightWindow.IsVisible && _rightWindow.LastSender == this)
			{
				_rightWindow.DeactivateAllElementsInRoot();
				_rightWindow.SetVisibility(false, this);
				return;
			}

			_rightWindow.LastSender = this;

			DiagnosticController.HideHistoryB();
			ShowPanelTextUI();
			// Passes the same temperature text that the window line shows.
			DiagnosticController.RevealTemperatureIndicator(_infraredThermometerResult);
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
				_instrument = Object.FindFirstObjectByType<InfraredThermometer>();
			}

			if (_instrument != null)
			{
				_instrument.AttachToHands();
			}

			DiagnosticController.physicalExamController.StopAudio();
			_instrumentButton.SetVisitedState(true);
			// Unchooses every other marked, non-null instrument button, so only this one stays
			// chosen.
			foreach (InstrumentButton instrumentButton in DiagnosticController.GetAllInstrumentButtons())
			{
				if (instrumentButton != null)
				{
					if (instrumentButton.IsMarked() && instrumentButton != _instrumentButton)
					{
						instrumentButton.SetChoosen(false);
					}
				}
			}

			GenerateOrShowResult();
			Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);
		}

		private void GenerateIPadUI()
		{
			GameObject ipadPiece = _iIpadUniversal.GenerateText(
				TextData.Get(382) + " " + _infraredThermometerResult,
				"CommonInfo", false);

			_iPadUIelements.Add(ipadPiece);
		}

		private void ShowPanelTextUI()
		{
			_rightWindow.DeactivateAllElementsInRoot();

			foreach (GameObject panelItem in _panelOnlyTextUIelements)
			{
				if (panelItem != null)
				{
					panelItem.SetActive(true);
				}
			}

			// Hides the window's left, right and register buttons, so only the reading and its
			// image appear.
			_rightWindow.SetVisibilityLeftButton(false);
			_rightWindow.SetVisibilityRightButton(false);
			_rightWindow.SetVisibilityRegisterVisualExButton(false);

			_rightWindow.SetTopPanelStatus(true);
			_rightWindow.SetVisibility(true, this);
		}

		private void HidePanelTextUI()
		{
			_rightWindow.SetTopPanelStatus(false);
			_rightWindow.SetVisibility(false, this);
			foreach (GameObject gameObjectToInactive in _panelOnlyTextUIelements)
			{
				if (gameObjectToInactive != null)
				{
					gameObjectToInactive.SetActive(false);
				}
			}
		}

		public override UniTask Deactivate()
		{
			HidePanelTextUI();

			return UniTask.CompletedTask;
		}

		private void Disable()
		{
			_instrumentButton.Disable();
		}

		private void Reset()
		{
			_isLocked = false;
			_isUIGenerated = false;
			// Destroys every element built for the window and tablet before both lists are
			// cleared.
			foreach (GameObject panelOnlyTextUIelement in _panelOnlyTextUIelements)
			{
				if (panelOnlyTextUIelement != null)
				{
					Object.Destroy(panelOnlyTextUIelement);
				}
			}

			foreach (GameObject iPadUIelement in _iPadUIelements)
			{
				if (iPadUIelement != null)
				{
					Object.Destroy(iPadUIelement);
				}
			}

			_panelOnlyTextUIelements.Clear();
			_iPadUIelements.Clear();
			Disable();
		}

		public override void Lock()
		{
			// Locks only an enabled button, and Unlock acts only after a Lock, so a button
			// disabled for a missing temperature stays disabled.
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
