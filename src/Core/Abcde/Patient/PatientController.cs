/*
 * Drives a patient avatar's body from global signals: it moves it between named animator poses,
 * eases eyelid blend shapes and the jaw, toggles eye behaviours, and shows or hides prop child
 * objects. Awake subscribes every handler and OnDestroy removes the same set. Handlers start
 * UniTask work and do not wait for it. Changes that need a blackout wait for the blackout call to
 * return, apply the change, and then call FireOperation on the object it returned.
 */
using System;
using System.Collections.Generic;
using Core.Blackout;
using UnityEngine;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using Core.Abcde.Models.ActionModels;
using static Core.Abcde.AbcdeSignals;
using Core.Abcde.Patient;
using System.Threading;
using Supyrb;

namespace Core.Abcde.Patient
{
	public class PatientController : MonoBehaviour
	{
		/// <summary>
		/// Every pose change and the Speed and Breath layer edits go through this one animator.
		/// Pose names must match state names on layer 0.
		/// </summary>
		public Animator animator;
		public CrazyMinnow.SALSA.Eyes eyes;
		public CrazyMinnow.SALSA.Salsa salsa;
		/// <summary>
		/// Looked up by exact name ("CC_Game_Eye", "CC_Base_JawRoot") and only read in this class,
		/// so it must be filled before eye or mouth signals arrive. A missing key throws.
		/// </summary>
		public Dictionary<string, Transform> AllChildren;
		public Transform frontLookAim;
		public AudioSource audioSource;

		// Patient poses
		public static readonly string[] ValidPoses =
		{
			"Lie_ambulance", "lie_right_side", "lie_down_knees", "lie_left_side", "lie_flat", "lie_right_anim", "lie_down"
		};

		/// <summary>
		/// Both aliases index into ValidPoses, so reordering that array changes which pose they
		/// name.
		/// </summary>
		public static readonly string LieLeftSidePose = ValidPoses[3];
		public static readonly string LieRightSideAnim = ValidPoses[5];

		/// <summary>
		/// States listed here are played backwards to their start before another pose is entered,
		/// instead of being cut off.
		/// </summary>
		private readonly string[] _nonCycledAnimations = new[]
		{
			"lie_right_anim"
		};

		// Animations
		private static readonly int Speed = Animator.StringToHash("Speed");

		private SetPatientPoseSignal _setPatientPoseSignal;
		private SetPatientPostToDefaultSignal _setPatientPostToDefaultSignal;
		private SetPatientEyeNarrowSignal _setPatientEyeNarrowSignal;
		private SetPatientChildToggleSignal _setPatientChildToggleSignalSignal;
		private ToggleMouthSignal _toggleMouthSignal;
		private ToggleEyeBlinkingSignal _toggleEyeBlinkingSignal;

		/// <summary>
		/// Holds the single running jaw tween. A new mouth toggle cancels and replaces it, so two
		/// tweens never fight over the jaw.
		/// </summary>
		private CancellationTokenSource _jawRotationCts;

		private const string LEyeNarrowBlendShapeName = "r_eye_narrow";
		private const string REyeNarrowBlendShapeName = "l_eye_narrow";
		
		private string _defaultPose;
		private PatientActionReactor _patientActionReactorSignal;

		/// <summary>
		/// Each listener added here has a matching removal in OnDestroy. Adding a signal needs both
		/// sides, or a destroyed controller keeps receiving calls.
		/// </summary>
		protected virtual void Awake()
		{
			Supyrb.Signals.Get(out _setPatientPoseSignal);
			_setPatientPoseSignal.AddListener(SetPose);
			Supyrb.Signals.Get(out _setPatientPostToDefaultSignal);
			_setPatientPostToDefaultSignal.AddListener(SetPoseToDefault);
			Supyrb.Signals.Get(out _setPatientEyeNarrowSignal);
			_setPatientEyeNarrowSignal.AddListener(SetEyeNarrow);
			Supyrb.Signals.Get(out _patientActionReactorSignal);
			_patientActionReactorSignal.AddListener(OnActionSignal);
			
			Supyrb.Signals.Get(out _setPatientChildToggleSignalSignal);
			_setPatientChildToggleSignalSignal.AddListener(OnSetPatientChildToggleSignal);
			
			Supyrb.Signals.Get(out _toggleMouthSignal);
			_toggleMouthSignal.AddListener(ToggleMouth);
			
			Supyrb.Signals.Get(out _toggleEyeBlinkingSignal);
			_toggleEyeBlinkingSignal.AddListener(ToggleBlinkingSignal);
		}

