/*
 * Connects a TMP input field, a clear button, the input button controller and a speech recognizer
 * taken from the injected provider. Typed or recognized text ends in OnSubmit only if it is
 * non-blank after trimming. The recognizer's loading reports lock or unlock the input, and its
 * results are written into the field and passed to the button. Init must run before recording
 * works, because that is where the recognizer is created and subscribed. Finish clears the button
 * state and stops any recording.
 */
using System;
using System.Text.RegularExpressions;
using Core.Common;
using Core.SpeechRecognition;
using Core.UI.ChatAi.AiChatInputButton;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

#nullable enable
namespace Core.UI.ChatAi
{
	public class AiChatUiView : MonoBehaviour
	{
		public delegate void SubmitHandler(string validInput);
		
		[SerializeField] private TMP_InputField inputField;
		[SerializeField] private Button clearButton;
		[SerializeField] private VolumeDataVisualizer volumeDataVisualizer;
		[SerializeField] private AiChatInputButtonController button;

		[Inject] private readonly Language _language;
		[Inject] private readonly ISpeechRecognizerProvider _speechRecognizerProvider;

		public bool IsVisible { get; private set; }
		
		public bool IsInputFocused => inputField.isFocused;
		
		private ISpeechRecognizer? _speechRecognizer;

		public event SubmitHandler? OnSubmit;
		private event Action? OnSelectInputField;
		private event Action? OnDeselectInputField;
		public event Action? OnTryInput;

		protected virtual void Awake()
		{
			inputField.onSubmit.AddListener(_ => SubmitIfValidInput());
			inputField.onSelect.AddListener(_ => OnSelectInputField?.Invoke());
			inputField.onSelect.AddListener(_ => OnTryInput?.Invoke());
			inputField.onDeselect.AddListener(_ => OnDeselectInputField?.Invoke());
			inputField.onValueChanged.AddListener(InputFieldTextChanged);
			clearButton.onClick.AddListener(ClearInputField);
			clearButton.onClick.AddListener(() => OnTryInput?.Invoke());
			
			// Until Init runs there is no recognizer, so the button's record events have nothing
			// to drive.
			UnlockInputCancelLock();

			button.OnSend += SubmitIfValidInput;
			button.OnSkip += () => OnTryInput?.Invoke();
			button.OnRecordButtonLock += RecordButtonLockRequestHandler;
			button.OnStartRecord += StartRecord;
			button.OnStopRecord += StopRecord;
			button.OnCancelRecord += CancelRecord;
		}

		private void RecordButtonLockRequestHandler(bool locked)
		{
			if (_speechRecognizer == null)
				return;

			_speechRecognizer.SendWhenReady = locked;
		}
		
		public void AddInputSelectDeselectListeners(Action onSelect, Action onDeselect)
		{
			if (onSelect != null)
				OnSelectInputField += onSelect;

			if (onDeselect != null)
				OnDeselectInputField += onDeselect;
		}

		private void SubmitIfValidInput()
		{
			var validInput = inputField.text.Trim();

			// Trim has already removed surrounding whitespace. For example, "  hi " submits "hi",
			// while "   " becomes empty and is cleared without a submit.
			if (string.IsNullOrEmpty(validInput) || string.IsNullOrWhiteSpace(validInput))
			{
				ClearInputField();
				
				return;
			}
			
			OnSubmit?.Invoke(validInput);
		}

		public void SetVisible(bool status)
		{
			gameObject.SetActive(status);
			IsVisible = status;
			// Hands the field's emptiness to the controller, which picks RecordIdle or Send from
			// it.
			button.SetViewStateInputCancelLock(inputField.text.IsNullOrEmpty());
		}

		private void UnlockInput()
		{
			inputField.interactable = true;
			clearButton.interactable = true;
		}

		public void UnlockInputContinueLock()
		{
			UnlockInput();
			button.SetViewStateInputContinueLock();
		}

		private void UnlockInputContinueLockAfterSpeechRecognizerLoading()
		{
			UnlockInput();
			button.SetViewStateInputContinueLockAfterSpeechRecognizerLoading();
		}

		public void UnlockInputCancelLock()
		{
			inputField.interactable = true;
			clearButton.interactable = true;
			button.SetViewStateInputCancelLock(inputField.text.IsNullOrEmpty());
		}

		public void LockInput()
		{
			inputField.interactable = false;
			clearButton.interactable = false;
			button.SetViewStateLoading();
		}

		public void ClearInputField()
		{
			SetInputFieldText(string.Empty);

			// Skipped while input is locked, so the Loading state set by LockInput stays in place.
			if (inputField.interactable)
				button.SetViewStateInputCancelLock();
		}

		private void SetInputFieldText(string text)
		{
			// Setting the text this way does not fire onValueChanged, so InputFieldTextChanged
			// does not run. This method therefore updates the clear button itself.
			inputField.SetTextWithoutNotify(text);
			var showClearButton = !string.IsNullOrEmpty(text);
			clearButton.gameObject.SetActive(showClearButton);
		}

