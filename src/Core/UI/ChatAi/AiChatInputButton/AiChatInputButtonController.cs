/*
 * Runs the chat input button as a state machine. Each press, release or drag reported by the
 * sibling AiChatInputButtonView goes to the current state object, and any state it returns
 * replaces the current one. The SetViewState methods set states directly, without a transition.
 * The Invoke methods raise the outward events for any code holding the controller. SetState also
 * enters any follow-up state that AfterSet returns, and it remembers whether the locked record
 * state was the latest record state.
 */
using System;
using UnityEngine.EventSystems;

#nullable enable
namespace Core.UI.ChatAi.AiChatInputButton
{
	public class AiChatInputButtonController : UnityEngine.MonoBehaviour
	{
		
		private AiChatInputButtonView? _view;

		/// <summary>
		/// Fetched lazily from the same GameObject. The Unity truth test also fetches it again if
		/// the cached component was destroyed.
		/// </summary>
		private AiChatInputButtonView View
		{
			get
			{
				if (!_view)
					_view = GetComponent<AiChatInputButtonView>();

				return _view;
			}
		}

		private AiChatInputButtonStateBase? _state;
		/// <summary>
		/// Set true on entering RecordLocked and false on entering RecordIdle. Any other state
		/// leaves it as it was.
		/// </summary>
		private bool _lastStateWasRecordLocked;
		/// <summary>
		/// When false, every path that would pick a record state picks the Send state instead.
		/// </summary>
		public bool SpeechRecognizerIsActive { get; set; } = true;

		public event Action? OnSend;
		public event Action? OnSkip;
		public event Action<bool>? OnRecordButtonLock;
		public event Action? OnStartRecord;
		public event Action? OnStopRecord;
		public event Action? OnCancelRecord;

		public void InvokeSend() => OnSend?.Invoke();
		public void InvokeSkip() => OnSkip?.Invoke();
		public void InvokeRecordButtonLock(bool locked) => OnRecordButtonLock?.Invoke(locked);
		public void InvokeStartRecord() => OnStartRecord?.Invoke();
		public void InvokeStopRecord() => OnStopRecord?.Invoke();
		public void InvokeCancelRecord() => OnCancelRecord?.Invoke();

		private void Awake()
		{
			// These handlers do nothing while no state is set.
			View.OnSendButtonPressed += () => SetState(_state?.OnSendButtonPressed());
			View.OnSkipButtonPressed += () => SetState(_state?.OnSkipButtonPressed());
			View.OnRecordButtonPressed += () => SetState(_state?.OnRecordButtonPointerDown());
			View.OnRecordButtonReleased += () => SetState(_state?.OnRecordButtonPointerUp());
			View.OnRecordButtonBeginDrag += e => SetState(_state?.OnRecordButtonBeginDrag(e));
			View.OnRecordButtonDrag += e => SetState(_state?.OnRecordButtonDrag(e));
			View.OnRecordButtonEndDrag += () => SetState(_state?.OnRecordButtonEndDrag());
		}

		public void SpeechRecognized(string text)
		{
			if (_state == null)
				return;

			SetState(_state.OnSpeechRecognized(text));
		}

		public void SetViewStateLoading()
		{
			SetState(new AiChatInputButtonStateLoading(this, View), false);
		}

		public void SetViewStateSkip()
		{
			SetState(new AiChatInputButtonStateSkip(this, View), false);
		}

		/// <summary>
		/// If the last record state was locked, goes to RecordContinueLocked, or to Send when there
		/// is no active recognizer. Otherwise it falls back to the cancel-lock choice with an empty
		/// field assumed.
		/// </summary>
		public void SetViewStateInputContinueLock()
		{
			if (_lastStateWasRecordLocked)
			{
				AiChatInputButtonStateBase nextState;

				if (!SpeechRecognizerIsActive)
					nextState = new AiChatInputButtonStateSend(this, View);
				else
					nextState = new AiChatInputButtonStateRecordContinueLocked(this, View);
				
				SetState(nextState, false);
			}
			else
				SetViewStateInputCancelLock();
		}
		
		/// <summary>
		/// Makes the same choice, except that the locked case enters RecordLocked.
		/// </summary>
		public void SetViewStateInputContinueLockAfterSpeechRecognizerLoading() // loading finished
		{
			if (_lastStateWasRecordLocked)
			{
				AiChatInputButtonStateBase nextState;

				if (!SpeechRecognizerIsActive)
					nextState = new AiChatInputButtonStateSend(this, View);
				else
					nextState = new AiChatInputButtonStateRecordLocked(this, View);
				
				SetState(nextState, false);
			}
			else
				SetViewStateInputCancelLock();
		}

		/// <summary>
		/// RecordIdle needs both an active recognizer and an empty field. For example, an active
		/// recognizer with typed text gives Send.
		/// </summary>
		public void SetViewStateInputCancelLock(bool inputFieldIsEmpty = true)
		{
			var nextState = SpeechRecognizerIsActive && inputFieldIsEmpty
				? new AiChatInputButtonStateRecordIdle(this, View)
				: (AiChatInputButtonStateBase) new AiChatInputButtonStateSend(this, View);
			
			SetState(nextState, false);
		}

		private void SetState(AiChatInputButtonStateBase? state, bool transition = true)
		{
			_state?.OnBeforeExit(transition);
			// A null result from a handler keeps the current state.
			_state = state ?? _state;

			_lastStateWasRecordLocked = _state switch
			{
				AiChatInputButtonStateRecordLocked => true,
				AiChatInputButtonStateRecordIdle => false,
				_ => _lastStateWasRecordLocked
			};

			// The chained state is entered with transition true and may chain again.
			var nextState = _state?.AfterSet();
			
			if (nextState != null)
				SetState(nextState);
		}

		/// <summary>
		/// Clears the state without calling OnBeforeExit. View events and SpeechRecognized then do
		/// nothing until a SetViewState method runs.
		/// </summary>
		public void Reset()
		{
			_state = null;
		}
		
		public void RemoveAllListeners()
		{
			OnSend = null;
			OnSkip = null;
			OnRecordButtonLock = null;
			OnStartRecord = null;
			OnStopRecord = null;
			OnCancelRecord = null;
		}
	}
}
