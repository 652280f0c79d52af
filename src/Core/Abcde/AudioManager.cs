/*
 * Plays spoken briefings, hints and dialogs through a Speaker, and raw audio clips through an
 * AudioSource, while showing the spoken text in scroll panels. Only one item plays at a time.
 * Every play request first cancels the running item's token and waits until _state is back to
 * None, then claims the state and creates a new token. Hints that arrive during a dialog, a clip
 * or, for some requests, a briefing are kept in _nextHint. The deferred hint is replayed when the
 * blocking item ends. Requests arrive as Supyrb signals subscribed in the constructor, and
 * Terminate undoes those subscriptions.
 */
using System;
using System.Threading;
using Core.Common;
using Core.SpeechKit;
using Core.UI;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Supyrb;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Extensions = Core.Common.Extensions;

namespace Core.Abcde
{
    public class AudioManager
    {
        private readonly Speaker _speaker;
        private readonly AudioSource _audioSource;
        private readonly AudioSource _patientAudioSource;
        private readonly ScrollHintController _topScroll;
        private readonly ScrollHintController _botScroll;
        private readonly GameObject _bottomButtonsRoot;
        private readonly Button _skipDialogButton;

        /// <summary>
        /// Each signal is fetched once from the Supyrb registry so that Terminate can remove the
        /// same listeners it added.
        /// </summary>
        private readonly AbcdeSignals.AudioManagerPlayClipSignal _audioManagerPlayClipSignal;
        private readonly AbcdeSignals.AudioManagerPlayDialogSignal _audioManagerPlayDialogSignal;
        private readonly AbcdeSignals.AudioManagerPlayHintSignal _audioManagerPlayHintSignal;
        private readonly AbcdeSignals.AudioManagerPlayHintSkipBriefingSignal _audioManagerPlayHintSkipBriefingSignal;
        private readonly AbcdeSignals.AudioManagerStopClipSignal _audioManagerStopClipSignal;

        private enum InternalState
        {
            None,
            BriefingInProgress,
            DialogInProgress,
            HintInProgress,
            ClipInProgress
        }

        /// <summary>
        /// Tells which kind of item owns the audio. Each play method sets it before waiting and
        /// resets it to None when it finishes or is cancelled, and the next request polls for that
        /// None.
        /// </summary>
        private InternalState _state = InternalState.None;

        /// <summary>
        /// Token of the item currently waiting on playback. It stays non-null after normal
        /// completion, so the next request still cancels it first, which is harmless because _state
        /// is already None by then.
        /// </summary>
        private CancellationTokenSource _internalCts;

        /// <summary>
        /// Hint waiting for the current dialog, clip or briefing to end. It is replaced by any
        /// later deferred hint, so only the newest one survives.
        /// </summary>
        private string _nextHint;

        /// <summary>
        /// Last hint that actually started playing, used with _isBusy to drop repeats of the same
        /// hint.
        /// </summary>
        private string _lastHint;

        public AudioManager(
            Speaker speaker,
            AudioSource audioSource,
            AudioSource patientAudioSource,
            ScrollHintController topScroll,
            ScrollHintController botScroll,
            GameObject bottomButtonsRoot,
            Button skipDialogButton)
        {
            _speaker = speaker;
            _audioSource = audioSource;
            _patientAudioSource = patientAudioSource;
            _topScroll = topScroll;
            _botScroll = botScroll;
            _bottomButtonsRoot = bottomButtonsRoot;
            _skipDialogButton = skipDialogButton;

            // Clearing first makes StopDialog the button's only listener, and constructing a
            // second manager does not stack handlers.
            _skipDialogButton?.onClick.RemoveAllListeners();
            _skipDialogButton?.onClick.AddListener(StopDialog);

            Supyrb.Signals.Get(out _audioManagerPlayClipSignal);
            _audioManagerPlayClipSignal.AddListener(OnPlayClip);
            Supyrb.Signals.Get(out _audioManagerPlayDialogSignal);
            _audioManagerPlayDialogSignal.AddListener(OnPlayDialog);
            Supyrb.Signals.Get(out _audioManagerPlayHintSignal);
            _audioManagerPlayHintSignal.AddListener(OnPlayHint);
            Supyrb.Signals.Get(out _audioManagerPlayHintSkipBriefingSignal);
            _audioManagerPlayHintSkipBriefingSignal.AddListener(OnPlayHintSkipBriefing);
            Supyrb.Signals.Get(out _audioManagerStopClipSignal);
            _audioManagerStopClipSignal.AddListener(OnStopClip);
        }

        private void Speak(CharacterType characterType, string text)
        {
            // Patient lines use their own source, and every other character shares the main one,
            // which PlayClip also uses.
            var audioSource = characterType == CharacterType.patient ? _patientAudioSource : _audioSource;

            // Speech is fire-and-forget, and callers detect its end by polling
            // _speaker.IsSpeaking.
            _speaker.SpeakPreloaded(text, characterType, audioSource).Forget();
        }