		public void SetDefaultPose(string poseName)
		{
			_defaultPose = poseName;
		}

		private void OnSetPatientChildToggleSignal(string childName, IBlackout blackout) =>
			SetPatientChildToggleAsync(childName, blackout).Forget();

		/// <summary>
		/// The blackout is optional. With null the child is enabled at once and FireOperation is
		/// skipped.
		/// </summary>
		private async UniTaskVoid SetPatientChildToggleAsync(string childName, IBlackout blackout)
		{
			BlackoutSignals blackOutSignal = null;
			if (blackout != null) blackOutSignal = await blackout.ShowAndGetHideTask();
			ToggleChild(childName, true);
			blackOutSignal?.FireOperation();
		}

		/// <summary>
		/// Searches all descendants, including inactive ones and this object itself, and acts on
		/// the first name match. An unknown name does nothing silently.
		/// </summary>
		public void ToggleChild(string childName, bool enable)
		{
			transform
				.GetComponentsInChildren<Transform>(true)
				.FirstOrDefault(t => t.name == childName)?.gameObject.SetActive(enable);
		}

		/// <summary>
		/// Besides moving the patient, this clears any look target and lets the head wander
		/// randomly.
		/// </summary>
		public void SetPatientPoint(Transform point)
		{
			transform.SetPositionAndRotation(point.position, point.rotation);
			eyes.useAffinity = true;
			eyes.lookTarget = null;
			eyes.headRandom = true;
		}

		private void SetPose(string poseStateName) => SetPoseAsync(poseStateName).Forget();

		/// <summary>
		/// If SetDefaultPose was never called, _defaultPose is null, fails the ValidPoses check and
		/// throws.
		/// </summary>
		private void SetPoseToDefault() => SetPoseAsync(_defaultPose).Forget();
		
		/// <summary>
		/// The method is fire-and-forget, so the exception thrown for an unknown pose goes to
		/// UniTask's unobserved-exception handling, not back to the signal sender.
		/// </summary>
		private async UniTaskVoid SetPoseAsync(string poseStateName)
		{
			if (!ValidPoses.Contains(poseStateName))
			{
				throw new Exception("[ABCDE] Unknown patient pose name: " + poseStateName);
			}

			var longStateInfo = animator.GetCurrentAnimatorStateInfo(0);

			// if state name isn't from _nonCycledAnimations, then just play it
			if (_nonCycledAnimations.Any(animationName => !longStateInfo.IsName(animationName)))
			{
				animator.Play(poseStateName);
				return;
			}

			// animation with enable fade and mush be a loop from 1 to 0
			// normalizedTime counts completed loops in its integer part, so only the fraction is
			// kept. For example, 2.25 gives 0.25.
			float currentTime = longStateInfo.normalizedTime % 1;
			var currentAnimName = string.Empty;
			foreach (var animationName in _nonCycledAnimations)
			{
				if (longStateInfo.IsName(animationName))
				{
					currentAnimName = animationName;
					break;
				}
			}

			// The new pose starts only after the reverse playback has reached time 0.
			await PlayAnimationBackwards(currentAnimName, currentTime);
			animator.Play(poseStateName);
		}

		/// <summary>
		/// Null-conditional calls cover a component destroyed before Awake ran. Cancelling the CTS
		/// stops the jaw loop on its next check.
		/// </summary>
		protected virtual void OnDestroy()
		{
			_setPatientPoseSignal?.RemoveListener(SetPose);
			_setPatientPostToDefaultSignal?.RemoveListener(SetPoseToDefault);
			_setPatientEyeNarrowSignal?.RemoveListener(SetEyeNarrow);
			_patientActionReactorSignal?.RemoveListener(OnActionSignal);
			_setPatientChildToggleSignalSignal?.RemoveListener(OnSetPatientChildToggleSignal);
			_toggleMouthSignal?.RemoveListener(ToggleMouth);
			_toggleEyeBlinkingSignal?.RemoveListener(ToggleBlinkingSignal);
			_jawRotationCts?.Cancel();
			_jawRotationCts?.Dispose();
		}

