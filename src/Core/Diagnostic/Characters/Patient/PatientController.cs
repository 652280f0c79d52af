/*
 * Init indexes the hierarchy once (contact points, and every transform by name), and those
 * dictionaries later serve clothing, action points and bone lookup. Pose, hand, head, dialog and
 * examination tasks link their tokens to one _cts, so ResetCTS or destruction cancels them
 * together. A state change runs LaunchStateByName then LaunchState: wait for the hint panel,
 * register the trigger, map the state to an animation and point, fade, move, play, then rebake the
 * body collider for the new pose. Dialogs take turns on isDialogInProgress and share the hint
 * panel. Lab helpers flatten a check-up tree to find named values and post results to the tablet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Core.ArtificialIntelligence;
using Core.Blackout;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.PlayerManager;
using Core.SpeechKit;
using CrazyMinnow.SALSA;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Core.Diagnostic.Characters.Patient
{
    /// <summary>
    /// The patient of the clinical diagnostic scenario: places the model on the scene's action
    /// points, plays poses, hand and head layers, dresses and undresses it, speaks the dialog
    /// lines and hands the examination points to the physical exam controller.
    /// </summary>
    public class PatientController : MonoBehaviour
    {
        /// <summary>
        /// This is the transform that is moved onto action points and searched for Eyes and Salsa.
        /// When it is unassigned, the controller's own transform and game object are used instead.
        /// </summary>
        public Transform model;

        [Inject] private Speaker _speaker;
        /// <summary>
        /// May be null; LaunchState then changes poses without any fade.
        /// </summary>
        [Inject] private IBlackout _blackout;
        [Inject] private IPlayerManager _playerManager;

        private DiagnosticController _diagnosticController;
        /// <summary>
        /// When true, dialog answers are voiced as the parent and, if the parent controller has an
        /// audio source, played through it.
        /// </summary>
        private bool _isCaseWithParent;
        private Animator _animator;
        private Eyes _eyes;
        private AudioSource _audioSource;
        /// <summary>
        /// Both arrays start empty, so RebakeBodyCollider does nothing before Init.
        /// </summary>
        private SkinnedMeshRenderer[] _meshes = Array.Empty<SkinnedMeshRenderer>();
        private Collider[] _colliders = Array.Empty<Collider>();
        /// <summary>
        /// ResetCTS replaces this source. Tokens linked earlier stay tied to the old, cancelled
        /// one.
        /// </summary>
        private CancellationTokenSource _cts = new();

        // Direct children tagged "ContactPoint" keyed by name; the whole hierarchy keyed by name.
        private readonly Dictionary<string, Transform> _actionPointById = new();
        /// <summary>
        /// The first transform with a given name wins. Later duplicates are logged and ignored, so
        /// a lookup by name (clothes, nose) can never reach a duplicate.
        /// </summary>
        private readonly Dictionary<string, Transform> _allChildren = new();

        // Indices 0-3 are outer clothes, 4-5 underwear.
        private readonly string[] _patientClothes = { "Top", "Bottom", "Shoes", "Hat", "Pants", "Bra" };

        /// <summary>
        /// Together with LastActionPoint, this decides whether LaunchState has anything to do. It
        /// is null before the first pose, so the first launch always runs.
        /// </summary>
        private string _currentAnimName;
        /// <summary>
        /// The book state name that GetPatientPoseName reports. StandOnWeightScale also sets it, as
        /// well as LaunchStateByName.
        /// </summary>
        private string _currentStateName = string.Empty;
        /// <summary>
        /// The last doctor line started; StartDialogAsync skips a repeat of it. ResetCTS clears it
        /// and PatientAiSpeech nulls it.
        /// </summary>
        private string _lastPlayerText = string.Empty;
        private bool _isSkipDialogModeEnabled;
        private string _ckdText;
        private string _cholesterolText;

        /// <summary>
        /// The gate every dialog and ActivateExamination waits on. It is true for the whole of a
        /// dialog and cleared in its finally block.
        /// </summary>
        public bool isDialogInProgress;
        /// <summary>
        /// Starts true, but Init calls ApplyClothes directly, which sets it from the dress flag
        /// regardless of this default.
        /// </summary>
        public bool IsNaked { get; private set; } = true;
        public PatientActionPoint LastActionPoint { get; private set; }
        public PatientPose CurrentPosition { get; private set; }
        public Transform CurrentPointTransform { get; private set; }
        public string CurrentPositionHead = "HeadStraight";
        public string CurrentPositionHands = "HandsDown";
        /// <summary>
        /// Shown on the tablet only when above zero.
        /// </summary>
        public float CurrentPatientBMI;

        #region Initialize

        public void Init(DiagnosticController diagnosticController, bool isCaseWithParent)
        {
            _diagnosticController = diagnosticController;
            _isCaseWithParent = isCaseWithParent;

            // Only direct children are scanned here, so a contact point nested deeper never
            // becomes an action point.
            foreach (Transform child in transform)
            {
                if (child.CompareTag("ContactPoint"))
                    _actionPointById.TryAdd(child.name, child);
            }

            foreach (var child in GetComponentsInChildren<Transform>())
            {
                if (!_allChildren.TryAdd(child.name, child))
                    Debug.LogError($"[PatientAssetInit] -> FINDED DUPLICATE -> {child.name}");
            }

            _animator = GetComponentInChildren<Animator>();
            // AlwaysAnimate keeps the animator evaluating while the model is off-screen, so poses
            // and layer blends still progress.
            if (_animator != null)
                _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

            var modelObj = model != null ? model.gameObject : gameObject;
            _eyes = modelObj.GetComponentInChildren<Eyes>();
            var salsa = modelObj.GetComponentInChildren<Salsa>();
            // The lip-synced Salsa source is preferred. Otherwise the AudioSource on the model
            // object itself (not its children) is used, and one is added when absent.
            _audioSource = salsa != null && salsa.audioSrc != null
                ? salsa.audioSrc
                : modelObj.GetComponent<AudioSource>() ?? modelObj.AddComponent<AudioSource>();
            // The source is started only by the speaker on demand and plays each clip once.
            _audioSource.playOnAwake = false;
            _audioSource.loop = false;

            // Only the body renderers get a collider; _colliders is index-aligned with _meshes.
            _meshes = modelObj.GetComponentsInChildren<SkinnedMeshRenderer>()
                .Where(x => x.gameObject.name == "CC_Base_Body")
                .ToArray();
            // Each body mesh gets its own MeshCollider, filled later by RebakeBodyCollider. The
            // cast keeps the array typed as Collider while index i still matches _meshes[i].
            _colliders = _meshes.Select(x => (Collider)x.gameObject.AddComponent<MeshCollider>()).ToArray();

            // Without runtime data the patient starts dressed. ApplyClothes is called directly
            // instead of ShowClothes, so the state applies even when IsNaked already matches, and
            // it runs synchronously without a yield or rebake.
            ApplyClothes(_diagnosticController.RuntimeData == null || _diagnosticController.RuntimeData.IsPatientDressed);
        }

        /// <summary>
        /// Cancels every running pose, dialog and examination task of the patient.
        /// </summary>
        public void ResetCTS()
        {
            // Cancel first, so running tasks holding linked tokens stop, then replace the source,
            // so later Link calls get a live token.
            _cts.Cancel();
            _cts.Dispose();
            _cts = new CancellationTokenSource();
            // Clears the dialog gate and the repeat guard, so the next dialog starts at once and
            // is never skipped as a repeat.
            isDialogInProgress = false;
            _lastPlayerText = string.Empty;
        }

        private void OnDestroy()
        {
            _cts.Cancel();
            _cts.Dispose();
        }

        /// <summary>
        /// The returned token is cancelled by either the patient's source (ResetCTS, OnDestroy) or
        /// the caller's token, whichever comes first.
        /// </summary>
        private CancellationToken Link(CancellationToken token) =>
            CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, token).Token;

        #endregion

        #region Clothes

        /// <summary>
        /// Dresses (true) or undresses (false) the patient, then rebakes the body collider.
        /// </summary>
        public async UniTask ShowClothes(bool val, CancellationToken token = default)
        {
            // The clothes switch happens at once. The collider is rebaked one Update later, and a
            // cancellation during that yield skips the rebake.
            ShowClothesHelper(val);
            await UniTask.Yield(PlayerLoopTiming.Update, Link(token));
            RebakeBodyCollider();
        }

        /// <summary>
        /// The change runs only in two cases: dressing while naked (val true, IsNaked true) and
        /// undressing while dressed (val false, IsNaked false). Any other pair is already in place.
        /// </summary>
        private void ShowClothesHelper(bool val)
        {
            // Acts only on a real change.
            if (IsNaked != val)
                return;

            ApplyClothes(val);
        }

        private void ApplyClothes(bool val)
        {
            // IsNaked follows the request even when some clothing objects are missing from the
            // hierarchy.
            IsNaked = !val;
            for (var i = 0; i < _patientClothes.Length; i++)
            {
                // With val true, Top, Bottom, Shoes and Hat (indices 0-3) show, and Pants and Bra
                // hide. With val false it is the reverse, so the underwear stays visible. Names
                // not found are skipped.
                if (_allChildren.TryGetValue(_patientClothes[i], out var cloth) && cloth != null)
                    cloth.gameObject.SetActive(i < 4 ? val : !val);
            }
        }

        #endregion

        #region Poses

        /// <summary>
        /// Launches the patient state with this id from the book's patient states.
        /// </summary>
        public async UniTask LaunchPatientStateById(int id, bool doctorSpeak, bool withRegister = true,
            CancellationToken token = default, bool skipBlackout = false)
        {
            // An unknown id falls back to "PatientStand", which is still registered as a trigger
            // when withRegister is set.
            var state = _diagnosticController.DbRef.SourceLoader.PatientStateCaseList.FirstOrDefault(s => s.Id == id);
            if (state == null)
            {
                Debug.LogError($"[PatientController] Unknown patient state id: {id}, will use PatientStand");
                await LaunchStateByName("PatientStand", withRegister, skipBlackout, token);
                return;
            }

            // state.State is the book state name; GetAnimationOfState turns it into an animation
            // and a point.
            await LaunchStateByName(state.State, withRegister, skipBlackout, token);
        }

        private async UniTask LaunchStateByName(string stateName, bool withRegister, bool skipBlackout,
            CancellationToken token)
        {
            // Linked first, so the wait, the fade and the pose all stop on ResetCTS.
            token = Link(token);
            // A pose change waits until the message hint panel is no longer active.
            await UniTask.WaitUntil(() => !_diagnosticController.messageHintController.IsActive, cancellationToken: token);

            // The trigger is registered under the book state name before anything moves, even when
            // LaunchState then finds the pose unchanged.
            if (withRegister)
                _diagnosticController.checkTableController.RegisterTriggerInvoke(stateName);

            var (animName, pointId) = GetAnimationOfState(stateName);
            // Set before LaunchState, so it holds the requested state even when LaunchState
            // returns early or is cancelled.
            _currentStateName = stateName;
            await LaunchState(animName, pointId, skipBlackout, token);
            // Runs after LaunchState returns, and is skipped when it was cancelled.
            RebakeBodyCollider();
        }

        /// <summary>
        /// Maps a book state name ("PatientSit", "PatientLieLeftSide", ...) to its animation and
        /// action point.
        /// </summary>
        private static (string animName, string pointId) GetAnimationOfState(string stateName)
        {
            // The order of checks matters. Any name with "stand" wins. "forward" comes before
            // "sit", so "PatientSitForward" gives sit_lean_forward. "painful", the sides and
            // "knee" come before the generic "lie"/"lay". For example, "PatientLieLeftSide"
            // lowercases to "patientlieleftside": it has no stand, forward, sit or painful, but
            // contains "left", so it gives lie_left_side on LayDownPoint.
            var s = (stateName ?? string.Empty).ToLowerInvariant();
            if (s.Contains("stand")) return ("stand", "StandPoint");
            if (s.Contains("forward")) return ("sit_lean_forward", "SitPoint");
            if (s.Contains("sit")) return ("sit", "SitPoint");
            if (s.Contains("painful")) return ("painfulabdomen", "LayDownPoint");
            if (s.Contains("left")) return ("lie_left_side", "LayDownPoint");
            if (s.Contains("right")) return ("lie_right_side", "LayDownPoint");
            if (s.Contains("knee")) return ("lie_down_knees", "LayDownPoint");
            if (s.Contains("flat")) return ("lie_flat", "LayDownPoint");
            if (s.Contains("lie") || s.Contains("lay")) return ("lie_down", "LayDownPoint");
            Debug.LogError($"[PatientController] Unknown patient state for diagnostic: {stateName}, will use stand");
            return ("stand", "StandPoint");
        }

        /// <summary>
        /// Fades to black unless skipped, places the model on the action point and plays the
        /// pose. Nothing happens when both the pose and the point are unchanged.
        /// </summary>
        private async UniTask LaunchState(string animName, string actionPointId, bool skipBlackout, CancellationToken token)
        {
            // The id becomes the enum used for the unchanged check; an unknown id gives
            // PatientActionPoint.None.
            var newPoint = GetPatientActionPointByID(actionPointId);
            if (_currentAnimName == animName && newPoint == LastActionPoint)
                return;

            var newPose = GetPatientPoseByName(animName);
            // Lying-to-lying changes never fade to black.
            skipBlackout |= IsLying(CurrentPosition) && IsLying(newPose);
            // The blackout is awaited first, so the screen is covered before anything moves.
            // FireOperation in the finally block releases it even when the move fails or is
            // cancelled.
            var blackoutSignals = skipBlackout || _blackout == null ? null : await _blackout.ShowAndGetHideTask();

            try
            {
                // Recorded first, so the unchanged check at the top and IsLying see the new pose
                // even if the move below is cancelled.
                _currentAnimName = animName;
                CurrentPosition = newPose;
                // The gaze is released while the model jumps to its new place.
                FollowPlayer(false, false);

                // When the point id has no transform under the patient, the model stays where it
                // is and LastActionPoint keeps its old value, but the pose still plays.
                if (_actionPointById.TryGetValue(actionPointId, out var point) && point != null)
                {
                    LastActionPoint = newPoint;
                    CurrentPointTransform = point;
                    (model != null ? model : transform).SetPositionAndRotation(point.position, point.rotation);
                    // Waits for a physics step after the move, before the animation starts.
                    await UniTask.WaitForFixedUpdate(token);
                }

                if (_animator != null)
                {
                    _animator.Play(animName);
                    // Every pose played here straightens the head.
                    await ControlHead("HeadStraight", token);
                }

                // Lying, leaning-forward and painful poses count as face down, and the patient
                // then neither looks at the player nor turns the head. For example, "sit" follows
                // with body and head, while "lie_flat" releases the gaze.
                var faceDown = animName.Contains("lie") || animName.Contains("sit_lean_forward") || animName.Contains("painful");
                FollowPlayer(!faceDown, !faceDown);
                // Waits for the end of the frame's last late update before the finally block
                // releases the blackout.
                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, token);
            }
            finally
            {
                blackoutSignals?.FireOperation();
            }

            // The hide wait happens only when a blackout was shown; cancellation throws out of it.
            if (blackoutSignals != null)
                await UniTask.WaitUntil(() => blackoutSignals.HideSignal, cancellationToken: token);
        }

        /// <summary>
        /// Puts the patient, standing, on the weight scale.
        /// </summary>
        public async UniTask StandOnWeightScale(CancellationToken token = default)
        {
            // The hands are lowered first. The state is recorded as "PatientStand" so check-ups
            // see a standing patient. There is no fade (skipBlackout is true) and no trigger
            // registration.
            token = Link(token);
            await ControlHands("HandsDown", token);
            _currentStateName = "PatientStand";
            await LaunchState("stand", "WeightPoint", true, token);
            RebakeBodyCollider();
        }

        /// <summary>
        /// The name of the current book state, the same names the check-ups' states use.
        /// </summary>
        public string GetPatientPoseName() => _currentStateName;

        /// <summary>
        /// PainfulAbdomen counts as lying. Together with SitLeanForward, this set decides when
        /// SetHeadActiveStatus forces the head off.
        /// </summary>
        private static bool IsLying(PatientPose pose) => pose is PatientPose.LieDown or PatientPose.LieFlat
            or PatientPose.LieLeftSide or PatientPose.LieRightSide or PatientPose.LieWithKnees or PatientPose.PainfulAbdomen;

        private static PatientActionPoint GetPatientActionPointByID(string actionPointID)
        {
            // Matching ignores case and surrounding spaces; "weightpoint" maps to
            // WeightScalePoint.
            return (actionPointID ?? string.Empty).ToLower().Trim() switch
            {
                "sitpoint" => PatientActionPoint.SitPoint,
                "laydownpoint" => PatientActionPoint.LayDownPoint,
                "standpoint" => PatientActionPoint.StandPoint,
                "weightpoint" => PatientActionPoint.WeightScalePoint,
                _ => PatientActionPoint.None
            };
        }

        private static PatientPose GetPatientPoseByName(string poseName)
        {
            return (poseName ?? string.Empty).ToLower().Trim() switch
            {
                "sit" => PatientPose.SitDown,
                "lie_down" => PatientPose.LieDown,
                "lie_flat" => PatientPose.LieFlat,
                "sit_lean_forward" => PatientPose.SitLeanForward,
                "lie_left_side" => PatientPose.LieLeftSide,
                "lie_right_side" => PatientPose.LieRightSide,
                "lie_down_knees" => PatientPose.LieWithKnees,
                "painfulabdomen" => PatientPose.PainfulAbdomen,
                "stand" => PatientPose.Stand,
                _ => PatientPose.None
            };
        }

        /// <summary>
        /// Bakes the current skinned pose into each body collider.
        /// </summary>
        public void RebakeBodyCollider()
        {
            // _colliders was built from _meshes, so index i pairs a renderer with its collider.
            for (var i = 0; i < _meshes.Length; i++)
            {
                if (_meshes[i] == null)
                    continue;

                // A fresh Mesh is baked from the current skinned pose on each call and assigned as
                // the collider's sharedMesh.
                var mesh = new Mesh();
                _meshes[i].BakeMesh(mesh);
                if (_colliders[i] is MeshCollider meshCollider && meshCollider != null)
                    meshCollider.sharedMesh = mesh;
            }
        }

        #endregion

        #region Anim commands

        /// <summary>
        /// Plays a pose, hand, head or clothes command. Parent-only commands do nothing here.
        /// </summary>
        public async UniTask ActivateAnimCommand(PatientAnimCommands command, bool withRegister = true,
            CancellationToken token = default)
        {
            // Linked, then yields once to the player loop before acting and once more after
            // registering.
            token = Link(token);
            await UniTask.Yield(token);

            var registerID = string.Empty;
            switch (command)
            {
                case PatientAnimCommands.Stand:
                    await LaunchStateByName("PatientStand", withRegister, false, token);
                    break;
                case PatientAnimCommands.SitDown:
                    await LaunchStateByName("PatientSit", withRegister, false, token);
                    break;
                case PatientAnimCommands.SitForward:
                    await LaunchStateByName("PatientSitForward", withRegister, false, token);
                    break;
                case PatientAnimCommands.LieDown:
                    await LaunchStateByName("PatientLieDown", withRegister, false, token);
                    break;
                case PatientAnimCommands.LieDownLeft:
                    await LaunchStateByName("PatientLieLeftSide", withRegister, false, token);
                    break;
                case PatientAnimCommands.LieDownRight:
                    await LaunchStateByName("PatientLieRightSide", withRegister, false, token);
                    break;
                case PatientAnimCommands.LieWithKnees:
                    await LaunchStateByName("PatientLieWithKnees", withRegister, false, token);
                    break;
                case PatientAnimCommands.Painful:
                    await LaunchStateByName("PatientPainfulAbdomen", withRegister, false, token);
                    break;
                // From any point other than the weight scale, SittingOnChair launches and
                // registers nothing.
                case PatientAnimCommands.SittingOnChair:
                    // After the scale the patient goes back to the chair.
                    if (LastActionPoint == PatientActionPoint.WeightScalePoint)
                        await LaunchStateByName("PatientSit", withRegister, false, token);
                    break;
                case PatientAnimCommands.HandsDown:
                case PatientAnimCommands.HandsWeightScales:
                    await ControlHands("HandsDown", token);
                    // HandsWeightScales lowers the hands like HandsDown, but leaves registerID
                    // empty, so nothing is registered.
                    registerID = command == PatientAnimCommands.HandsDown ? "HandsDown" : string.Empty;
                    break;
                case PatientAnimCommands.HandsBehindHead:
                    await ControlHands("HandsBehindHead", token);
                    registerID = "HandsBehindHead";
                    break;
                case PatientAnimCommands.HandsForwardPalmUp:
                    await ControlHands("HandsForwardPalmsUp", token);
                    registerID = "HandsForwardPalmsUp";
                    break;
                case PatientAnimCommands.HandsForwardPalmDown:
                    await ControlHands("HandsForwardPalmsDown", token);
                    registerID = "HandsForwardPalmsDown";
                    break;
                case PatientAnimCommands.HandsOnChest:
                    await ControlHands("HandsOnChest", token);
                    registerID = "HandsOnChest";
                    break;
                case PatientAnimCommands.HeadStraight:
                    await ControlHead("HeadStraight", token);
                    registerID = "HeadStraight";
                    break;
                case PatientAnimCommands.HeadRight:
                    await ControlHead("HeadRight", token);
                    registerID = "HeadRight";
                    break;
                case PatientAnimCommands.HeadLeft:
                    await ControlHead("HeadLeft", token);
                    registerID = "HeadLeft";
                    break;
                case PatientAnimCommands.Undress:
                    await ShowClothes(false, token);
                    break;
                case PatientAnimCommands.Dress:
                    await ShowClothes(true, token);
                    break;
                // ObjectiveExamination registers no trigger.
                case PatientAnimCommands.ObjectiveExamination:
                    // The patient faces the doctor with the hands and head in their rest position.
                    await ControlHands("HandsDown", token);
                    await ControlHead("HeadStraight", token);
                    FollowPlayer(true, true, null, true);
                    break;
            }

            // Only hand and head commands register here, with the extra flags set. Pose triggers
            // are registered inside LaunchStateByName.
            if (!string.IsNullOrEmpty(registerID) && withRegister)
                _diagnosticController.checkTableController.RegisterTriggerInvoke(registerID, true, true, true);

            await UniTask.Yield(token);
        }

        /// <summary>
        /// Blends the "Hands" layer in over about a second, or out for HandsDown.
        /// </summary>
        private async UniTask ControlHands(string state, CancellationToken token)
        {
            // Without an animator, only the recorded hand position changes.
            if (_animator == null)
            {
                CurrentPositionHands = state;
                return;
            }

            var layerIndex = _animator.GetLayerIndex("Hands");
            (float from, float to) weights;
            if (state == "HandsDown")
            {
                // A layer weight near zero means the hands are already down, so there is no blend,
                // only the record and the rebake.
                if (Math.Abs(_animator.GetLayerWeight(layerIndex)) < 0.1f)
                {
                    CurrentPositionHands = state;
                    RebakeBodyCollider();
                    return;
                }

                weights = (1f, 0f);
            }
            else
            {
                // The same hand state is already on the layer; this returns without updating
                // CurrentPositionHands or rebaking.
                if (_animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(state))
                    return;

                // From another raised pose, the hands first go fully down, then the new pose
                // blends in. For example, HandsOnChest to HandsBehindHead takes two blends of
                // about a second each.
                if (Math.Abs(_animator.GetLayerWeight(layerIndex) - 1f) < 0.1f)
                    await ControlHands("HandsDown", token);

                _animator.Play(state, layerIndex);
                weights = (0f, 1f);
            }

            // A speed of 1 makes the blend last about one second (see BlendLayer).
            await BlendLayer(layerIndex, weights.from, weights.to, 1f, token);
            // After blending out, the layer is set back to "Idle", so the next IsName check does
            // not still see the old hand pose.
            if (state == "HandsDown")
                _animator.Play("Idle", layerIndex);

            CurrentPositionHands = state;
            RebakeBodyCollider();
        }

        /// <summary>
        /// Turns the head with the "Head" layer (to 0.7 weight), or back to straight.
        /// </summary>
        private async UniTask ControlHead(string state, CancellationToken token)
        {
            // Recorded before any early return, so it changes even without an animator.
            CurrentPositionHead = state;
            if (_animator == null)
                return;

            var layerIndex = _animator.GetLayerIndex("Head");
            if (state == "HeadStraight")
            {
                // The head blends back only when the layer is actually turned. The Eyes head
                // control is then switched on again, subject to the pose rule in
                // SetHeadActiveStatus.
                if (Math.Abs(_animator.GetLayerWeight(layerIndex)) >= 0.1f)
                {
                    await BlendLayer(layerIndex, _animator.GetLayerWeight(layerIndex), 0f, 0.85f, token);
                    _animator.Play("Idle", layerIndex);
                }

                SetHeadActiveStatus(true);
                RebakeBodyCollider();
                return;
            }

            // The same head turn is already on the layer; this returns without a blend or rebake.
            if (_animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(state))
                return;

            // The Eyes head control is switched off before the layer turns the head, and
            // HeadStraight switches it back on.
            SetHeadActiveStatus(false);
            _animator.Play(state, layerIndex);
            // Blends from the current weight to 0.7, so the animated turn is only partly applied.
            await BlendLayer(layerIndex, _animator.GetLayerWeight(layerIndex), 0.7f, 0.85f, token);
            RebakeBodyCollider();
        }

        /// <summary>
        /// Each frame, elapsed grows by deltaTime × speed, and the loop ends once it passes 1, so
        /// the blend lasts about 1/speed seconds: speed 1 gives about 1 s, and 0.85 about 1.18 s.
        /// SmoothStep eases both ends. The final SetLayerWeight lands exactly on the target.
        /// Cancellation throws out before it, leaving the weight partway.
        /// </summary>
        private async UniTask BlendLayer(int layerIndex, float from, float to, float speed, CancellationToken token)
        {
            var elapsed = 0f;
            while (elapsed <= 1f)
            {
                _animator.SetLayerWeight(layerIndex, Mathf.SmoothStep(from, to, elapsed));
                elapsed += Time.deltaTime * speed;
                await UniTask.Yield(token);
            }

            _animator.SetLayerWeight(layerIndex, to);
        }

        /// <summary>
        /// In lying, leaning and painful poses the head look stays off whatever is asked.
        /// </summary>
        public void SetHeadActiveStatus(bool status)
        {
            if (_eyes == null)
                return;

            // For example, a lying patient asked for true still gets false.
            if (IsLying(CurrentPosition) || CurrentPosition == PatientPose.SitLeanForward)
                status = false;

            _eyes.EnableHead(status);
        }

        /// <summary>
        /// followBody: the gaze goes to targetFromPlayer, or to the player when none is given;
        /// otherwise it is released. followHead lets the head turn with it. lookAtNose makes the
        /// look straight, without the gaze wandering.
        /// </summary>
        public void FollowPlayer(bool followBody, bool followHead, Transform targetFromPlayer = null, bool lookAtNose = false)
        {
            if (_eyes == null)
                return;

            // An explicit target overrides the player's look target. With followBody but no player
            // manager, the target becomes null.
            _eyes.lookTarget = !followBody
                ? null
                : targetFromPlayer != null ? targetFromPlayer : _playerManager?.GetLookTarget();
            _eyes.useAffinity = !lookAtNose;
            SetHeadActiveStatus(followHead);
        }

        /// <summary>
        /// The nose bone of the model (the head when the rig has none), for camera framing.
        /// </summary>
        public Transform GetNoseTransform()
        {
            // Returns the value of the first lowercased name containing the part. With several
            // matches, the choice follows the dictionary's enumeration order, not the hierarchy.
            Transform Find(string part) => _allChildren
                .Where(child => child.Key.ToLowerInvariant().Contains(part))
                .Select(child => child.Value)
                .FirstOrDefault();

            // Falls back from nose to head to model, and then to the controller's own transform.
            return Find("nose") ?? Find("head") ?? (model != null ? model : transform);
        }

        #endregion

        #region Dialog

        public void SetSkipDialogModeEnabled(bool enabledStatus)
        {
            // Skip mode silences speech and hides the panel, but triggers are still registered.
            _isSkipDialogModeEnabled = enabledStatus;
        }

        private CharacterType SpeakerType => _isCaseWithParent ? CharacterType.ParentOfPatient : CharacterType.Patient;

        /// <summary>
        /// The parent's audio source is used only when the case has a parent and that source
        /// exists; otherwise the patient's own source is used.
        /// </summary>
        private AudioSource SpeakerSource =>
            _isCaseWithParent && _diagnosticController.assets.parentController != null &&
            _diagnosticController.assets.parentController.audioSource != null
                ? _diagnosticController.assets.parentController.audioSource
                : _audioSource;

        /// <summary>
        /// Speaks the doctor's line and the patient's answer, then registers the id as a trigger.
        /// In skip-dialog mode nothing is shown or spoken, but the id is still registered.
        /// </summary>
        public async UniTask StartDialogAsync(string id, string playerText, string patientText,
            bool withCheckingPrevious = true, CancellationToken cancellationToken = default)
        {
            // With checking on, a playerText that passes IsCorrect and equals _lastPlayerText
            // returns at once, and nothing is spoken or registered.
            if (withCheckingPrevious && playerText.IsCorrect() && _lastPlayerText == playerText)
                return;

            var token = Link(cancellationToken);
            // Current speech stops first. Then the call waits for any running dialog to end and
            // the hint panel to close, and either wait throws on cancellation.
            _speaker.StopSpeaking();
            await UniTask.WaitUntil(() => !isDialogInProgress, cancellationToken: token);
            await UniTask.WaitUntil(() => !_diagnosticController.messageHintController.IsActive, cancellationToken: token);

            // The guard and gate are set only after the waits, so a cancelled wait leaves them
            // untouched.
            _lastPlayerText = playerText;
            isDialogInProgress = true;
            try
            {
                // Speech runs when not skipping and either line passes IsCorrect. SpeakLine checks
                // each text again, so a missing half stays silent.
                if (!_isSkipDialogModeEnabled && (playerText.IsCorrect() || patientText.IsCorrect()))
                {
                    // While speaking, the patient looks straight at the player without the gaze
                    // wandering. Afterwards the gaze keeps following, with wandering back on.
                    FollowPlayer(true, true, null, true);
                    _diagnosticController.messageHintController.SetActivePanel(true);
                    await SpeakLine(playerText, CharacterType.Doctor, null, token);
                    await SpeakLine(patientText, SpeakerType, SpeakerSource, token);
                    FollowPlayer(true, true);
                }

                // Dialog buttons are tracked as "dialog_" plus their id; "continue" stands alone.
                if (id.IsCorrect())
                    _diagnosticController.checkTableController.RegisterTriggerInvoke(
                        id == Config.ContinueTriggerId ? id : "dialog_" + id, true, true, true);
            }
            finally
            {
                // The finally block clears the panel and the gate even on cancellation, so dialogs
                // waiting on isDialogInProgress can go on.
                _diagnosticController.messageHintController.SetText(string.Empty, CharacterType.None);
                _diagnosticController.messageHintController.SetActivePanel(false);
                isDialogInProgress = false;
            }
        }

        private async UniTask SpeakLine(string text, CharacterType characterType, AudioSource source, CancellationToken token)
        {
            if (!text.IsCorrect() || _isSkipDialogModeEnabled)
                return;

            // Case variables are filled in before the text is shown and spoken, so the panel and
            // the speaker get the same text.
            _diagnosticController.FormatCaseVariables(ref text);
            _diagnosticController.messageHintController.SetText(text, characterType);
            // Doctor lines pass a null source; patient and parent lines pass SpeakerSource.
            await _speaker.SpeakPreloaded(text, characterType, source, token);
            // A 0.2 s pause follows each spoken line and also respects cancellation.
            await UniTask.Delay(TimeSpan.FromSeconds(0.2f), cancellationToken: token);
        }

        /// <summary>
        /// Shows and plays an answer generated by the language model.
        /// </summary>
        public async UniTask PatientAiSpeech(LlmTtsDialog dialog, CancellationToken cancellationToken = default)
        {
            var token = Link(cancellationToken);
            _speaker.StopSpeaking();
            // Unlike StartDialogAsync, this does not wait for the hint panel to close.
            await UniTask.WaitUntil(() => !isDialogInProgress, cancellationToken: token);

            // The next scripted line is never skipped as a repeat after a generated answer.
            _lastPlayerText = null;
            isDialogInProgress = true;
            try
            {
                if (!_isSkipDialogModeEnabled)
                {
                    var text = dialog.Answer;
                    _diagnosticController.FormatCaseVariables(ref text);
                    FollowPlayer(true, true, null, true);
                    _diagnosticController.messageHintController.SetActivePanel(true);
                    _diagnosticController.messageHintController.SetText(text, SpeakerType);
                    // The clip is fetched only after the text is already on the panel.
                    var clip = await dialog.GetAudioClip(token);
                    await _speaker.SpeakAudioClip(dialog.Answer, clip, SpeakerSource, token);
                    FollowPlayer(true, true);
                }
            }
            finally
            {
                _diagnosticController.messageHintController.SetText(string.Empty, CharacterType.None);
                _diagnosticController.messageHintController.SetActivePanel(false);
                isDialogInProgress = false;
            }
        }

        #endregion

        #region Examination

        /// <summary>
        /// Shows the contact points of one examination (palpation, percussion, visual exam...)
        /// for one contact-point group, or for every group when groupId is empty.
        /// </summary>
        public async UniTask ActivateExamination(string examId, string groupId = null, bool isLivePalpConnected = false)
        {
            // Uses only the patient's own token, so ResetCTS cancels the wait.
            var token = _cts.Token;
            await UniTask.WaitUntil(() => !isDialogInProgress, cancellationToken: token);

            // A groupId that passes IsCorrect narrows the search to that group; otherwise every
            // key of ContactPointGroupIds is searched.
            var groups = groupId.IsCorrect()
                ? new List<string> { groupId }
                : _diagnosticController.DbRef.ContactPointGroupIds.Keys.ToList();

            var points = new List<CheckUpRef>();
            var options = new List<CheckUpRef>();
            foreach (var group in groups)
            {
                var (allContactPoints, choiceOptions) =
                    GetPhysicalExamPointsNewUI(group, examId, _diagnosticController.DbRef, _diagnosticController);
                points.AddRange(allContactPoints);
                options.AddRange(choiceOptions);
            }

            // groupId is passed on as given, even when it was empty and every group was searched.
            _diagnosticController.physicalExamController.ActivateExamination(examId, groupId, points, options,
                isLivePalpConnected);
        }

        /// <summary>
        /// allContactPoints: the book's check-ups of the examination that sit on the body in this
        /// contact-point group (a search stops at the first check-up with contact points).
        /// choiceOptions: the findings of this case under those points; in learning mode the
        /// findings the case forbids are left out.
        /// </summary>
        public static (List<CheckUpRef> allContactPoints, List<CheckUpRef> choiceOptions) GetPhysicalExamPointsNewUI(
            string groupId, string examId, DbRef dbRef, DiagnosticController diagnosticController)
        {
            var allContactPoints = new List<CheckUpRef>();
            var choiceOptions = new List<CheckUpRef>();
            // An unknown exam id returns two empty lists.
            if (!dbRef.CheckUpsRef.CheckUpsById.TryGetValue(examId, out var exam))
                return (allContactPoints, choiceOptions);

            CollectPoints(exam, groupId, allContactPoints);

            // Without runtime data, the points are returned with no options.
            var runtimeData = diagnosticController.RuntimeData;
            if (runtimeData == null)
                return (allContactPoints, choiceOptions);

            foreach (var point in allContactPoints)
            {
                if (!runtimeData.CheckUpsById.TryGetValue(point.Id, out var casePoint))
                    continue;

                // A case check-up with children offers its children as findings; a leaf offers
                // itself. For example, a point with three child findings gives three options,
                // minus any forbidden ones in learning mode.
                var findings = casePoint.Children.Count > 0 ? casePoint.Children : new List<CheckUpRef> { casePoint };
                choiceOptions.AddRange(findings.Where(f =>
                    !(diagnosticController.IsLearningMode && runtimeData.CaseOptionsCheckUps.Contains(f.Id))));
            }

            return (allContactPoints, choiceOptions);
        }

        private static void CollectPoints(CheckUpRef checkUp, string groupId, List<CheckUpRef> result)
        {
            // On each branch, the recursion stops at the first node with contact point names. That
            // node counts only when its group id equals groupId, and its children are never
            // searched.
            if (checkUp.ContactPointNames != null && checkUp.ContactPointNames.Any())
            {
                if (checkUp.ContactPointGroupId.IsSome(out var id) && id == groupId)
                    result.Add(checkUp);
                return;
            }

            foreach (var child in checkUp.Children)
                CollectPoints(child, groupId, result);
        }

        #endregion

        #region Lab derived values

        /// <summary>
        /// For a lipid panel (one of Config.Cholesterol.CholesterolIds) with total and HDL
        /// cholesterol values, works out the atherogenic coefficient (total - HDL) / HDL.
        /// </summary>
        public void Generate_CholesterolInfo_IfNeeded(CheckUpRef fullCheckUp)
        {
            if (fullCheckUp == null || !Config.Cholesterol.CholesterolIds.Contains(fullCheckUp.Id))
                return;

            var values = Flatten(fullCheckUp).ToList();
            var hdl = FindValue(values, "hdl", "лпвп", "высокой плотности");
            var total = FindValue(values, "total", "общий", "general");
            // "hdl is not > 0f" holds for null, zero and negatives, so the ratio is worked out
            // only with a positive HDL and some total.
            if (hdl is not > 0f || total is null)
                return;

            var ratio = LabSelectorController.Calculator_Cholesterol_HDLratio(total.Value, hdl.Value);
            // Formatted with the invariant culture, so the decimal separator is always a dot. The
            // text is kept in _cholesterolText.
            _cholesterolText = $"{fullCheckUp.Name}: {ratio.ToString(CultureInfo.InvariantCulture)}";
            ShowLabInfoInIPad(_cholesterolText, "Cholesterol");
        }

        /// <summary>
        /// For a check-up that carries serum creatinine (µmol/l), works out the CKD-EPI eGFR of
        /// this patient.
        /// </summary>
        public void Generate_CKD_EPI_IfNeeded(CheckUpRef fullCheckUp)
        {
            var patient = _diagnosticController.RuntimeData?.Patient;
            if (fullCheckUp == null || patient == null)
                return;

            var creatinine = FindValue(Flatten(fullCheckUp).ToList(), "creatinin", "креатинин");
            if (creatinine is not > 0f)
                return;

            // Any gender id other than 1 is passed as male.
            var isMale = patient.AgePeriod.Gender.Id != 1;
            var raceName = patient.Race?.Name?.ToLowerInvariant() ?? string.Empty;
            // The race flag comes from substrings of the lowercased race name; a missing race
            // gives false.
            var isBlackRace = raceName.Contains("black") || raceName.Contains("негр") || raceName.Contains("african");
            var eGfr = LabSelectorController.Calculate_eGFR(creatinine.Value, isMale, patient.Age, isBlackRace);
            _ckdText = $"eGFR (CKD-EPI): {eGfr.ToString(CultureInfo.InvariantCulture)}";
            // Shown through ShowCkDinIPad, which also re-posts the BMI line.
            ShowCkDinIPad();
        }

        /// <summary>
        /// Shows the body mass index and, once worked out, the eGFR on the tablet.
        /// </summary>
        public void ShowCkDinIPad()
        {
            if (CurrentPatientBMI > 0f)
                ShowLabInfoInIPad($"{TextData.Get(95)}: {CurrentPatientBMI.ToString(CultureInfo.InvariantCulture)}", "BMI");
            // _ckdText stays null until Generate_CKD_EPI_IfNeeded has produced an eGFR.
            if (_ckdText.IsCorrect())
                ShowLabInfoInIPad(_ckdText, "CKD");
        }

        private void ShowLabInfoInIPad(string text, string labelId)
        {
            var iPad = _diagnosticController.GetIPadUniversal();
            // With no tablet, nothing is shown, but the texts stay in their fields.
            if (iPad != null)
                iPad.GenerateOrUpdateText(text, "CommonInfo", labelId);
        }

        private static IEnumerable<CheckUpRef> Flatten(CheckUpRef checkUp)
        {
            // Pre-order traversal: the check-up itself first, then each child's subtree
            // depth-first, so FindValue tries nodes nearer the top of each branch before their
            // descendants.
            yield return checkUp;
            foreach (var child in checkUp.Children.SelectMany(Flatten))
                yield return child;
        }

        private static float? FindValue(List<CheckUpRef> checkUps, params string[] nameParts)
        {
            foreach (var checkUp in checkUps)
            {
                var name = checkUp.Name?.ToLowerInvariant() ?? string.Empty;
                // An entry must contain one of the name parts in its lowercased name and carry
                // unit data, or it is skipped.
                if (!nameParts.Any(name.Contains) || !checkUp.UnitData.IsSome(out var unitData))
                    continue;

                // Commas become dots before parsing, so "1,3" reads as 1.3. An unparseable value
                // moves the search on to the next matching entry.
                var raw = (unitData.Val ?? string.Empty).Replace(',', '.').Trim();
                if (float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    return value;
            }

            return null;
        }

        #endregion
    }
}