        private void OnStopClip()
        {
            // A stop request during a hint, dialog or briefing is ignored, so it cannot cut off
            // speech it was not meant for.
            if (_state != InternalState.ClipInProgress)
            {
                return;
            }

            _internalCts?.Cancel();
        }

        private void StopDialog()
        {
            // Wired to the skip button, this ends only a dialog and leaves briefings, hints and
            // clips running.
            if (_state != InternalState.DialogInProgress)
            {
                return;
            }

            _internalCts?.Cancel();
        }

        public async UniTaskVoid PlayBriefing(string briefing)
        {
            // Cancel-and-wait handshake: the cancelled item's catch or finally block resets _state
            // to None, and only then is the state taken over here.
            if (_internalCts is not null)
            {
                _internalCts.Cancel();
                await UniTask.WaitUntil(() => _state == InternalState.None);
                _internalCts = null;
            }
            
            _state = InternalState.BriefingInProgress;
            
            Speak(CharacterType.student, briefing);
            _topScroll?.SetActivePanel(true);
            _topScroll?.SetText(briefing);
            _internalCts = new CancellationTokenSource();

            try
            {
                // WaitWhile throws OperationCanceledException when the token fires, which routes
                // to the cleanup below.
                await UniTask.WaitWhile(() => _speaker.IsSpeaking, cancellationToken: _internalCts.Token);

                _topScroll?.SetActivePanel(false);
                _state = InternalState.None;
                // Plays a hint deferred while the briefing ran. This is not done when the briefing
                // was cancelled, because the cancelling request takes over.
                PlayHint(_nextHint).Forget();
            }
            catch (OperationCanceledException)
            {
                _speaker.StopSpeaking();
                _topScroll?.SetActivePanel(false);
                _state = InternalState.None;
            }
        }
        
        private void OnPlayHint(string hint)
        {
            // Drops a repeat of the hint that last started while _isBusy is still set, so repeated
            // signals do not restart the same speech.
            if (_lastHint == hint && _isBusy)
            {
                return;
            }
            
            // Passing false makes this request wait behind a running briefing instead of
            // interrupting it.
            PlayHint(hint, false).Forget();
            _isBusy = true;
        }
        
        private void OnPlayHintSkipBriefing(string hint)
        {
            if (_lastHint == hint && _isBusy)
            {
                return;
            }
            
            // The default true lets this hint cancel a running briefing, though it still waits
            // behind dialogs and clips.
            PlayHint(hint).Forget();
            _isBusy = true;
        }

        /// <summary>
        /// Set as soon as a non-empty hint is requested and cleared when the hint ends or is
        /// cancelled. A hint that is deferred leaves it set.
        /// </summary>
        private bool _isBusy;
        
        private async UniTaskVoid PlayHint(string hint, bool skipBriefing = true)
        {
            // Callers pass _nextHint, which is null when nothing was deferred. Those calls end
            // here without touching state.
            if (hint.IsNullOrEmpty())
            {
                return;
            }
            _isBusy = true;
            //Defer the hint while a dialog or clip is in progress, or a briefing unless it may be skipped
            bool shouldSkipBriefing = _state is InternalState.DialogInProgress or InternalState.ClipInProgress;
            if (!skipBriefing)
            {
                shouldSkipBriefing =
                    shouldSkipBriefing || _state == InternalState.BriefingInProgress;
            }

            // For example, a hint sent by OnPlayHint during BriefingInProgress is stored and later
            // replayed by PlayBriefing. The same hint sent by OnPlayHintSkipBriefing falls through
            // and cancels the briefing.
            if (shouldSkipBriefing)
            {
                _nextHint = hint;
                return;
            }
            
            // The pending slot is cleared before playing, so the hint is not replayed again by the
            // item that finishes next.
            _lastHint = hint;
            _nextHint = null;

            if (_internalCts is not null)
            {
                _internalCts.Cancel();
                await UniTask.WaitUntil(() => _state == InternalState.None);
                _internalCts = null;
            }

            _state = InternalState.HintInProgress;

            Speak(CharacterType.student, hint);
            _topScroll?.SetActivePanel(true);
            _topScroll?.SetText(hint);
            _internalCts = new CancellationTokenSource();

            try
            {
                await UniTask.WaitWhile(() => _speaker.IsSpeaking,
                    cancellationToken: _internalCts.Token);
            }
            catch (OperationCanceledException)
            {
                _speaker.StopSpeaking();
                _isBusy = false;
            }
            finally
            {
                // This runs for both completion and cancellation, so a request waiting on _state
                // == None is released either way.
                _state = InternalState.None;
                _isBusy = false;
            }
        }

        private void OnPlayDialog(
            System.Collections.Generic.List<Phrase> dialog,
            Action onDialogFinished)
        {
            PlayDialog(dialog, onDialogFinished).Forget();
        }