		/// <summary>
		/// Tweens one blend shape from its current weight to the target over 0.5 seconds, one step
		/// per frame. Calls are not cancelled, so a second call on the same shape runs alongside
		/// the first.
		/// </summary>
		private async UniTaskVoid EyeNarrowBlendShape(string blendShapeName, float weight)
		{
			var leftEye = AllChildren["CC_Game_Eye"];
			var skinnedMeshRenderer = leftEye.GetComponent<SkinnedMeshRenderer>();

			var blendShapeIndex = skinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(blendShapeName);

			if (blendShapeIndex == -1)
			{
				Debug.LogError($"[{nameof(PatientController)}] Blend shape with name {blendShapeName} not found");
				return;
			}

			var currentWeight = skinnedMeshRenderer.GetBlendShapeWeight(blendShapeIndex);

			// Returns early when the weight is already at the target, so no zero-length tween
			// runs.
			if (Mathf.Approximately(currentWeight, weight)) return;

			var timeElapsed = 0f;
			var duration = 0.5f;

			while (timeElapsed < duration)
			{
				timeElapsed += Time.deltaTime;
				// Lerp clamps t to 1, so overshooting finishes exactly on the target. For example,
				// with deltaTime 0.2 the steps are t = 0.4, 0.8, then 1.2, which is clamped and
				// gives the target weight.
				var newWeight = Mathf.Lerp(currentWeight, weight, timeElapsed / duration);
				skinnedMeshRenderer.SetBlendShapeWeight(blendShapeIndex, newWeight);

				await UniTask.Yield();
			}
		}

		/// <summary>
		/// Freezing sets the Breath layer weight to 0 (otherwise 0.3) and turns off blinking,
		/// tracking and random eye motion. Unfreezing turns them back on.
		/// </summary>
		private void SetEyeNarrow(SetPatientEyeNarrowSignal.Config config)
		{
			var eyesFreeze = config.Freeze();

			var breathLayerIndex = animator.GetLayerIndex("Breath");
			animator.SetLayerWeight(breathLayerIndex, eyesFreeze ? 0 : 0.3f);

			eyes.useAffinity = eyes.blinkEnabled = eyes.trackEnabled = eyes.eyeRandom
				= !eyesFreeze;

			var leftEyeValue = config.LeftEyeValue();
			var rightEyeValue = config.RightEyeValue();

			EyeNarrowBlendShape(LEyeNarrowBlendShapeName, leftEyeValue).Forget();
			EyeNarrowBlendShape(REyeNarrowBlendShapeName, rightEyeValue).Forget();
		}

		private void OnActionSignal(ActionModel actionModel, IBlackout blackout) => OnAction(actionModel, blackout).Forget();

		/// <summary>
		/// A missing jaw key throws inside the try and is logged, so a bad rig does not break the
		/// signal dispatch.
		/// </summary>
		private void ToggleMouth(bool open)
		{
			try
			{
				var jawTransform = AllChildren["CC_Base_JawRoot"];
				// Open means -120 degrees on local Z and closed means -90.
				var targetRotationZ = open ? -120f : -90f;

				_jawRotationCts?.Cancel();
				_jawRotationCts?.Dispose();
				_jawRotationCts = new CancellationTokenSource();

				SmoothRotateJaw(jawTransform, targetRotationZ, _jawRotationCts.Token).Forget();
			}
			catch (Exception ex)
			{
				Debug.LogError($"[{nameof(PatientController)}] Error in ToggleMouth: {ex}");
			}
		}

