/*
 * Runs a flash-card study session: Launch loads the saved repetition data through
 * FlashCardsSyncService, builds a queue of questions for the chosen bundle, downloads the media
 * the questions use and shows them one by one through SessionView. The controller keeps the
 * question queue, the repetition data, the current bundle and the session stats in fields. Launch
 * must run before any answer handler or Finish, because they all read that state. After each
 * answer, SessionView callbacks grade the head of the queue, save the repetition data locally and
 * reveal the answer. When the queue is empty, StatisticsView is shown; from there NextSession
 * starts another round and Finish saves and tears down.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreNonVr.FlashCards.Internal;
using Core.Api.Files.Download;
using Core.FlashCards.Internal;
using Core.FlashCards.Internal.RepetitionData;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using ModestTree;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Loading;
using Core.PF;
using Core.PF.TitleData;
using Core.CorrectnessIndicator;
using Core.Signals;
using Supyrb;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace CoreNonVr.FlashCards
{
    public class FlashCardsController : MonoBehaviour
    {
        /// <summary>
        /// Hidden in Awake and shown only after the session's media has downloaded; Finish hides it
        /// again.
        /// </summary>
        [SerializeField] private GameObject canvas;
        [SerializeField] private SessionView sessionView;
        [SerializeField] private StatisticsView statisticsView;

        [Inject] private PlayfabTitleData _titleData;
        [Inject] private FlashCardsRef _flashCardsRef;
        [Inject] private ICorrectnessIndicator _correctnessIndicator;
        [Inject] private PlayfabService _playfabService;
        [Inject] private readonly Language _language;
        [Inject] private ILoading _loading;
        

        /// <summary>
        /// Set at the start of LaunchInternal and cleared only in Finish; IsRunning exposes it.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// True while Launch or Finish is awaiting, so callers can poll it.
        /// </summary>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Head is the question on screen; it is dequeued only after the answer is revealed. Null
        /// between sessions.
        /// </summary>
        private Queue<QuestionWrapper>?         _questions;
        /// <summary>
        /// Questions taken into a session have their repetition removed from this data; Finish
        /// restores those still queued.
        /// </summary>
        private FlashCardsRepetitionData        _flashCardsRepetitionData;
        private FlashCardsBundle _sessionFlashCardsBundle;
        /// <summary>
        /// Replaced with a fresh instance by StartSession, so counts cover a single session.
        /// </summary>
        private StatisticsView.Stats            _stats;

        /// <summary>
        /// Wires the view callbacks once: the session view's quit action shows a confirmation
        /// warning whose button calls Finish, and the three answer actions go to the grading
        /// handlers below.
        /// </summary>
        private void Awake()
        {
            canvas.SetActive(false);
            sessionView.Init(
                () => Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(
                        text: TextData.Get(579),
                        button1: new WarningButtonConfig(() => Finish().Forget()))), 
                ShowNextQuestion,
                OnDoNotKnowSelected,
                OnNotSureSelected, 
                OnSureSelected);
            statisticsView.Init(
                () => NextSession().Forget(),
                () => Finish().Forget());
        }

        /// <summary>
        /// LaunchInternal catches its own exceptions, so IsLoading is reset after every launch.
        /// </summary>
        public async UniTask<ICaseLoadStatus> Launch(FlashCardsBundle flashCardsBundle)
        {
            IsLoading = true;

            ICaseLoadStatus   f  = await LaunchInternal(flashCardsBundle);

            IsLoading = false;

            return f;
        }

        /// <summary>
        /// Cancelling the loading overlay cancels the token. A cancel yields UserCanceled with
        /// warning 355, other exceptions yield CorruptedData with warning 421, and an error result
        /// from StartSession becomes a plain FailedLoadStatus without a warning.
        /// </summary>
        private async UniTask<ICaseLoadStatus> LaunchInternal(FlashCardsBundle flashCardsBundle) {
            SessionData.Set( 
                SessionData.Key.MODULE_TYPE,
                $"FLASHCARDS - ID: {flashCardsBundle.Id} | Name: {flashCardsBundle.Name}");

            _sessionFlashCardsBundle = flashCardsBundle;

            var cancellationTokenSource = new CancellationTokenSource();
            _loading.Show(TextData.Get(583));
            _loading.SetCancelButton(cancellationTokenSource.Cancel);

            _isRunning = true;

            try {
                FlashCardsRepetitionData g = await FlashCardsSyncService.LoadData(_playfabService, _language.CurrentLanguage, _flashCardsRef.InactiveFlashCardsQuestionIds, cancellationTokenSource.Token);
                _flashCardsRepetitionData = g;

                Res startRes = await StartSession(cancellationTokenSource.Token);
                if (startRes.IsErr(out Exception e)) {
                    return new FailedLoadStatus(e.ToString());
                }
            }
            catch (Exception e) {
                if (e is OperationCanceledException) {
                    Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(355)));
                    return new FailedLoadStatus(string.Empty, FailedLoadStatus.ErrorType.UserCanceled);
                }

                Signals.Get<ShowWarningSignal>()
                    .Dispatch(new Warning1Config(TextData.Get(421)));
                
                return new FailedLoadStatus(e.ToString(), FailedLoadStatus.ErrorType.CorruptedData);
            }

            return new SuccessCaseLoadStatus();
        }

        /// <summary>
        /// Errors are returned as Res values rather than thrown. The order is: reset stats, build
        /// the queue, shuffle, download media, then show the first question.
        /// </summary>
        private async UniTask<Res> StartSession(CancellationToken cancellationToken) {
            _stats = new StatisticsView.Stats();
            statisticsView.Hide();

            Res r = await InitSessionData();
            if (r.IsErr(out Exception e)) return e;
            
            // An empty queue means no question could be picked or the user declined; Finish saves
            // and leaves, and Ok is returned so the launch still counts as a success.
            if (!_questions.Any()) {
                await Finish();
                return Res.Ok();
            }
            
            // Shuffle returns a sequence, so the queue is rebuilt from it.
            _questions = new Queue<QuestionWrapper>(_questions.Shuffle());

            _loading.SetTitle(TextData.Get(584));

            // Media references are gathered from question texts, every answer text and
            // explanations, all parsed the same way SessionView parses them for display.
            var mediaList = new List<Media>();
            mediaList.AddRange(_questions.SelectMany(question => SessionView.ExtractContent(question.FlashCardsQuestion.QuestionText)).OfType<Media>());

            mediaList.AddRange(_questions.SelectMany(question => question.FlashCardsQuestion.Answers.Select(a => a.Text)).Select(SessionView.ExtractContent).SelectMany(answerContents => answerContents).OfType<Media>());

            mediaList.AddRange(_questions.SelectMany(question => SessionView.ExtractContent(question.FlashCardsQuestion.Explanation)).OfType<Media>());

            // Deduplicated by FileName, keeping the first entry, so an image used by two questions
            // is downloaded once.
            mediaList = mediaList.GroupBy(media => media.FileName).Select(group => group.First()).ToList();

            // Progress goes to the loading overlay, and the token lets the overlay's cancel button
            // stop the download.
            Res downloadMediaRes =
                await MediaBatchFileUpdater.UpdateFiles(
                    _playfabService.GetApiAccess(),
                    mediaList.Select(m => m.GetFileUpdateConfig(_titleData.S3Config.BooksConfig)).ToList(),
                    remotePath => ShowLoadingLogSignal.Send($"\"{remotePath}\" loaded"),
                    progressPercentage => _loading.SetProgress("", progressPercentage),
                    cancellationToken);
            if (downloadMediaRes.IsErr(out Exception e2)) return e2;

            canvas.SetActive(true);
            sessionView.Show();
            // Peeks at the head without dequeuing it.
            ShowNextQuestion();
            
            return Res.Ok();
        }

        /// <summary>
        /// Fills the queue with up to QuestionsPerSession questions in tiers. It takes due
        /// repetitions first, then bundle questions with no repetition yet. Only when both tiers
        /// are empty does it offer forced repetitions. Any exception is logged and returned as an
        /// error.
        /// </summary>
        private async UniTask<Res> InitSessionData() {
            try {
                List<FlashCardsRepetitionData.Repetition> allRepetitionsRelatedToCurrentBundle = _flashCardsRepetitionData.ActiveRepetitions
                    .Where(r => _sessionFlashCardsBundle.Questions.Any(q => q.Id == r.QuestionId))
                    .ToList();

                var allRepetitionQuestionsIdsRelatedToCurrentBundle = allRepetitionsRelatedToCurrentBundle
                    .Select(r => r.QuestionId)
                    .ToList();

                var currentRepetitions = _flashCardsRepetitionData.GetCurrentRepetitions(_sessionFlashCardsBundle)
                    .Take(_sessionFlashCardsBundle.QuestionsPerSession)
                    .ToList();
                currentRepetitions.ForEach(_flashCardsRepetitionData.RemoveRepetition);

                // Questions are resolved by Id against every bundle, with the first occurrence
                // winning. A repetition whose question id is absent from every bundle adds
                // nothing.
                var allQuestions = _flashCardsRef.FlashCardsBundles
                    .SelectMany(b => b.Questions)
                    .GroupBy(q => q.Id)
                    .Select(g => g.First())
                    .ToList();

                // Queue order follows allQuestions, not repetition order.
                _questions = new Queue<QuestionWrapper>(allQuestions
                    .Where(q => currentRepetitions.Any(r => r.QuestionId == q.Id))
                    .Select(q => new QuestionWrapper(q: q, repetition: currentRepetitions.First(r => r.QuestionId == q.Id))));

                Debug.Log("[T] Add repetition questions, qids = " + string.Join(", ", _questions.Select(q => q.FlashCardsQuestion.Id)));

                if (_questions.Count == _sessionFlashCardsBundle.QuestionsPerSession) return Res.Ok();

                // Example: QuestionsPerSession 10 with 4 due repetitions takes up to 6 bundle
                // questions that have no repetition. First throws if a session-bundle question is
                // missing from every bundle, and the catch below turns that into an error result.
                _sessionFlashCardsBundle.Questions
                    .Select(q => q.Id)
                    .Where(qid => !allRepetitionQuestionsIdsRelatedToCurrentBundle.Contains(qid))
                    .Select(qid => allQuestions.First(q => q.Id == qid))
                    .Take(_sessionFlashCardsBundle.QuestionsPerSession - _questions.Count)
                    .Select(q => new QuestionWrapper(q))
                    .ForEach(q => _questions.Enqueue(q));

                Debug.Log("[T] Add session bundle questions, qids = " + string.Join(", ", _questions.Select(q => q.FlashCardsQuestion.Id)));

                if (_questions.Count == _sessionFlashCardsBundle.QuestionsPerSession) return Res.Ok();

                Debug.Log("[T] Not enough questions, qids = " + string.Join(", ", _questions.Select(q => q.FlashCardsQuestion.Id)));

                // A partially filled queue is used as is; the forced-repetition prompt appears
                // only when nothing at all was picked.
                if (_questions.Count == 0) {
                    // Candidates are active bundle repetitions with Flawless below 3, the same
                    // threshold ShowStats uses to count repeat questions.
                    var forcedRepetitionsRelatedToCurrentBundle = _flashCardsRepetitionData.ActiveRepetitions
                        .Where(r => _sessionFlashCardsBundle.Questions.Select(q => q.Id).Contains(r.QuestionId) &&
                                    r.Flawless < 3)
                        .ToList();

                    if (forcedRepetitionsRelatedToCurrentBundle.Any()) {
                        // The button lambdas write into answerOpt, and WaitWhile polls every
                        // frame, so the session start blocks until one button is pressed.
                        var answerOpt = Opt<bool>.None();
                        
                        // The "#" in the text is replaced by the number of candidates.
                        Signals.Get<ShowWarningSignal>().Dispatch(new Warning2Config(
                            text1: new WarningTextConfig(TextData.Get(574).Replace("#", forcedRepetitionsRelatedToCurrentBundle.Count.ToString())),
                            button1: new WarningButtonConfig(() => answerOpt = Opt<bool>.Some(true)),
                            button2: new WarningButtonConfig(() => answerOpt = Opt<bool>.Some(false))));

                        Debug.Log("Awaiting answerOpt");
                        await UniTask.WaitWhile(() => answerOpt.IsNone());

                        if (answerOpt.IsSome(out bool answer)) {
                            Debug.Log($"Answer is {answer}");
                            if (answer) {
                                // Earliest repeat time first, capped at the session size, and
                                // removed from the data just like due repetitions.
                                List<FlashCardsRepetitionData.Repetition> forcedRepetitions = _flashCardsRepetitionData
                                    .GetForcedRepetitions(_sessionFlashCardsBundle.Questions.Select(q => q.Id).ToList())
                                    .OrderBy(r => r.GetRepeatDateTime())
                                    .Take(_sessionFlashCardsBundle.QuestionsPerSession)
                                    .ToList();
                                
                                Debug.Log(forcedRepetitions.Count);

                                forcedRepetitions.ForEach(_flashCardsRepetitionData.RemoveRepetition);

                                _questions = new Queue<QuestionWrapper>(allQuestions
                                    .Where(q => forcedRepetitions.Any(r => r.QuestionId == q.Id))
                                    .Select(q => new QuestionWrapper(q, repetition: forcedRepetitions.First(r => r.QuestionId == q.Id))));
                            }
                        }
                    } else {
                        // Box gives the button lambda a shared flag to set. The queue stays empty,
                        // so StartSession finishes once the notice is dismissed.
                        var answer = new Box<bool>(false);

                        Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(
                            text: new WarningTextConfig(TextData.Get(575)),
                            button1: new WarningButtonConfig(() => answer.value = true)));

                        await UniTask.WaitWhile(() => !answer.value);
                    }
                }
            }
            catch (Exception e) {
                Debug.LogError(e);
                return e;
            }
            
            return Res.Ok();
        }
        
        /// <summary>
        /// An empty queue means every question has been dequeued, so the stats are shown instead.
        /// The count passed includes the current question.
        /// </summary>
        private void ShowNextQuestion() {
            if (!_questions.TryPeek(out QuestionWrapper questionWrapper)) {
                ShowStats();
                return;
            }

            sessionView.SetupQuestion(questionWrapper.FlashCardsQuestion, _questions.Count);
        }

        /// <summary>
        /// Counts come from the bundle's active repetitions after this session's grading. Example:
        /// 20 questions, 5 with Flawless below 3 and 3 with 3 or more give 5 repeat, 3 removed and
        /// 12 new.
        /// </summary>
        private void ShowStats() {
            int totalBundleQuestions = _sessionFlashCardsBundle.Questions.Count;
            List<FlashCardsRepetitionData.Repetition>? allBundleRepetitionsWithNoRemoved =
                _flashCardsRepetitionData.ActiveRepetitions
                    .Where(r => _sessionFlashCardsBundle.Questions.Select(q => q.Id).Contains(r.QuestionId))
                    .ToList();

            _stats.totalBundleRepeatQuestions = allBundleRepetitionsWithNoRemoved.Count(r => r.Flawless < 3);
            _stats.totalBundleRemovedQuestions = allBundleRepetitionsWithNoRemoved.Count(r => r.Flawless >= 3);
            _stats.totalBundleNewQuestions =
                totalBundleQuestions - (_stats.totalBundleRepeatQuestions + _stats.totalBundleRemovedQuestions);

            statisticsView.Show(_stats);
            sessionView.Hide();
        }

        /// <summary>
        /// Reuses the in-memory repetition data rather than reloading it. On error it calls Finish
        /// first and then shows warning 355 for a cancel or 356 otherwise; the overlay is hidden in
        /// both cases.
        /// </summary>
        private async UniTaskVoid NextSession() {
            _questions?.Clear();
            _questions = null;

            var cancellationTokenSource = new CancellationTokenSource();
            _loading.Show(TextData.Get(583));
            _loading.SetCancelButton(cancellationTokenSource.Cancel);

            Res r = await StartSession(cancellationTokenSource.Token);
            if (r.IsErr(out Exception e)) {
                await Finish();
                Debug.LogError(e);
                Signals.Get<ShowWarningSignal>()
                    .Dispatch(new Warning1Config(TextData.Get(e is OperationCanceledException ? 355 : 356)));
            }

            _loading.Hide();
        }

        public bool IsRunning() {
            return _isRunning;
        }

        /// <summary>
        /// Restoring queued repetitions must come before the save so unanswered questions are not
        /// lost, and the save must come before the data is nulled. Afterwards every session field
        /// is null, so Launch is needed again.
        /// </summary>
        public async UniTask Finish() {
            IsLoading = true;
            Signals.Get<CaseControllerFinishedSignal>().Dispatch();
            _loading.Show(TextData.Get(210));
            _questions?.ForEach(_flashCardsRepetitionData.RestoreRepetition);
            await FlashCardsSyncService.SaveData(_playfabService, _flashCardsRepetitionData, _language.CurrentLanguage);
            _loading.Show(TextData.Get(210));

            _flashCardsRepetitionData = null;
            _questions?.Clear();
            _questions = null;
            _sessionFlashCardsBundle = null;

            _isRunning = false;
            canvas.SetActive(false);
            Signals.Get<MainMenuShowModuleSignal>().Dispatch(MainMenuModuleId.FLASHCARDS);
            _loading.Hide();
            IsLoading = false;
        }

        /// <summary>
        /// Dequeues the answered question and awaits the reveal. A question whose Repeat flag is
        /// set after grading goes back to the tail and takes one off sessionIncorrectAnswers. When
        /// the explanation is shown, moving on is left to the ShowNextQuestion callback registered
        /// in Awake.
        /// </summary>
        private async UniTaskVoid ContinueToReveal(bool showExplanation) {
            QuestionWrapper question = _questions!.Dequeue();
            await sessionView.SetupReveal(question.FlashCardsQuestion, showExplanation);
            if (question.Repeat) {
                _stats.sessionIncorrectAnswers--;
                _questions.Enqueue(question);
            }

            if (!showExplanation) ShowNextQuestion();
        }

        /// <summary>
        /// The stats and ProcessRepetition both peek at the head, so they must run before
        /// ContinueToReveal dequeues it. Grade 0, and the data is saved locally after every answer.
        /// </summary>
        private void OnDoNotKnowSelected() {
            OnQuestionAnswered(false);
            _flashCardsRepetitionData.ProcessRepetition(_questions!.Peek(), 0);
            FlashCardsSyncService.SaveLocalData(_flashCardsRepetitionData, _language.CurrentLanguage);
            ContinueToReveal(true).Forget();
        }

        /// <summary>
        /// Grade 1 when correct and 0 otherwise; the explanation is always shown.
        /// </summary>
        private void OnNotSureSelected(bool correct) {
            OnQuestionAnswered(correct);
            _flashCardsRepetitionData.ProcessRepetition(_questions!.Peek(), correct ? 1 : 0);
            FlashCardsSyncService.SaveLocalData(_flashCardsRepetitionData, _language.CurrentLanguage);
            ContinueToReveal(true).Forget();
        }

        /// <summary>
        /// Grade 2 when correct and 0 otherwise; a correct answer skips the explanation and
        /// advances at once.
        /// </summary>
        private void OnSureSelected(bool correct) {
            OnQuestionAnswered(correct);
            _flashCardsRepetitionData.ProcessRepetition(_questions!.Peek(), correct ? 2 : 0);
            FlashCardsSyncService.SaveLocalData(_flashCardsRepetitionData, _language.CurrentLanguage);
            ContinueToReveal(!correct).Forget();
        }
        
        /// <summary>
        /// Reads Repeat before ProcessRepetition runs, while ContinueToReveal reads it afterwards.
        /// A correct answer on a non-Repeat question adds to the correct count; every other case
        /// adds to the incorrect count.
        /// </summary>
        private void OnQuestionAnswered(bool correct) {
            if (correct) {
                if (!_questions!.Peek().Repeat) {
                    _stats.sessionCorrectAnswers++;
                }
                else {
                    _stats.sessionIncorrectAnswers++;
                }
            }
            else {
                _stats.sessionIncorrectAnswers++;
            }

            _correctnessIndicator.Show(correct).Forget();
        }
    }
}
