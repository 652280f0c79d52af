using System;
using System.Collections.Generic;
using System.Linq;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.PlayerManager;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Core.Diagnostic
{
    /// <summary>
    /// The physical examination on the patient's body (palpation, percussion, auscultation,
    /// visual exam): shows the markers of the chosen examination, turns a click on a marker into
    /// the check-ups of that point, and keeps what the trainee examined and answered.
    /// </summary>
    public class PhysicalExamController : MonoBehaviour
    {
        [Inject] private IPlayerManager _playerManager;
        [Inject] private IBlackout _blackout;

        /// <summary>
        /// A single check-up of a point: (check-up, finding id, finding text, is vital, is norm).
        /// </summary>
        public Action<CheckUpRef, string, string, bool, bool> OnSetCheckupInfo;
        /// <summary>
        /// Several check-ups on one point: (group id, the action registering each, their names,
        /// the patient state each needs, the check-ups), read in parallel by index.
        /// </summary>
        public Action<(string appGroupId, List<UnityAction> actions, List<string> checkupNames,
            List<string> checkupValues, List<CheckUpRef> checkupRefs)> OnSetChoiceCheckupInfo;
        /// <summary>
        /// The image of a finding, once loaded.
        /// </summary>
        public Action<Texture> OnTextureLoad;

        public bool ExaminationActive { get; private set; }
        public readonly List<CheckUpRef> AllClickedFullCheckUps = new();
        public readonly Dictionary<string, PhysicalPointAnswerType> PassedUserAnswers = new();
        public readonly Dictionary<string, PhysicalPointAnswerType> PassedVitalAnswers = new();
        /// <summary>
        /// Selection triggers of the examinations that were started but not yet registered.
        /// </summary>
        public readonly Dictionary<string, List<string>> IncompletedSections = new();

        private DiagnosticController _diagnosticController;
        private AudioSource _audioSource;
        private string _currentExamId = string.Empty;
        private string _appGroupId = string.Empty;
        private CheckUpRef _lastCheckUp;
        private readonly List<CheckUpRef> _currentPoints = new();

        private void Awake()
        {
            _diagnosticController = GetComponent<DiagnosticController>();
            _audioSource = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
        }

        public void Initialize()
        {
            Clean();
        }

        public void ChangeAppGroupIdValue(string appGroupId)
        {
            _appGroupId = appGroupId ?? string.Empty;
        }

        /// <summary>
        /// Shows the markers of these check-ups for the examination; choice options are the
        /// case's findings, which the markers lead to.
        /// </summary>
        public void ActivateExamination(string examId, string groupId, List<CheckUpRef> points,
            List<CheckUpRef> choiceOptions, bool isLivePalpConnected)
        {
            _currentExamId = examId;
            _appGroupId = groupId ?? string.Empty;
            _currentPoints.Clear();
            _currentPoints.AddRange(points);
            ExaminationActive = true;

            // A connected live-palpation device examines the abdomen itself; no markers are
            // needed for it.
            if (isLivePalpConnected)
            {
                _diagnosticController.contactPointManager?.ActivateCurrentSetHelper(false, true);
                return;
            }

            _diagnosticController.contactPointManager?.ActivatePoints(points);
        }

        private void Update()
        {
            if (!ExaminationActive || !Input.GetMouseButtonDown(0) || _playerManager == null)
                return;

            var cam = _playerManager.GetCamera();
            if (cam == null || !Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit))
                return;

            var areaTarget = hit.collider != null ? hit.collider.GetComponentInParent<AreaTarget>() : null;
            if (areaTarget != null)
                OnPointClicked(areaTarget.name);
        }

        /// <summary>
        /// One check-up on the point is registered at once; several are offered as a choice.
        /// </summary>
        public void OnPointClicked(string pointName)
        {
            var checkUps = GetCheckUpsByPointName(pointName).ToList();
            if (checkUps.Count == 0)
                return;

            if (checkUps.Count == 1)
            {
                RegisterCheckUp(checkUps[0]);
                return;
            }

            OnSetChoiceCheckupInfo?.Invoke((
                _appGroupId,
                checkUps.Select(c => (UnityAction)(() => RegisterCheckUp(c))).ToList(),
                checkUps.Select(c => c.Name).ToList(),
                checkUps.Select(c => c.State.IsSome(out var state) ? state.Name : string.Empty).ToList(),
                checkUps));
        }

        public IEnumerable<CheckUpRef> GetCheckUpsByPointName(string pointName)
        {
            return _currentPoints.Where(c => c.ContactPointNames != null && c.ContactPointNames.Contains(pointName));
        }

        /// <summary>
        /// The case's own check-up of an examination root, or null when the case has none.
        /// </summary>
        public CheckUpRef GetGroupCheckUp(string examId)
        {
            var runtimeData = _diagnosticController.RuntimeData;
            return runtimeData != null && runtimeData.CheckUpsById.TryGetValue(examId, out var checkUp) ? checkUp : null;
        }

        /// <summary>
        /// Examines one check-up: registers it, plays or shows its finding, and reports it
        /// through OnSetCheckupInfo.
        /// </summary>
        public void RegisterCheckUp(CheckUpRef fullCheckUp)
        {
            if (fullCheckUp == null)
                return;

            _lastCheckUp = fullCheckUp;
            SetPhysicalPointVisitedStatus(fullCheckUp);
            _diagnosticController.checkTableController.RegisterTriggerInvoke(fullCheckUp.Id, true, false, false);

            // The case's finding is the case's child of this check-up, or the check-up itself.
            var finding = fullCheckUp;
            if (_diagnosticController.RuntimeData != null &&
                _diagnosticController.RuntimeData.CheckUpsById.TryGetValue(fullCheckUp.Id, out var caseCheckUp))
            {
                finding = caseCheckUp.Children.FirstOrDefault() ?? caseCheckUp;
            }

            if (finding.MediaFile.IsSome(out var media))
                PlayMedia(media).Forget();

            var description = finding.Details.OrElse(finding.Name);
            var isVital = fullCheckUp.RootId == Config.NewVitalsParentId;
            OnSetCheckupInfo?.Invoke(fullCheckUp, finding.Id, description, isVital, finding.IsNorm);
        }

        private async UniTaskVoid PlayMedia(MediaFileRef media)
        {
            var loaded = await _diagnosticController.MediaWarmupService.Get(media);
            if (!loaded.IsOk(out var asset) || asset == null)
                return;

            switch (asset)
            {
                case AudioClip clip:
                    StopAudio();
                    _audioSource.clip = clip;
                    _audioSource.Play();
                    break;
                case Texture texture:
                    OnTextureLoad?.Invoke(texture);
                    break;
            }
        }

        public void StopAudio()
        {
            if (_audioSource != null && _audioSource.isPlaying)
                _audioSource.Stop();
        }

        public void SetPhysicalPointVisitedStatus(CheckUpRef fullCheckUp)
        {
            if (AllClickedFullCheckUps.All(c => c.Id != fullCheckUp.Id))
                AllClickedFullCheckUps.Add(fullCheckUp);
        }

        /// <summary>
        /// Records the trainee's answer on the last examined check-up. With useGeneratedAnswers
        /// the examination's selection is registered once every examined point has an answer.
        /// </summary>
        public void RegisterAnswer(PhysicalPointAnswerType answerType, bool useGeneratedAnswers = false)
        {
            if (_lastCheckUp == null)
                return;

            RegisterAnswerNewUI(answerType, _lastCheckUp.Id, useGeneratedAnswers);
        }

        public void RegisterAnswerNewUI(PhysicalPointAnswerType answerType, string key, bool useGeneratedAnswers = false)
        {
            if (!key.IsCorrect())
                return;

            PassedUserAnswers[key] = answerType;
            var trigger = Config.GetTriggerByExamID(_currentExamId);
            if (!trigger.IsCorrect())
                return;

            if (!IncompletedSections.TryGetValue(trigger, out var answered))
            {
                answered = new List<string>();
                IncompletedSections.Add(trigger, answered);
            }

            if (!answered.Contains(key))
                answered.Add(key);

            var examined = AllClickedFullCheckUps.Where(c => c.RootId == _currentExamId).Select(c => c.Id).ToList();
            if (useGeneratedAnswers && examined.Count > 0 && examined.All(PassedUserAnswers.ContainsKey))
            {
                IncompletedSections.Remove(trigger);
                _diagnosticController.checkTableController.RegisterTriggerInvoke(trigger);
            }
        }

        /// <summary>
        /// Records a measured vital sign and registers its check-up (and, when asked, its parent).
        /// Waits for the hint panel so the registration does not cut into a spoken hint.
        /// </summary>
        public async UniTask RegisterVitalCheckUps(CheckUpRef checkUp, PhysicalPointAnswerType answerType,
            bool registerParent = false)
        {
            if (checkUp == null)
                return;

            PassedVitalAnswers[checkUp.Id] = answerType;
            await UniTask.WaitWhile(() => _diagnosticController.messageHintController.IsActive);

            if (registerParent && checkUp.ParentId.IsSome(out var parentId))
                _diagnosticController.checkTableController.RegisterTriggerInvoke(parentId);

            _diagnosticController.checkTableController.RegisterTriggerInvoke(checkUp.Id);
        }

        public void SwitchCamera(ChangePlayerManagerCameraType.Type type)
        {
            Supyrb.Signals.Get<ChangePlayerManagerCameraType>().Dispatch(type);
        }

        /// <summary>
        /// Leaves the physical examination: markers go, the sound stops and, when given, the
        /// camera switches (behind a blackout when asked). Does nothing when no examination is
        /// on, unless forced.
        /// </summary>
        public async UniTask OnModeExit(bool forcedExit = false, ChangePlayerManagerCameraType.Type? cameraType = null,
            bool withBlackout = false, bool resetGroup = false)
        {
            if (!ExaminationActive && !forcedExit)
            {
                if (cameraType.HasValue)
                    SwitchCamera(cameraType.Value);
                return;
            }

            ExaminationActive = false;
            StopAudio();
            _currentPoints.Clear();
            _diagnosticController.contactPointManager?.ActivateCurrentSetHelper(false, true);
            if (resetGroup)
                _appGroupId = string.Empty;

            if (!cameraType.HasValue)
                return;

            var signals = withBlackout && _blackout != null ? await _blackout.ShowAndGetHideTask() : null;
            SwitchCamera(cameraType.Value);
            await UniTask.Yield();
            signals?.FireOperation();
        }

        public void ResetIncompleteSections()
        {
            IncompletedSections.Clear();
        }

        public void Clean()
        {
            StopAudio();
            ExaminationActive = false;
            AllClickedFullCheckUps.Clear();
            PassedUserAnswers.Clear();
            PassedVitalAnswers.Clear();
            IncompletedSections.Clear();
            _currentPoints.Clear();
            _currentExamId = string.Empty;
            _appGroupId = string.Empty;
            _lastCheckUp = null;
        }
    }
}
