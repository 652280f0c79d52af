/*
 * Sets up a patient character after it is spawned and keeps it in step with simulation actions.
 * Init positions the model, fills a name-to-transform map and adds SALSA lipsync and eye
 * components when the mesh has the blendshapes and bones they need, then plays the lying pose and
 * hides clothing. OnAction later shows or hides named child objects to match an action's
 * parameters; each change happens between showing a blackout and firing its hide signal.
 * SetupEyelids runs over two seconds and needs the eye component that Init may have created.
 * OnMonitorEnabled and the other toggles find children by exact name at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Blackout;
using Core.Common;
using Core.Physiology.Internal.Models.Action;
using CrazyMinnow.SALSA;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Core.Physiology.Internal
{
    public class PatientController : MonoBehaviour
    {
        /// <summary>
        /// Set once in Init from the first Animator found under this object; LaunchState uses it to
        /// start the "lie_down" state.
        /// </summary>
        private Animator _animator;
        /// <summary>
        /// Stays null when SetupEyes finds no "Eye_Blink" blendshape or no Head, L_Eye or R_Eye
        /// bone, so every use must allow for null.
        /// </summary>
        private Eyes _eyes;
        /// <summary>
        /// Added only when every lipsync blendshape and the jaw bone are found; otherwise it stays
        /// null.
        /// </summary>
        private Salsa _salsa;

        /// <summary>
        /// Maps each child's name to its transform, with this object included. Only the first
        /// transform with a given name is kept, so GetBone can't see later ones.
        /// </summary>
        private Dictionary<string, Transform> _allChildren;

        private Transform _frontLookAim;

        /// <summary>
        /// Order matters here. The map must be filled before SetupSalsa, because GetBone reads it.
        /// SetupSalsa (through SetupEyes) must run before LaunchState, which configures _eyes only
        /// if it exists. Returns this so calls can be chained.
        /// </summary>
        public PatientController Init(Transform targetPoint, RuntimeAnimatorController characterAnimatorController)
        {
            // This scene-wide search changes every SkinnedMeshRenderer in the scene, not only this
            // patient's, so that culled bounds don't stop their updates.
            FindObjectsByType<SkinnedMeshRenderer>(FindObjectsSortMode.None)
                .ForEach(smr => { smr.updateWhenOffscreen = true; });

            _animator = GetComponentInChildren<Animator>();
            _animator.applyRootMotion = true;
            _animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;

            _animator.runtimeAnimatorController = characterAnimatorController;

            // A new map replaces any earlier one, so calling Init again rebuilds it from the
            // current hierarchy.
            _allChildren = new Dictionary<string, Transform>();
            foreach (var child in transform.GetComponentsInChildren<Transform>())
            {
                // With duplicate names, the first transform in GetComponentsInChildren order wins
                // and later ones are only logged.
                if (_allChildren.ContainsKey(child.name))
                {
                    Debug.LogError("[PatientAssetInit] -> FINDED DUPLICATE -> " + child.name);
                    continue;
                }

                _allChildren.Add(child.name, child);
            }

            Debug.Log("===> PatientAssetInit -> AllChildren init end");

            SetupSalsa();
            // Turns off head movement right after the eye component is built; LaunchState then
            // sets headRandom and the other look settings.
            _eyes?.EnableHead(false);

            LaunchState(targetPoint);

            // Hides "Top", "Bottom" and "Shoes" by exact child name.
            ToggleClothes(false);

            return this;
        }

        /// <summary>
        /// Handles six action ids, and any other id does nothing. In each branch, all required
        /// parameters are read before the blackout is requested. A missing one logs an error and
        /// returns with no blackout shown. A branch awaits the blackout, changes visibility, then
        /// calls FireOperation on the returned signals.
        /// </summary>
        public async UniTaskVoid OnAction(ImmutComplexActionModel actionModel, IBlackout blackout)
        {
            if (actionModel == null) return;
            string device;
            // For example, device "SimpleMask" shows only "mtl_obj_venturi_mask" and hides the
            // other two objects. "None" or "NasalCannula" shows "mtl_obj_nose". A value matching
            // none of the four hides all three.
            if (actionModel.Id == "SupplementalOxygen")
            {
                if (!actionModel.FindSeSelectionParameterValue("SESupplementalOxygen.Device").IsSome(out device))
                {
                    Debug.LogError("[PatientController] Failed to SESupplementalOxygen.Device in SupplementalOxygen");
                    return;
                }

                var signals = await blackout.ShowAndGetHideTask(.0f, .0f);
                ToggleChild("mtl_obj_nose", device is "None" or "NasalCannula");
                ToggleChild("mtl_obj_venturi_mask", device == "SimpleMask");
                ToggleChild("mtl_obj_Venturi_Mask_Rebrizer", device == "NonRebreatherMask");
                signals.FireOperation();
                return;
            }

            if (actionModel.Id == "SubstanceBolus")
            {
                if (!actionModel.FindSeUnitNumberParameterValue("SESubstanceBolus.Dose").IsSome(out var doseUnitNumber))
                {
                    Debug.LogError("[PatientController] Failed to SESubstanceBolus.Dose in SubstanceBolus");
                    return;
                }

                if (!actionModel.FindSeUnitNumberParameterValue("SESubstanceBolus.Concentration").IsSome(out var concentrationUnitNumber))
                {
                    Debug.LogError("[PatientController] Failed to SESubstanceBolus.Concentration in SubstanceBolus");
                    return;
                }

                var signals = await blackout.ShowAndGetHideTask(.0f, .0f);
                // Item1 is compared with zero, so a dose of 0 or a concentration of 0 hides the
                // object and both non-zero shows it. The unit part is not checked.
                ToggleChild("mtl_obj_catheter", doseUnitNumber.Item1 != 0 && concentrationUnitNumber.Item1 != 0);
                signals.FireOperation();
                return;
            }

            if (actionModel.Id == "SubstanceCompoundInfusion")
            {
                if (!actionModel.FindSeUnitNumberParameterValue("SESubstanceCompoundInfusion.BagVolume").IsSome(out var bagVolumeUnitNumber))
                {
                    Debug.LogError("[PatientController] Failed to SESubstanceCompoundInfusion.BagVolume in SubstanceCompoundInfusion");
                    return;
                }

                if (!actionModel.FindSeUnitNumberParameterValue("SESubstanceCompoundInfusion.Rate").IsSome(out var rateUnitNumber))
                {
                    Debug.LogError("[PatientController] Failed to SESubstanceCompoundInfusion.Rate in SubstanceCompoundInfusion");
                    return;
                }

                var signals = await blackout.ShowAndGetHideTask(.0f, .0f);
                // Shares "mtl_obj_catheter_tail" with SubstanceInfusion, so whichever of the two
                // actions ran last decides its visibility.
                ToggleChild("mtl_obj_catheter_tail", bagVolumeUnitNumber.Item1 != 0 && rateUnitNumber.Item1 != 0);
                signals.FireOperation();
                return;
            }

            if (actionModel.Id == "SubstanceInfusion")
            {
                if (!actionModel.FindSeUnitNumberParameterValue("SESubstanceInfusion.Rate").IsSome(out var rateUnitNumber))
                {
                    Debug.LogError("[PatientController] Failed to SESubstanceInfusion.Rate in SubstanceInfusion");
                    return;
                }

                if (!actionModel.FindSeUnitNumberParameterValue("SESubstanceInfusion.Concentration").IsSome(out var concentrationUnitNumber))
                {
                    Debug.LogError("[PatientController] Failed to SESubstanceInfusion.Concentration in SubstanceInfusion");
                    return;
                }

                var signals = await blackout.ShowAndGetHideTask(.0f, .0f);
                ToggleChild("mtl_obj_catheter_tail", rateUnitNumber.Item1 != 0 && concentrationUnitNumber.Item1 != 0);
                signals.FireOperation();
                return;
            }

            string state;

            // Here the variable named device holds the side and state holds "On" or another value.
            // A side other than "Left" or "Right" changes nothing, but the blackout is still shown
            // and fired.
            if (actionModel.Id == "NeedleDecompression")
            {
                if (!actionModel.FindSeSelectionParameterValue("SENeedleDecompression.Side").IsSome(out device))
                {
                    Debug.LogError("[PatientController] Failed to SENeedleDecompression.Side in NeedleDecompression");
                    return;
                }

                if (!actionModel.FindSeSelectionParameterValue("SENeedleDecompression.State").IsSome(out state))
                {
                    Debug.LogError("[PatientController] Failed to SENeedleDecompression.State in NeedleDecompression");
                    return;
                }

                var signals = await blackout.ShowAndGetHideTask(.0f, .0f);
                if (device == "Left")
                {
                    ToggleChild("mtl_obj_left_igla", state == "On");
                }

                if (device == "Right")
                {
                    ToggleChild("mtl_obj_right_igla", state == "On");
                }

                signals.FireOperation();
                return;
            }

            // In this branch the names are the other way round: state holds the side and device
            // holds the on/off value.
            if (actionModel.Id == "ChestOcclusiveDressing")
            {
                if (!actionModel.FindSeSelectionParameterValue("SEChestOcclusiveDressing.Side").IsSome(out state))
                {
                    Debug.LogError("[PatientController] Failed to SEChestOcclusiveDressing.Side in ChestOcclusiveDressing");
                    return;
                }

                if (!actionModel.FindSeSelectionParameterValue("SEChestOcclusiveDressing.State").IsSome(out device))
                {
                    Debug.LogError("[PatientController] Failed to SEChestOcclusiveDressing.State in ChestOcclusiveDressing");
                    return;
                }

                var signals = await blackout.ShowAndGetHideTask(.0f, .0f);
                if (state == "Left")
                {
                    ToggleChild("mtl_obj_left_bandage", device == "On");
                }

                if (state == "Right")
                {
                    ToggleChild("mtl_obj_right_bandage", device == "On");
                }

                signals.FireOperation();
                return;
            }
        }

        /// <summary>
        /// Shows five children by exact name. This includes "mtl_obj_nose", which the
        /// SupplementalOxygen branch may hide again later.
        /// </summary>
        public void OnMonitorEnabled()
        {
            ToggleChild("mtl_obj_manzhet", true);
            ToggleChild("mtl_obj_temp", true);
            ToggleChild("otvedenie", true);
            ToggleChild("mtl_obj_nose", true);
            ToggleChild("mdl_obj_heartmonitor", true);
        }

        private void ToggleClothes(bool visible)
        {
            ToggleChild("Top", visible);
            ToggleChild("Bottom", visible);
            ToggleChild("Shoes", visible);
        }

        /// <summary>
        /// Walks the whole hierarchy on every call, inactive objects included, so an object hidden
        /// earlier can be found and shown again. The first exact name match is used. When nothing
        /// matches, the call does nothing. It doesn't use _allChildren.
        /// </summary>
        private void ToggleChild(string childName, bool enable)
        {
            transform.GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == childName)?.gameObject.SetActive(enable);
        }

        /// <summary>
        /// First checks that all seven mouth blendshapes and a bone whose name contains "JawRoot"
        /// exist. It then builds five visemes in a fixed order, so index 0 is "etc", 1 is "L", 2 is
        /// "FV", 3 is "O" and 4 is "AI". The trigger values set at the end use these indices.
        /// SetupEyes runs on both paths.
        /// </summary>
        private void SetupSalsa()
        {
            var skinMeshOnSkel = GetComponentsInChildren<SkinnedMeshRenderer>();

            (SkinnedMeshRenderer, int) blendShapeInfo = GetSMRandBlendIndex("Lip_Open", skinMeshOnSkel);
            var lipOpenIndex = blendShapeInfo.Item2;
            blendShapeInfo = GetSMRandBlendIndex("Tongue_Raise", skinMeshOnSkel);
            var tongueRaiseIndex = blendShapeInfo.Item2;
            blendShapeInfo = GetSMRandBlendIndex("Tongue_Out", skinMeshOnSkel);
            var tongueOutIndex = blendShapeInfo.Item2;
            blendShapeInfo = GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite", skinMeshOnSkel);
            var mouthLipBiteIndex = blendShapeInfo.Item2;
            blendShapeInfo = GetSMRandBlendIndex("Open", skinMeshOnSkel);
            var openIndex = blendShapeInfo.Item2;
            blendShapeInfo = GetSMRandBlendIndex("Tight", skinMeshOnSkel);
            var tightIndex = blendShapeInfo.Item2;
            blendShapeInfo = GetSMRandBlendIndex("Mouth_Bottom_Lip_Under", skinMeshOnSkel);
            var lipUnderIndex = blendShapeInfo.Item2;

            var jawTransform = GetBone("JawRoot");
            var noBlendShapesOnSKinMeshes =
                lipOpenIndex == -1 ||
                tongueRaiseIndex == -1 ||
                tongueOutIndex == -1 ||
                mouthLipBiteIndex == -1 ||
                openIndex == -1 ||
                tightIndex == -1 ||
                lipUnderIndex == -1 ||
                jawTransform == null;
            // When anything is missing, lipsync is skipped entirely but eye setup is still tried.
            if (noBlendShapesOnSKinMeshes)
            {
                SetupEyes(skinMeshOnSkel);
                return;
            }

            var gameObject = this.gameObject;
            _salsa = gameObject.AddComponent<Salsa>();
            // SetupEyes reuses this QueueProcessor when it exists, so lipsync and eyes share one
            // queue.
            _salsa.queueProcessor = gameObject.AddComponent<QueueProcessor>();

            _salsa.useTimingsOverride = false;
            _salsa.originalUpdateDelay = 0.08509f;
            // Clearing first keeps only the five visemes added below.
            _salsa.visemes.Clear();

            // A new LipsyncExpression already has one component and one controller at index 0; the
            // code indexes [0] on that basis. Extra slots are added as matching pairs of
            // controller and component, so index n of each list describes the same part.
            _salsa.visemes.Add(new LipsyncExpression("etc", new InspectorControllerHelperData(), 0f, true));
            var etcExpData = _salsa.visemes[0].expData;
            // Component 0 of "etc" and "FV" is pointed at a blendshape; component 0 of "L", "O"
            // and "AI" below drives the jaw bone as a transform.
            blendShapeInfo = GetSMRandBlendIndex("Lip_Open", skinMeshOnSkel);
            var etcComponents = etcExpData.components;
            etcComponents[0].durationOn = 0.084f;
            etcComponents[0].durationOff = 0.105f;
            var etcLipOpenController = etcExpData.controllerVars[0];
            etcLipOpenController.smr = blendShapeInfo.Item1;
            etcLipOpenController.blendIndex = blendShapeInfo.Item2;
            _salsa.visemes.Add(new LipsyncExpression("L", new InspectorControllerHelperData(), 0f, true));
            var lExpData = _salsa.visemes[1].expData;
            var lComponents = lExpData.components;
            lComponents[0].durationOn = 0.084f;
            lComponents[0].durationOff = 0.105f;
            // Switching to Bone makes component 0 rotate the jaw. StoreStartTform and
            // StoreEndTform capture its current pose, and only the end rotation is tilted about z.
            lComponents[0].controlType = ExpressionComponent.ControlType.Bone;
            var lJawController = lExpData.controllerVars[0];
            lJawController.bone = jawTransform;
            lJawController.StoreStartTform();
            lJawController.StoreEndTform();
            // The end pose is the stored rotation plus -5.416 degrees about z. "O" uses the same
            // angle and "AI" uses -7.348.
            lJawController.endTform.rot =
                Quaternion.Euler(lJawController.endTform.rot.eulerAngles + new Vector3(0f, 0f, -5.416f));
            lExpData.controllerVars.Add(new InspectorControllerHelperData());
            lExpData.components.Add(new ExpressionComponent());
            lExpData.components[1].name = "component 1";
            lExpData.components[1].durationOn = 0.084f;
            lExpData.components[1].durationOff = 0.105f;
            lExpData.components[1].easing = LerpEasings.EasingType.Cubic;
            lExpData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            blendShapeInfo = GetSMRandBlendIndex("Tongue_Raise", skinMeshOnSkel);
            var lTongueRaiseController = lExpData.controllerVars[1];
            lTongueRaiseController.smr = blendShapeInfo.Item1;
            lTongueRaiseController.blendIndex = blendShapeInfo.Item2;
            lExpData.controllerVars.Add(new InspectorControllerHelperData());
            lExpData.components.Add(new ExpressionComponent());
            lExpData.components[2].name = "component 2";
            lExpData.components[2].durationOn = 0.084f;
            lExpData.components[2].durationOff = 0.105f;
            lExpData.components[2].easing = LerpEasings.EasingType.Cubic;
            lExpData.components[2].controlType = ExpressionComponent.ControlType.Shape;
            blendShapeInfo = GetSMRandBlendIndex("Tongue_Out", skinMeshOnSkel);
            var lTongueOutController = lExpData.controllerVars[2];
            lTongueOutController.smr = blendShapeInfo.Item1;
            lTongueOutController.blendIndex = blendShapeInfo.Item2;
            _salsa.visemes.Add(new LipsyncExpression("FV", new InspectorControllerHelperData(), 0f, true));
            var fvExpData = _salsa.visemes[2].expData;
            blendShapeInfo = GetSMRandBlendIndex("Mouth_Bottom_Lip_Under", skinMeshOnSkel);
            var fvLipUnderController = fvExpData.controllerVars[0];
            fvLipUnderController.smr = blendShapeInfo.Item1;
            fvLipUnderController.blendIndex = blendShapeInfo.Item2;
            fvExpData.controllerVars.Add(new InspectorControllerHelperData());
            fvExpData.components.Add(new ExpressionComponent());
            fvExpData.components[1].name = "component 1";
            fvExpData.components[1].durationOn = 0.084f;
            fvExpData.components[1].durationOff = 0.105f;
            fvExpData.components[1].easing = LerpEasings.EasingType.Cubic;
            fvExpData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            blendShapeInfo = GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite", skinMeshOnSkel);
            var fvLipBiteController = fvExpData.controllerVars[1];
            fvLipBiteController.smr = blendShapeInfo.Item1;
            fvLipBiteController.blendIndex = blendShapeInfo.Item2;
            _salsa.visemes.Add(new LipsyncExpression("O", new InspectorControllerHelperData(), 0f, true));
            var oExpData = _salsa.visemes[3].expData;
            var oComponents = oExpData.components;
            oComponents[0].durationOn = 0.084f;
            oComponents[0].durationOff = 0.105f;
            oComponents[0].controlType = ExpressionComponent.ControlType.Bone;
            var oJawController = oExpData.controllerVars[0];
            oJawController.bone = jawTransform;
            oJawController.StoreStartTform();
            oJawController.StoreEndTform();
            oJawController.endTform.rot =
                Quaternion.Euler(oJawController.endTform.rot.eulerAngles + new Vector3(0f, 0f, -5.416f));
            oExpData.controllerVars.Add(new InspectorControllerHelperData());
            oExpData.components.Add(new ExpressionComponent());
            oExpData.components[1].name = "component 1";
            oExpData.components[1].durationOn = 0.084f;
            oExpData.components[1].durationOff = 0.105f;
            oExpData.components[1].easing = LerpEasings.EasingType.Cubic;
            oExpData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            blendShapeInfo = GetSMRandBlendIndex("Tight", skinMeshOnSkel);
            var oTightController = oExpData.controllerVars[1];
            oTightController.smr = blendShapeInfo.Item1;
            oTightController.blendIndex = blendShapeInfo.Item2;
            // Caps the "Tight" blendshape for "O" at 0.5486 of its full value.
            oTightController.maxShape = 0.5486f;
            _salsa.visemes.Add(new LipsyncExpression("AI", new InspectorControllerHelperData(), 0f, true));
            var aiExpData = _salsa.visemes[4].expData;
            var aiComponents = aiExpData.components;
            aiComponents[0].durationOn = 0.084f;
            aiComponents[0].durationOff = 0.105f;
            aiComponents[0].controlType = ExpressionComponent.ControlType.Bone;
            var aiJawController = aiExpData.controllerVars[0];
            aiJawController.bone = jawTransform;
            aiJawController.StoreStartTform();
            aiJawController.StoreEndTform();
            aiJawController.endTform.rot =
                Quaternion.Euler(aiJawController.endTform.rot.eulerAngles + new Vector3(0f, 0f, -7.348f));
            aiExpData.controllerVars.Add(new InspectorControllerHelperData());
            aiExpData.components.Add(new ExpressionComponent());
            aiExpData.components[1].name = "component 1";
            aiExpData.components[1].durationOn = 0.084f;
            aiExpData.components[1].durationOff = 0.105f;
            aiExpData.components[1].easing = LerpEasings.EasingType.Cubic;
            aiExpData.components[1].controlType = ExpressionComponent.ControlType.Shape;
            blendShapeInfo = GetSMRandBlendIndex("Open", skinMeshOnSkel);
            var aiOpenController = aiExpData.controllerVars[1];
            aiOpenController.smr = blendShapeInfo.Item1;
            aiOpenController.blendIndex = blendShapeInfo.Item2;
            // The triggers rise with the viseme index, from 0.013 for "etc" to 0.513 for "AI".
            _salsa.visemes[0].trigger = 0.013f;
            _salsa.visemes[1].trigger = 0.116f;
            _salsa.visemes[2].trigger = 0.291f;
            _salsa.visemes[3].trigger = 0.397f;
            _salsa.visemes[4].trigger = 0.513f;

            // Applied after every controller is assigned, so the runtime controllers see the final
            // settings.
            _salsa.UpdateExpressionControllers();
            SetupEyes(skinMeshOnSkel);
        }

        /// <summary>
        /// Builds eye behaviour only when the "Eye_Blink" blendshape and bones whose names contain
        /// "Head", "L_Eye" and "R_Eye" all exist. Otherwise it returns and _eyes stays null.
        /// </summary>
        private void SetupEyes(SkinnedMeshRenderer[] smrs)
        {
            var blendShapeInfo = GetSMRandBlendIndex("Eye_Blink", smrs);
            var eyeBlinkShapeIndex = blendShapeInfo.Item2;

            var noBlendShapesAndBonesOnSKinMeshes = eyeBlinkShapeIndex == -1 ||
                                                    GetBone("Head") == null ||
                                                    GetBone("L_Eye") == null ||
                                                    GetBone("R_Eye") == null;
            if (noBlendShapesAndBonesOnSKinMeshes)
                return;

            var gameObject = this.gameObject;
            _eyes = gameObject.AddComponent<Eyes>();
            _eyes.characterRoot = gameObject.transform;
            _eyes.queueProcessor = gameObject.GetComponent<QueueProcessor>();
            if (_eyes.queueProcessor == null)
            {
                _eyes.queueProcessor = gameObject.AddComponent<QueueProcessor>();
            }

            _eyes.lookTarget = null;
            _eyes.affinityPercentage = 0.4f;
            _eyes.useAffinity = true;

            // Each template is built and then changed in place. The controllers are refreshed near
            // the end and Initialize runs last, after all settings are made.
            _eyes.BuildHeadTemplate(Eyes.HeadTemplates.DefaultLocal);
            _eyes.heads[0].expData.controllerVars[0].bone = GetBone("Head");
            _eyes.heads[0].expData.components[0].easing = LerpEasings.EasingType.QuadraticOutIn;
            _eyes.heads[0].expData.components[0].durationOn = 3.3f;
            _eyes.heads[0].expData.components[0].durationOff = 0.2f;
            _eyes.heads[0].expData.components[0].isAnimatorControlled = true;
            _eyes.headClamp = new Vector3(45f, 60f, 0f);

            _eyes.BuildEyeTemplate(Eyes.EyeTemplates.DefaultLocal);
            // Drops the expression at index 2 of the eye template. The remaining indices 0 and 1
            // are bound to the left and right eye bones.
            _eyes.RemoveExpression(ref _eyes.eyes, 2);
            _eyes.eyes[0].expData.controllerVars[0].bone = GetBone("L_Eye");
            _eyes.eyes[1].expData.controllerVars[0].bone = GetBone("R_Eye");
            _eyes.eyeClamp = new Vector3(5f, 45f);

            _eyes.BuildEyelidTemplate(Eyes.EyelidTemplates.Blendshape_Blink);
            _eyes.eyelidSelection = Eyes.EyelidSelection.TrackBlink;
            // Drops the blink-lid expression at index 1. Only blinklids[0] is configured below,
            // with both of its controllers on the same "Eye_Blink" blendshape and component 1
            // disabled.
            _eyes.RemoveExpression(ref _eyes.blinklids, 1);
            blendShapeInfo = GetSMRandBlendIndex("Eye_Blink", smrs);
            _eyes.blinklids[0].expData.controllerVars[0].smr = blendShapeInfo.Item1;
            _eyes.blinklids[0].expData.controllerVars[0].blendIndex = blendShapeInfo.Item2;
            _eyes.blinklids[0].expData.components[0].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[0].durationHold = 0.05f;
            _eyes.blinklids[0].expData.controllerVars[1].smr = blendShapeInfo.Item1;
            _eyes.blinklids[0].expData.controllerVars[1].blendIndex = blendShapeInfo.Item2;
            _eyes.blinklids[0].expData.components[1].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[1].durationHold = 0.05f;
            _eyes.blinklids[0].expData.components[1].enabled = false;
            _eyes.EnableEyelidTrack(true);
            // Copies the blink setup into tracklids, which is why tracklid track settings are
            // overridden only after this call.
            _eyes.CopyBlinkToTrack();
            _eyes.eyelidPercentEyes = 0.03f;
            _eyes.tracklids[0].expData.controllerVars[0].smr = blendShapeInfo.Item1;
            _eyes.tracklids[0].expData.controllerVars[0].blendIndex = blendShapeInfo.Item2;
            _eyes.tracklids[0].expData.components[0].durationOn = 0.1f;
            _eyes.tracklids[0].expData.components[0].durationHold = 0.1f;

            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.heads);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.eyes);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.blinklids);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.tracklids);

            _eyes.Initialize();
        }

        /// <summary>
        /// Searches the renderers in array order and returns the first one whose shared mesh has
        /// the named blendshape, together with its index. It returns (null, -1) when none has it,
        /// which is what the -1 checks in SetupSalsa and SetupEyes rely on.
        /// </summary>
        private (SkinnedMeshRenderer, int) GetSMRandBlendIndex(string blendShapeName, SkinnedMeshRenderer[] skinMeshes)
        {
            foreach (var smr in skinMeshes)
            {
                var mesh = smr.sharedMesh;
                if (mesh.GetBlendShapeIndex(blendShapeName) != -1)
                    return (smr, mesh.GetBlendShapeIndex(blendShapeName));
            }

            return (null, -1);
        }

        /// <summary>
        /// Matches by substring, ignoring case, so "Head" also matches any name containing it. The
        /// result is whichever match the dictionary yields first. It returns null when nothing
        /// matches or when Init has not filled the map.
        /// </summary>
        private Transform GetBone(string boneName)
        {
            return _allChildren
                .Where(child => child.Key.ToLower().Contains(boneName.ToLower()))
                .Select(child => child.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// Moves and turns the whole object to the target point before the animator starts
        /// "lie_down".
        /// </summary>
        private void LaunchState(Transform point)
        {
            transform.SetPositionAndRotation(point.position, point.rotation);
            _animator.Play("lie_down");
            if (_eyes == null) return;
            _eyes.useAffinity = true;
            _eyes.lookTarget = null;
            _eyes.headRandom = true;
        }

        /// <summary>
        /// Needs _eyes, and tracklids[0] with a controller at index 1, to exist. It animates that
        /// controller's minShape from its current value toward 0 when opened is true, or toward 1
        /// when closed, over two seconds of wall-clock time.
        /// </summary>
        public async UniTask SetupEyelids(bool opened, System.Threading.CancellationToken cancellationToken)
        {
            var timeStart = DateTime.Now;
            float start = _eyes.tracklids[0].expData.controllerVars[1].minShape;
            var end = opened ? 0 : 1;
            await UniTask.WaitUntil(
                () =>
                {
                    var timeElapsed = DateTime.Now - timeStart;
                    var timeLeft = TimeSpan.FromSeconds(2) - timeElapsed;
                    // The blend factor is 1 / timeLeft / 2, and Mathf.Lerp clamps it to [0,1].
                    // With 2 s left it is 0.25, with 1 s left 0.5, and from 0.5 s left it is 1, so
                    // the value reaches end at that point. Once timeLeft is negative the factor is
                    // below 0 and clamps to start. The loop then stops.
                    _eyes.tracklids[0].expData.controllerVars[1].minShape =
                        Mathf.Lerp(start, end, (1f / (float)timeLeft.TotalSeconds) / 2f);
                    return timeLeft.TotalMilliseconds <= 0;
                }, PlayerLoopTiming.Update, cancellationToken);
            // Fixes the final value after the loop. On cancellation the await ends with
            // cancellation and this line doesn't run.
            _eyes.tracklids[0].expData.controllerVars[1].minShape = end;
        }
    }
}