		private async UniTaskVoid SmoothRotateJaw(Transform jawTransform, float targetRotationZ, CancellationToken cancellationToken)
		{
			float duration = 0.5f;
			float timeElapsed = 0f;
			// localEulerAngles reports 0 to 360, so a closed jaw reads 270. Mapping it to -90
			// makes the lerp toward -120 turn 30 degrees instead of sweeping about 390 degrees
			// through zero.
			var startRotationZ = jawTransform.localEulerAngles.z;

			// Adjust start angle if necessary
			if (startRotationZ > 180f)
			{
				startRotationZ -= 360f;
			}

			// t here is computed before deltaTime is added, so the loop ends short of the target.
			// The final assignment below snaps the jaw to it.
			while (timeElapsed < duration && !cancellationToken.IsCancellationRequested)
			{
				float newZ = Mathf.Lerp(startRotationZ, targetRotationZ, timeElapsed / duration);
				jawTransform.localEulerAngles = new Vector3(jawTransform.localEulerAngles.x,
					jawTransform.localEulerAngles.y, newZ);
				timeElapsed += Time.deltaTime;
				await UniTask.Yield();
			}

			// A cancelled tween exits without snapping, leaving the jaw to the tween that replaced
			// it.
			if (!jawTransform || cancellationToken.IsCancellationRequested) return;

			jawTransform.localEulerAngles = new Vector3(jawTransform.localEulerAngles.x, jawTransform.localEulerAngles.y,
				targetRotationZ);
		}
		
		private void ToggleBlinkingSignal(bool value)
		{
			eyes.useAffinity = eyes.blinkEnabled = eyes.trackEnabled = eyes.eyeRandom = value;
		}

		/// <summary>
		/// Dispatches on the action Id. Each branch first reads every value it needs, and if one is
		/// missing it logs and returns before any blackout is shown. Ids not listed here are
		/// ignored.
		/// </summary>
		private async UniTaskVoid OnAction(ActionModel actionModel, IBlackout blackout)
		{
			if(actionModel == null) 
				return;
			
			if (actionModel.Id == "SupplementalOxygen")
			{
				if (!actionModel.FindConstantSelectionValue("SESupplementalOxygen.Device").IsSome(out var device))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESupplementalOxygen.Device in SupplementalOxygen");
					return;
				}
				
				var blackOutSignal = await blackout.ShowAndGetHideTask();
				// "None" and "NasalCannula" both show the nose object. Each mask object shows only
				// for its own device, so one device choice sets all three props.
				ToggleChild("mtl_obj_nose", device is "None" or "NasalCannula");
				ToggleChild("mtl_obj_venturi_mask", device == "SimpleMask");
				ToggleChild("mtl_obj_Venturi_Mask_Rebrizer", device == "NonRebreatherMask");
				blackOutSignal.FireOperation();
				
				ToggleChild("mtl_obj_nose", device is "None" or "NasalCannula");
				ToggleChild("mtl_obj_venturi_mask", device == "SimpleMask");
				ToggleChild("mtl_obj_Venturi_Mask_Rebrizer", device == "NonRebreatherMask");
				blackOutSignal.FireOperation();
				
				return;
			}
			
			if (actionModel.Id == "SubstanceBolus")
			{
				if (!actionModel.FindConstantUnitNumberValue("SESubstanceBolus.Dose").IsSome(out var dose))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESubstanceBolus.Dose in SubstanceBolus");
					return;
				}
				
				if (!actionModel.FindConstantUnitNumberValue("SESubstanceBolus.Concentration").IsSome(out var concentration))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESubstanceBolus.Concentration in SubstanceBolus");
					return;
				}
				
