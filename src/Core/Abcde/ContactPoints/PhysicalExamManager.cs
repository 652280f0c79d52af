/*
 * Runs a physical examination on the patient model: a root check-up's children that have contact
 * point names become clickable points, and the others become groups in a panel. Awake collects
 * sibling components and gives the interactor a bone-to-name lookup and the click handler. Init
 * must run before any exam, since it stores the runtime data and case mode and sets up point
 * detection on the model. ShowExam records the active root check-up, which the lookups by bone
 * name or check-up id read from, and two group-menu callbacks that the result panels reuse.
 * Clicking or selecting a point builds a result panel and marks matching check-ups visited;
 * HideExam and Clear undo this state.
 */
using Core.Abcde.UniversalPanel;
using Core.Blackout;
using Core.Books.V2;
using Core.Common;
using Core.Diagnostic;
using Core.Physiology.Internal;
using Cysharp.Threading.Tasks;
using Supy = Supyrb.Signals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Abcde.Diagnostic;
using Core.Abcde.Patient;
using UnityEngine;
using Zenject;

namespace Core.Abcde.ContactPoints
{
    public class PhysicalExamManager : MonoBehaviour
    {
        [Inject] private IBlackout _blackout;
        [Inject] private DbRef _dbRef;
        
        protected CaseMode _caseMode;
        protected ScenarioRuntimeData _runtimeData;

        /// <summary>
        /// Set by ShowExam; it must be non-null before a point is clicked or selected, because
        /// those lookups index the database by its Id.
        /// </summary>
        protected CheckUpRef _currentActiveExamRootCheckUp;
        protected Action _deactivateCurrentGroupMenu;
        private   ContactPointInteractor _pointsInteractor;
        protected ContactPointManager _pointsManager;
        protected Action _reopenCurrentGroupMenu;
        protected UniversalPanelViewController _universalPanel;
        
        /// <summary>
        /// Expects ContactPointInteractor, ContactPointManager and UniversalPanelViewController on
        /// the same GameObject.
        /// </summary>
        protected virtual void Awake()
        {
            _pointsInteractor = GetComponent<ContactPointInteractor>();
            _pointsInteractor.Init(GetPointNameByBoneName, OnPointClicked);
            _pointsManager = GetComponent<ContactPointManager>();
            _universalPanel = GetComponent<UniversalPanelViewController>();
        }
        
        public async UniTask Init(GameObject patientModel, int patientPointsOffset, CaseMode caseMode, ScenarioRuntimeData runtimeData, CancellationToken cancellationToken)
        {
            _runtimeData = runtimeData;
            _caseMode = caseMode;
            _pointsInteractor.Toggle(true);
            // The manager is initialised before its ContactPoints are read on the next line.
            _pointsManager.Init();
            await GetComponent<PointDetector>().Init(patientModel, true, patientPointsOffset, _pointsManager.ContactPoints.Values.ToList(), cancellationToken);
        }

        /// <summary>
        /// Keeps the database children of the active root that list this bone among their contact
        /// point names. It returns an empty list for a null or empty bone name or a root without
        /// children.
        /// </summary>
        protected virtual List<CheckUpRef> GetCheckUpsByBoneName(string pointBoneName)
        {
            if (pointBoneName.IsNullOrEmpty())
                return new List<CheckUpRef>();
            return _dbRef.CheckUpsRef.CheckUpsById[_currentActiveExamRootCheckUp.Id].Children?.Where(checkUp =>
                checkUp.ContactPointNames.Contains(pointBoneName))?.ToList() ?? new List<CheckUpRef>();
        }
        