		public void Init(bool useOpenAi = false)
		{
			UnlockInputCancelLock();
			InitSpeechRecognizer(useOpenAi);
			ClearInputField();
		}
		
		public void Finish()
		{
			button.Reset();
			CancelRecord();
		}

		private void InitSpeechRecognizer(bool useOpenAi)
		{
			volumeDataVisualizer.Reset();
			// Cleared first, so every early return below leaves the button using Send instead of
			// record states.
			button.SpeechRecognizerIsActive = false;

			if (_speechRecognizer != null)
			{
				_speechRecognizer.Dispose();
				_speechRecognizer = null;
			}

			if (!_speechRecognizerProvider.GetSpeechRecognizer(useOpenAi).IsSome(out _speechRecognizer))
			{
				Debug.Log($"[AiChatUiView] InitSpeechRecognizer: failed to retrieve speech recognizer");
				
				return;
			}

			// On failure no handlers are attached and SpeechRecognizerIsActive stays false.
			if (_speechRecognizer.Initialize(_language.CurrentLanguage).IsErr(out var error))
			{
				Debug.LogError($"[AiChatPanel] InitSpeechRecognizer: {error}");
				
				return;
			}
			
			_speechRecognizer.OnLoading += OnSpeechRecognizerLoading;
			_speechRecognizer.OnSpeechRecognized += OnSpeechRecognized;
			_speechRecognizer.OnSpeechPartialResult += OnSpeechPartialResult;
			_speechRecognizer.OnVolumeData += OnSpeechRecognizerVolumeData;
			button.SpeechRecognizerIsActive = true;
		}

		/// <summary>
		/// An error result unlocks with the cancel-lock choice. True locks the input and shows
		/// Loading. False unlocks and goes back to the previous record mode.
		/// </summary>
		private void OnSpeechRecognizerLoading(Res<bool> loadingRes)
		{
			if (!loadingRes.IsOk(out var loading))
			{
				UnlockInputCancelLock();
				return;
			}

			if (loading)
			{
				LockInput();
				
				return;
			}
			
			UnlockInputContinueLockAfterSpeechRecognizerLoading();
		}

		private void OnSpeechRecognized(string text)
		{
			// Removes every bracketed segment from the combined text. For example, "hello " plus
			// "[noise] world" gives "hello  world", and Trim only strips the ends.
			var newText = Regex.Replace(inputField.text + text, @"\[[^\]]*\]", "");
			newText = newText.Trim();
			
			// An empty result leaves the field alone unless SendWhenReady is set, but the button
			// is told either way.
			if (newText.IsNullOrEmpty() && !(_speechRecognizer?.SendWhenReady ?? false))
			{
				button.SpeechRecognized(newText);
				
				return;
			}
			
			SetInputFieldText(newText);
			button.SpeechRecognized(newText);
		}

		/// <summary>
		/// Partial results replace the whole field and are not filtered for brackets.
		/// </summary>
		private void OnSpeechPartialResult(string text)
		{
			SetInputFieldText(text);
			button.SpeechRecognized(text);
		}

		private void OnSpeechRecognizerVolumeData(float volume)
		{
			// Volume data is dropped while the visualizer is hidden.
			if (!volumeDataVisualizer.gameObject.activeInHierarchy)
				return;
            
			volumeDataVisualizer.SetVolumeData(volume); 
		}

		private void StartRecord()
		{
			// A new recording starts from an empty field.
			SetInputFieldText(string.Empty);
			_speechRecognizer?.StartRecording();
		}

		private void StopRecord()
		{
			CancelRecord();
			
			if (!inputField.interactable)
				return;
			
			// Re-evaluated only while the field is interactable, so Loading is not overwritten.
			button.SetViewStateInputCancelLock(inputField.text.IsNullOrEmpty());
		}

		private void CancelRecord()
		{
			// Returns early only when a recognizer exists and reports it is not recording.
			if (_speechRecognizer?.Recording == false)
				return;
			
			_speechRecognizer?.StopRecording();
		}

		protected virtual void OnDestroy()
		{
			inputField.onSubmit.RemoveAllListeners();
			inputField.onSelect.RemoveAllListeners();
			inputField.onDeselect.RemoveAllListeners();
			inputField.onValueChanged.RemoveListener(InputFieldTextChanged);
			clearButton.onClick.RemoveAllListeners();
			button.RemoveAllListeners();
			_speechRecognizer?.Dispose();
		}

		/// <summary>
		/// Runs on user edits only. Any text shows the clear button and turns the button to Send.
		/// </summary>
		private void InputFieldTextChanged(string text)
		{
			var showClearButton = !string.IsNullOrEmpty(text);
			clearButton.gameObject.SetActive(showClearButton);
			button.SetViewStateInputCancelLock(!showClearButton);
		}

		public void ShowSkip()
		{
			button.SetViewStateSkip();
		}
	}
}