        /// <summary>
        /// Takes over the audio, hides the bottom buttons and disables group buttons for the
        /// dialog's duration, and speaks each phrase in order in the bottom panel.
        /// </summary>
        private async UniTaskVoid PlayDialog(
            System.Collections.Generic.List<Phrase> dialog,
            Action onDialogFinished)
        {
            if (_internalCts is not null)
            {
                _internalCts?.Cancel();
                await UniTask.WaitUntil(() => _state == InternalState.None);
                _internalCts = null;
            }

            _state = InternalState.DialogInProgress;
            
            _botScroll?.SetActivePanel(true);
            _bottomButtonsRoot?.SetActive(false);
            Supyrb.Signals.Get<AbcdeSignals.SetGroupButtonsInteractableSignal>().Dispatch(false);
            _skipDialogButton?.gameObject.SetActive(true);
            Supyrb.Signals.Get<AbcdeSignals.ToggleDialogSignal>().Dispatch(true);

            foreach (var phrase in dialog)
            {
                Speak(phrase.CharacterType, phrase.Text);
                _botScroll?.SetText(phrase.Text);
                // A fresh token per phrase means StopDialog, or a newer request, cancels the
                // current phrase, and the break then abandons the rest.
                _internalCts = new CancellationTokenSource();

                try
                {
                    await UniTask.WaitWhile(() => _speaker.IsSpeaking,
                        cancellationToken: _internalCts.Token);
                }
                catch (OperationCanceledException)
                {
                    _speaker.StopSpeaking();
                    break;
                }
            }

            // This cleanup runs after both a full and a cut-short dialog, so onDialogFinished is
            // always invoked and the UI is restored.
            _botScroll?.SetActivePanel(false);
            _bottomButtonsRoot?.SetActive(true);
            Supyrb.Signals.Get<AbcdeSignals.SetGroupButtonsInteractableSignal>().Dispatch(true);
            _skipDialogButton?.gameObject.SetActive(false);
            Supyrb.Signals.Get<AbcdeSignals.ToggleDialogSignal>().Dispatch(false);
            onDialogFinished?.Invoke();
            _state = InternalState.None;
            // Plays a hint deferred during the dialog, after _state is None so the hint is not
            // deferred again.
            PlayHint(_nextHint).Forget();
        }

        private void OnPlayClip(AudioClip clip)
        {
            PlayClip(clip).Forget();
        }

        private async UniTaskVoid PlayClip(AudioClip clip)
        {
            if (_internalCts is not null)
            {
                _internalCts.Cancel();
                await UniTask.WaitUntil(() => _state == InternalState.None);
                _internalCts = null;
            }

            _state = InternalState.ClipInProgress;
            // Clips share the main source with non-patient speech. Any earlier speech was stopped
            // when its token was cancelled above.
            _audioSource.clip = clip;
            _audioSource.Play();
            _internalCts = new CancellationTokenSource();

            try
            {
                // Every exception from the wait is swallowed, so a cancelled clip falls through to
                // the stop and the deferred hint like a finished one.
                await UniTask.WaitWhile(() => _audioSource.isPlaying, cancellationToken: _internalCts.Token);
            }
            catch
            {
                // ignored
            }
            finally
            {
                _audioSource.Stop();
                _state = InternalState.None;
            }
            
            PlayHint(_nextHint).Forget();
        }

        public void Terminate()
        {
            // Cancelling the token lets any waiting play method run its cleanup. Setting it to
            // null keeps a later request from cancelling the disposed source.
            _internalCts?.Cancel();
            _internalCts?.Dispose();
            _internalCts = null;
            
            _speaker.StopSpeaking();
            _audioSource.Stop();
            _patientAudioSource.Stop();
            _skipDialogButton?.onClick.RemoveAllListeners();
            _topScroll?.SetActivePanel(false);
            _botScroll?.SetActivePanel(false);
            _skipDialogButton?.gameObject.SetActive(false);
            _bottomButtonsRoot?.SetActive(true);

            // Unsubscribing stops further signals from starting audio on this instance after
            // shutdown.
            _audioManagerPlayClipSignal?.RemoveListener(OnPlayClip);
            _audioManagerPlayDialogSignal?.RemoveListener(OnPlayDialog);
            _audioManagerPlayHintSignal?.RemoveListener(OnPlayHint);
            _audioManagerStopClipSignal?.RemoveListener(OnStopClip);
            _audioManagerPlayHintSkipBriefingSignal?.RemoveListener(OnPlayHintSkipBriefing);
        }
    }

    /// <summary>
    /// One line of a dialog: the text to show and speak, and the character whose voice and audio
    /// source are used.
    /// </summary>
    public class Phrase
    {
        public readonly string Text;
        public readonly CharacterType CharacterType;

        public Phrase(string text, CharacterType characterType)
        {
            Text = text;
            CharacterType = characterType;
        }
    }
}