        /// <summary>
        /// With exactly one match, a single-point panel is built. Otherwise, including zero
        /// matches, the multi-point panel gets every match paired with its runtime version, which
        /// is the default when the runtime data lacks that id.
        /// </summary>
        public void OnPointClicked(string boneName)
        {
            var checkUps = GetCheckUpsByBoneName(boneName);

            if (checkUps == null)
                return;
            if (checkUps.Count == 1)
            {
                var c = checkUps.First();
                var fullCheckUp = _runtimeData.CheckUpsById.GetValueOrDefault(c.Id);
                // Both callbacks read the fields when invoked, so they use whatever ShowExam last
                // stored.
                UniversalPanelBuilderForCheckUp.BuildCheckUpForPhysicalPoint(_universalPanel, c, fullCheckUp,
                    () => ShowExam(_currentActiveExamRootCheckUp, _reopenCurrentGroupMenu, _deactivateCurrentGroupMenu, false).Forget(), // Переоткрыть меню на исследованиях
                    () => { _pointsManager.ClearAreaTargets(); _deactivateCurrentGroupMenu?.Invoke(); }, _caseMode);
                TryCheckPointClicked(boneName, c);
                return;
            }

            var points = checkUps.Select(c => (c, _runtimeData.CheckUpsById.GetValueOrDefault(c.Id))).ToList();
            UniversalPanelBuilderForCheckUp.BuildCheckUpForPhysicalPoints(_universalPanel, points,
                () => ShowExam(_currentActiveExamRootCheckUp, _reopenCurrentGroupMenu, _deactivateCurrentGroupMenu, false).Forget(), // Переоткрыть меню на исследованиях
                () => { _pointsManager.ClearAreaTargets(); _deactivateCurrentGroupMenu?.Invoke(); }, _caseMode);

            foreach (var p in points)
            {
                TryCheckPointClicked(boneName, p.Item1);
            }
        }

        /// <summary>
        /// Finds the check-up by id among the active root's database children. It then marks visits
        /// by matching child names against that check-up's name, not against contact point names.
        /// </summary>
        protected virtual void OnPointSelected(string checkUpId)
        {
            var checkUp = _dbRef.CheckUpsRef.CheckUpsById[_currentActiveExamRootCheckUp.Id].Children?.FirstOrDefault(checkUp => checkUp.Id == checkUpId);
            if (checkUp == null)
                return;
            var fullCheckUp = _runtimeData.CheckUpsById.GetValueOrDefault(checkUp.Id);
            UniversalPanelBuilderForCheckUp.BuildCheckUpForPhysicalPoint(_universalPanel, checkUp, fullCheckUp,
                    () => ShowExam(_currentActiveExamRootCheckUp, _reopenCurrentGroupMenu, _deactivateCurrentGroupMenu, false).Forget(), // Переоткрыть меню на исследованиях
                    () => { _pointsManager.ClearAreaTargets(); _deactivateCurrentGroupMenu?.Invoke(); }, _caseMode);
            TryCheckPointClicked(checkUp.Name, checkUp, true);
        }

        /// <summary>
        /// Takes the children matching boneName, by Name when byPointName is set and by contact
        /// point names otherwise. If none match and the check-up has its own points, only it is
        /// marked visited and its points are faded. Otherwise each match is marked and faded. For
        /// example, a check-up with points [A, B] and no matching children fades A and B. If there
        /// are no matches and no own points, nothing changes.
        /// </summary>
        protected void TryCheckPointClicked(string boneName, CheckUpRef fullCheckUp, bool byPointName = false)
        {
            var nonPointCheckUps = fullCheckUp.Children.Where(c => byPointName ? c.Name == boneName : c.ContactPointNames.Contains(boneName)).ToList();
            var pointNames = new List<string>();
            
            if (nonPointCheckUps.IsNullOrEmpty() && fullCheckUp.ContactPointNames.Any())
            {
                _pointsManager.MarkPointVisited(fullCheckUp.Id);
                pointNames.AddRange(fullCheckUp.ContactPointNames);
            }
            else
            {
                foreach (var checkUp in nonPointCheckUps)
                {
                    _pointsManager.MarkPointVisited(checkUp.Id);
                    pointNames.AddRange(checkUp.ContactPointNames);
                }
            }

            _pointsManager
                .GetAreaTargetByPointValues(pointNames)
                .ForEach(at => at.SetSpriteRendererTransparent());
        }

        /// <summary>
        /// Passed to the interactor in Awake. It returns the name of the first check-up using this
        /// bone, or null when none does.
        /// </summary>
        private string GetPointNameByBoneName(string boneName)
        {
            var checkUps = GetCheckUpsByBoneName(boneName);
            if (!checkUps.Any())
                return null;
            return checkUps.First().Name;
        }