				if (!actionModel.FindConstantSelectionValue("SESubstanceBolus.AdminRoute").IsSome(out var route))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESubstanceBolus.AdminRoute in SESubstanceBolus");
					return;
				}

				var blackOutSignal = await blackout.ShowAndGetHideTask();
				// Item1 is the numeric part of the unit value. The catheter shows only for a
				// nonzero dose and concentration given intravenously. For example, dose 0 with
				// route "Intravenous" hides it.
				ToggleChild("mtl_obj_catheter", dose.Item1 != 0 && concentration.Item1 != 0 && route == "Intravenous");
				blackOutSignal.FireOperation();
				
				return;
			}
			
			if (actionModel.Id == "SubstanceCompoundInfusion")
			{
				if (!actionModel.FindConstantUnitNumberValue("SESubstanceCompoundInfusion.BagVolume").IsSome(out var bagVolume))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESubstanceCompoundInfusion.BagVolume in SubstanceCompoundInfusion");
					return;
				}
				
				if (!actionModel.FindConstantUnitNumberValue("SESubstanceCompoundInfusion.Rate").IsSome(out var rate))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESubstanceCompoundInfusion.Rate in SubstanceCompoundInfusion");
					return;
				}

				var blackOutSignal = await blackout.ShowAndGetHideTask();
				// The catheter tail shows while both bag volume and rate are nonzero. A rate of 0
				// removes it.
				ToggleChild("mtl_obj_catheter_tail", bagVolume.Item1 != 0 && rate.Item1 != 0);
				blackOutSignal.FireOperation();

				return;
			}
			
			if (actionModel.Id == "SubstanceInfusion")
			{
				if (!actionModel.FindConstantUnitNumberValue("SESubstanceInfusion.Rate").IsSome(out var rate))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESubstanceInfusion.Rate in SubstanceInfusion");
					return;
				}
				
				if (!actionModel.FindConstantUnitNumberValue("SESubstanceInfusion.Concentration").IsSome(out var concentration))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SESubstanceInfusion.Concentration in SubstanceInfusion");
					return;
				}

				var blackOutSignal = await blackout.ShowAndGetHideTask();
				ToggleChild("mtl_obj_catheter_tail", rate.Item1 != 0 && concentration.Item1 != 0);
				blackOutSignal.FireOperation();
				
				return;
			}

			if (actionModel.Id == "NeedleDecompression")
			{
				if (!actionModel.FindConstantSelectionValue("SENeedleDecompression.Side").IsSome(out var side))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SENeedleDecompression.Side in NeedleDecompression");
					return;
				}
				
				if (!actionModel.FindConstantSelectionValue("SENeedleDecompression.State").IsSome(out var state))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SENeedleDecompression.State in NeedleDecompression");
					return;
				}

				var blackOutSignal = await blackout.ShowAndGetHideTask();

				// Sides other than "Left" or "Right" toggle nothing, but FireOperation below is
				// still called. A state other than "On" hides the needle.
				if (side == "Left") ToggleChild("mtl_obj_left_igla", state == "On");
				if (side == "Right") ToggleChild("mtl_obj_right_igla", state == "On");

				blackOutSignal.FireOperation();
				return;
			}
			
			if (actionModel.Id == "ChestOcclusiveDressing")
			{
				if (!actionModel.FindConstantSelectionValue("SEChestOcclusiveDressing.Side").IsSome(out var side))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SEChestOcclusiveDressing.Side in ChestOcclusiveDressing");
					return;
				}
				
				if (!actionModel.FindConstantSelectionValue("SEChestOcclusiveDressing.State").IsSome(out var state))
				{
					Debug.LogError($"[{nameof(PatientController)}] Failed to find SEChestOcclusiveDressing.State in ChestOcclusiveDressing");
					return;
				}

				var blackOutSignal = await blackout.ShowAndGetHideTask();
				
				// Same side and state rule as needle decompression, applied to the chest
				// dressings.
				if (side == "Left") ToggleChild("mtl_obj_left_bandage", state == "On");
				if (side == "Right") ToggleChild("mtl_obj_right_bandage", state == "On");
				
				blackOutSignal.FireOperation();
				return;
			}

			if (actionModel.Id == "SynchronizedCardioversion")
			{
				var blackOutSignal = await blackout.ShowAndGetHideTask();
				// This branch only ever enables the pads. No action here disables them.
				ToggleChild("AND_nakleiky", true);
				blackOutSignal.FireOperation();
			}
		}

		/// <summary>
		/// Sets the animator's Speed parameter to -1, starts the state at startTime, and polls each
		/// frame until that state reaches normalized time 0 or below. Speed is then set back to 1
		/// so later poses are not affected.
		/// </summary>
		private async UniTask PlayAnimationBackwards(string animationName, float startTime)
		{
			animator.SetFloat(Speed, -1f);
			animator.Play(animationName, 0, startTime);
			await UniTask.WaitUntil(() =>
			{
				var currentState = animator.GetCurrentAnimatorStateInfo(0);
				return currentState.IsName(animationName) && currentState.normalizedTime <= 0;
			});
			animator.SetFloat(Speed, 1f);
		}
	}
}