        public virtual async UniTaskVoid ShowExam(CheckUpRef examRootCheckUp, Action reopenGroupMenu, Action deactivateGroupMenu, bool withBlackout = true)
        {
            // A null root makes the call do nothing.
            if (examRootCheckUp != null)
            {
                _currentActiveExamRootCheckUp = examRootCheckUp;
                var points = examRootCheckUp.Children.Where(c => c.ContactPointNames.Any()).ToList();
                // Outside the default case mode, database children with contact points whose Id is
                // absent from the given root are added as distractors. For example, if the runtime
                // root has P1 and the database has P1 and P2, P2 is added.
                if (_caseMode != default(CaseMode))
                {
                    var distractors = _dbRef.CheckUpsRef.CheckUpsById[examRootCheckUp.Id].Children.Where(c=>c.ContactPointNames.Any()).Where(distractor => !points.Select(p=>p.Id).Contains(distractor.Id)).ToList();
                    points.AddRange(distractors);
                }

                BlackoutSignals blackoutSig = null;
                // Only with blackout is the VSM view hidden and the pose changed: lying on the
                // left side for leg and back visual exams, and default otherwise.
                if (withBlackout)
                {
                    blackoutSig = await _blackout.ShowAndGetHideTask();
                    
                    GetComponent<VSMViewController>().Toggle(false, false).Forget();

                    switch (examRootCheckUp.Id)
                    {
                        case Status.LegVisualExamCheckUpRootId:
                        case Status.BackVisualExamCheckUpRootId:
                            Supy.Get<AbcdeSignals.SetPatientPoseSignal>().Dispatch(Core.Abcde.Patient.PatientController.LieLeftSidePose);
                            break;
                        default:
                            Supy.Get<AbcdeSignals.SetPatientPostToDefaultSignal>().Dispatch("ShowExam");
                            break;
                    }
                }
                if (!points.IsNullOrEmpty())
                    _pointsManager.ActivatePoints(points);
                // Releases the blackout, if one was shown, after the points are active.
                blackoutSig?.FireOperation();
                _reopenCurrentGroupMenu = reopenGroupMenu;
                _deactivateCurrentGroupMenu = deactivateGroupMenu;
                
                // Children without contact points are shown as groups rather than points.
                var groups = examRootCheckUp.Children.Where(c => !c.ContactPointNames.Any()).ToList();
                
                // Both panel actions start HideExam without awaiting it, then reopen or deactivate
                // the group menu respectively.
                await _universalPanel.BuildPhysicalExam(examRootCheckUp, groups, points, OnPointSelected,
                    () =>
                    {
                        HideExam(examRootCheckUp).Forget();
                        _reopenCurrentGroupMenu?.Invoke();
                    },
                    () =>
                    {
                        HideExam(examRootCheckUp).Forget();
                        _deactivateCurrentGroupMenu?.Invoke();
                    }, _caseMode);
            }
        }

        /// <summary>
        /// Selects the check-up with no DhType in the scenario's diagnostic data, then under
        /// blackout clears area targets and resets the patient pose.
        /// </summary>
        public async UniTaskVoid HideExam(CheckUpRef checkUp)
        {
            _universalPanel.ScenarioState.DiagnosticData.SelectCheckUp(checkUp, Opt<DhType>.None());
            var blackoutSig = await _blackout.ShowAndGetHideTask();
            _pointsManager.ClearAreaTargets();
            Supy.Get<AbcdeSignals.SetPatientPostToDefaultSignal>().Dispatch("HideExam");
            blackoutSig.FireOperation();
        }

        /// <summary>
        /// After this, ShowExam must run again before any point lookup, since the lookups read the
        /// root's Id.
        /// </summary>
        public virtual void Clear()
        {
            _currentActiveExamRootCheckUp = null;
            _deactivateCurrentGroupMenu = null;
            _reopenCurrentGroupMenu = null;
            _pointsManager.Clear();
            _pointsInteractor.Toggle(false);
        }
    }
}
