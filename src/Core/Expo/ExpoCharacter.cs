/*
 * Builds runtime lip-sync and eye and head tracking for a character model from its skinned-mesh
 * blend shapes and bone names, using the SALSA Salsa and Eyes components. Init caches the model's
 * skinned mesh renderers and a name-to-transform map. SetupSalsa and SetupEyes then read those
 * caches through GetSMRandBlendIndex and GetBone, so the caches must exist before either runs.
 * Each setup step returns quietly when a required blend shape or bone is absent, and reuses a
 * component the model already has. Both setups share one QueueProcessor on the model, and
 * SetLookTarget and Finish steer the Eyes component afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrazyMinnow.SALSA;
using UnityEngine;

namespace Core.Expo
{
    public class ExpoCharacter : MonoBehaviour
    {
        /// <summary>
        /// Keyed by transform name over the whole hierarchy, including this object itself;
        /// ToDictionary throws ArgumentException if two transforms share a name.
        /// </summary>
        private Dictionary<string, Transform> _allChildren;

        /// <summary>
        /// Null until SetupEyes builds or finds an Eyes component, and it stays null if the blink
        /// shape or a head or eye bone is missing; SetLookTarget and Finish dereference it.
        /// </summary>
        private Eyes _eyes;

        private SkinnedMeshRenderer[] _smrs;
        private GameObject _model;
        private AudioSource _audioSource;

        /// <summary>
        /// Must run before any other member, since the lookups, _eyes and _audioSource all come
        /// from it. Calling it again rebuilds the caches, and both setups then find the components
        /// already on the model and reuse them.
        /// </summary>
        public void Init()
        {
            _model = gameObject;
            // Activated first because GetComponentsInChildren without includeInactive skips
            // inactive objects, so on an inactive model both caches would come back empty.
            _model.SetActive(true);

            _smrs = _model.GetComponentsInChildren<SkinnedMeshRenderer>();
            _allChildren = transform.GetComponentsInChildren<Transform>().ToDictionary(x => x.name);
            // SetupSalsa runs before SetupEyes so that Eyes can reuse the QueueProcessor that
            // Salsa setup added.
            SetupSalsa();

            // If SetupSalsa returned early for a missing blendshape or JawRoot bone, _audioSource
            // is still null and these settings are skipped.
            if (_audioSource != null)
            {
                _audioSource.playOnAwake = false;
                _audioSource.loop = false;
            }

            SetupEyes();
        }

        /// <summary>
        /// Replaces any target with lookTarget and turns off the affinity that SetupEyes enabled
        /// with affinityPercentage 0.4; headRandom is switched on.
        /// </summary>
        public void SetLookTarget(Transform lookTarget)
        {
            _eyes.headTargetOffset = Vector3.zero;
            _eyes.lookTarget = lookTarget;
            _eyes.useAffinity = false;
            _eyes.headRandom = true;
        }

        /// <summary>
        /// Uses the same substring lookup as SetupEyes uses for the head bone, so it returns the
        /// first transform whose name contains "head" in any letter case, or null.
        /// </summary>
        public Transform GetCameraTarget()
        {
            return GetBone("Head");
        }

        public AudioSource GetAudioSource()
        {
            return _audioSource;
        }

        /// <summary>
        /// All seven blend shapes and the JawRoot bone are checked before anything is added, so a
        /// model missing any of them gets no Salsa component and _audioSource stays null.
        /// </summary>
        private void SetupSalsa()
        {
            if (GetSMRandBlendIndex("Lip_Open").Item2 == -1
                || GetSMRandBlendIndex("Tongue_Raise").Item2 == -1
                || GetSMRandBlendIndex("Tongue_Out").Item2 == -1
                || GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite").Item2 == -1
                || GetSMRandBlendIndex("Open").Item2 == -1
                || GetSMRandBlendIndex("Tight").Item2 == -1
                || GetSMRandBlendIndex("Mouth_Bottom_Lip_Under").Item2 == -1
                || GetBone("JawRoot") is null)
            {
                return;
            }

            //if model is already initialized
            if (_model.TryGetComponent(out Salsa  salsa))
            {
                // On reuse, the existing viseme setup is kept unchanged; the result is null if the
                // model has no AudioSource.
                _audioSource = _model.GetComponent<AudioSource>();
                return;
            }


            // From here the setup starts from scratch: Salsa, its AudioSource and a QueueProcessor
            // are added to the model, and _audioSource points at the new source.
            salsa = _model.AddComponent<Salsa>();

            salsa.audioSrc = _model.AddComponent<AudioSource>();

            _audioSource = salsa.audioSrc;
            salsa.queueProcessor = _model.AddComponent<QueueProcessor>();

            salsa.useTimingsOverride = false;
            // Timings are written as milliseconds divided by 1000; for example, 85.09f / 1000
            // gives 0.08509.
            salsa.originalUpdateDelay = 85.09f / 1000;

            // Cleared so that the five visemes added below land at indices 0 to 4, which the code
            // then reads back by index.
            salsa.visemes.Clear();

            #region etc

            // Each new expression is used with one component and one controller at index 0.
            // Further pairs are appended to components and controllerVars together, so index n in
            // both lists describes the same part.
            salsa.visemes.Add(new LipsyncExpression("etc", new InspectorControllerHelperData(), disable: true));

            var etc = salsa.visemes[0].expData;

            var tuple = GetSMRandBlendIndex("Lip_Open");
            etc.components[0].durationOn = 84f / 1000;
            etc.components[0].durationOff = 105f / 1000;
            etc.controllerVars[0].smr = tuple.Item1;
            etc.controllerVars[0].blendIndex = tuple.Item2;

            #endregion

            #region L

            salsa.visemes.Add(new LipsyncExpression("L", new InspectorControllerHelperData(), disable: true));

            var l = salsa.visemes[1].expData;
            
            l.components[0].durationOn = 84f / 1000;
            l.components[0].durationOff = 105f / 1000;
            l.components[0].controlType = ExpressionComponent.ControlType.Bone;
            // The one JawRoot transform is shared by L, O and AI, and each viseme stores its own
            // start and end transforms for it.
            var bone = GetBone("JawRoot");
            l.controllerVars[0].bone = bone;
            // Start and end are both captured from the bone's pose at setup time. Then only the
            // end rotation changes: -5.416 is added to its Euler Z, so the viseme turns the jaw by
            // that many degrees from that pose.
            l.controllerVars[0].StoreStartTform();
            l.controllerVars[0].StoreEndTform();
            l.controllerVars[0].endTform.rot = Quaternion.Euler(l.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0, 0, -5.416f));


            l.controllerVars.Add(new InspectorControllerHelperData());
            l.components.Add(new ExpressionComponent());

            l.components[1].name = "component 1";
            l.components[1].durationOn = 84f / 1000;
            l.components[1].durationOff = 105f / 1000;
            l.components[1].easing = LerpEasings.EasingType.InOutSine;
            l.components[1].controlType = ExpressionComponent.ControlType.Shape;
            tuple = GetSMRandBlendIndex("Tongue_Raise");
            l.controllerVars[1].smr = tuple.Item1;
            l.controllerVars[1].blendIndex = tuple.Item2;

            l.controllerVars.Add(new InspectorControllerHelperData());
            l.components.Add(new ExpressionComponent());

            l.components[2].name = "component 2";
            l.components[2].durationOn = 84f / 1000;
            l.components[2].durationOff = 105f / 1000;
            l.components[2].easing = LerpEasings.EasingType.InOutSine;
            l.components[2].controlType = ExpressionComponent.ControlType.Shape;
            tuple = GetSMRandBlendIndex("Tongue_Out");
            l.controllerVars[2].smr = tuple.Item1;
            l.controllerVars[2].blendIndex = tuple.Item2;

            #endregion

            #region FV

            salsa.visemes.Add(new LipsyncExpression("FV", new InspectorControllerHelperData(), disable: true));

            var fv = salsa.visemes[2].expData;

            // FV leaves component 0's durations at their defaults, unlike the other visemes, and
            // only binds its controller to the lip-under shape.
            tuple = GetSMRandBlendIndex("Mouth_Bottom_Lip_Under");
            fv.controllerVars[0].smr = tuple.Item1;
            fv.controllerVars[0].blendIndex = tuple.Item2;

            fv.controllerVars.Add(new InspectorControllerHelperData());
            fv.components.Add(new ExpressionComponent());

            fv.components[1].name = "component 1";
            fv.components[1].durationOn = 84f / 1000;
            fv.components[1].durationOff = 105f / 1000;
            fv.components[1].easing = LerpEasings.EasingType.InOutSine;
            fv.components[1].controlType = ExpressionComponent.ControlType.Shape;
            tuple = GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite");
            fv.controllerVars[1].smr = tuple.Item1;
            fv.controllerVars[1].blendIndex = tuple.Item2;


            #endregion

            #region O

            salsa.visemes.Add(new LipsyncExpression("O", new InspectorControllerHelperData(), disable: true));
            var o = salsa.visemes[3].expData;
            
            o.components[0].durationOn = 84f / 1000;
            o.components[0].durationOff = 105f / 1000;
            o.components[0].controlType = ExpressionComponent.ControlType.Bone;
            o.controllerVars[0].bone = bone;
            o.controllerVars[0].StoreStartTform();
            o.controllerVars[0].StoreEndTform();
            o.controllerVars[0].endTform.rot = Quaternion.Euler(o.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0, 0, -5.416f));


            o.controllerVars.Add(new InspectorControllerHelperData());
            o.components.Add(new ExpressionComponent());

            o.components[1].name = "component 1";
            o.components[1].durationOn = 84f / 1000;
            o.components[1].durationOff = 105f / 1000;
            o.components[1].easing = LerpEasings.EasingType.InOutSine;
            o.components[1].controlType = ExpressionComponent.ControlType.Shape;
            tuple = GetSMRandBlendIndex("Tight");
            o.controllerVars[1].smr = tuple.Item1;
            o.controllerVars[1].blendIndex = tuple.Item2;
            // Caps the Tight shape for O at 54.86 / 100 = 0.5486 of its range.
            o.controllerVars[1].maxShape = 54.86f / 100;

            #endregion

            #region AI

            salsa.visemes.Add(new LipsyncExpression("AI", new InspectorControllerHelperData(), disable: true));

            var ai = salsa.visemes[4].expData;

            ai.components[0].durationOn = 84f / 1000;
            ai.components[0].durationOff = 105f / 1000;
            ai.components[0].controlType = ExpressionComponent.ControlType.Bone;
            ai.controllerVars[0].bone = bone;
            ai.controllerVars[0].StoreStartTform();
            ai.controllerVars[0].StoreEndTform();
            // AI turns the jaw's end pose further than L and O: -7.348 degrees on Z instead of
            // -5.416.
            ai.controllerVars[0].endTform.rot = Quaternion.Euler(ai.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0, 0, -7.348f));


            ai.controllerVars.Add(new InspectorControllerHelperData());
            ai.components.Add(new ExpressionComponent());

            ai.components[1].name = "component 1";
            ai.components[1].durationOn = 84f / 1000;
            ai.components[1].durationOff = 105f / 1000;
            ai.components[1].easing = LerpEasings.EasingType.InOutSine;
            ai.components[1].controlType = ExpressionComponent.ControlType.Shape;
            tuple = GetSMRandBlendIndex("Open");
            ai.controllerVars[1].smr = tuple.Item1;
            ai.controllerVars[1].blendIndex = tuple.Item2;

            #endregion

            // Trigger values rise with the viseme index, from 0.013 to 0.513, in the order etc, L,
            // FV, O, AI were added.
            salsa.visemes[0].trigger = 13f / 1000;
            salsa.visemes[1].trigger = 116f / 1000;
            salsa.visemes[2].trigger = 291f / 1000;
            salsa.visemes[3].trigger = 397f / 1000;
            salsa.visemes[4].trigger = 513f / 1000;

            // Called only after every viseme is configured, so SALSA builds its controllers from
            // the final data.
            salsa.UpdateExpressionControllers();
        }

        /// <summary>
        /// Needs the Eye_Blink shape and the Head, L_Eye and R_Eye bones; if any is missing it
        /// returns and _eyes stays null.
        /// </summary>
        private void SetupEyes()
        {
            if (GetSMRandBlendIndex("Eye_Blink").Item2 == -1
                || GetBone("Head") is null
                || GetBone("L_Eye") is null
                || GetBone("R_Eye") is null)
            {
                return;
            }

            //if model is already initialized
            if (_model.TryGetComponent(out _eyes))
            {
                // TryGetComponent has already stored the existing Eyes component in _eyes, and it
                // is kept unchanged.
                return;
            }

            _eyes = _model.AddComponent<Eyes>();

            _eyes.characterRoot = _model.transform;
            // Reuses the QueueProcessor from Salsa setup. A new one is added only when Salsa setup
            // was skipped or the model had Salsa but no QueueProcessor.
            _eyes.queueProcessor = _model.GetComponent<QueueProcessor>();
            if (_eyes.queueProcessor == null)
            {
                _eyes.queueProcessor = _model.AddComponent<QueueProcessor>();
            }

            _eyes.lookTarget = null;
            _eyes.affinityPercentage = 0.4f;
            _eyes.useAffinity = true;

            // After the template is built, only heads[0]'s bone, easing and 0.3 on/off timings are
            // overwritten; the other template values stay.
            _eyes.BuildHeadTemplate(Eyes.HeadTemplates.head2);

            _eyes.heads[0].expData.controllerVars[0].bone = GetBone("Head");
            _eyes.heads[0].expData.components[0].easing = LerpEasings.EasingType.Sine;
            _eyes.heads[0].expData.components[0].durationOn = 0.3f;
            _eyes.heads[0].expData.components[0].durationOff = 0.3f;
            _eyes.heads[0].expData.components[0].isAnimatorControlled = true;

            _eyes.headClamp = new Vector3(90, 120, 0);

            //eyes

            _eyes.BuildEyeTemplate(Eyes.EyeTemplates.eyes2);
            // Removing the expression at index 2 leaves eyes[0] and eyes[1], which get the left
            // and right eye bones.
            _eyes.RemoveExpression(ref _eyes.eyes, 2);
          
            _eyes.eyes[0].expData.controllerVars[0].bone = GetBone("L_Eye");
            _eyes.eyes[1].expData.controllerVars[0].bone = GetBone("R_Eye");

            _eyes.eyeClamp = new Vector3(5, 45);


            //lids
            _eyes.BuildEyelidTemplate(Eyes.EyelidTemplates.eyelids2);
            _eyes.eyelidSelection = Eyes.EyelidSelection.tracking;
            // After index 1 is removed, blinklids[0] is the only blink expression, and both of its
            // controllers drive the same Eye_Blink shape.
            _eyes.RemoveExpression(ref _eyes.blinklids, 1);

            var tuple = GetSMRandBlendIndex("Eye_Blink");
            _eyes.blinklids[0].expData.controllerVars[0].smr = tuple.Item1;
            _eyes.blinklids[0].expData.controllerVars[0].blendIndex = tuple.Item2;

            _eyes.blinklids[0].expData.components[0].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[0].durationHold = 0.05f;

            _eyes.blinklids[0].expData.controllerVars[1].smr = tuple.Item1;
            _eyes.blinklids[0].expData.controllerVars[1].blendIndex = tuple.Item2;

            _eyes.blinklids[0].expData.components[1].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[1].durationHold = 0.05f;

            _eyes.blinklids[0].expData.components[1].enabled = false; //disable right eye

            _eyes.EnableEyelidTrack(true);
            // The copy runs after the blink lids are set, so the tracklids start from the blink
            // settings; their timings are then overridden with 0.10.
            _eyes.CopyBlinkToTrack();

            _eyes.eyelidPercentEyes = 0.03f;

            _eyes.tracklids[0].expData.controllerVars[0].smr = tuple.Item1;
            _eyes.tracklids[0].expData.controllerVars[0].blendIndex = tuple.Item2;

            _eyes.tracklids[0].expData.components[0].durationOn = 0.10f;
            _eyes.tracklids[0].expData.components[0].durationHold = 0.10f;


            //update
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.heads);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.eyes);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.blinklids);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.tracklids);

            // Initialize comes last, after every group's runtime controllers are updated, so it
            // starts from the finished configuration.
            _eyes.Initialize();
        }

        /// <summary>
        /// Scans renderers in GetComponentsInChildren order and returns the first one whose shared
        /// mesh has the shape, with its index. It returns (null, -1) when no renderer has the
        /// shape, and callers detect that through Item2 == -1.
        /// </summary>
        private (SkinnedMeshRenderer, int) GetSMRandBlendIndex(string blendShapeName)
        {
            foreach (var smr in _smrs)
            {
                if (smr.sharedMesh.GetBlendShapeIndex(blendShapeName) != -1)
                {
                    return (smr, smr.sharedMesh.GetBlendShapeIndex(blendShapeName));
                }
            }

            return (null, -1);
        }

        /// <summary>
        /// Case-insensitive substring match over the cached names, returning the first hit in
        /// dictionary enumeration order, or null. A short name matches any transform whose name
        /// contains it.
        /// </summary>
        private Transform GetBone(string boneName)
        {
            return _allChildren.Where((child) => child.Key.ToLower().Contains(boneName.ToLower()))
                .Select((child) => child.Value).FirstOrDefault();
        }

        /// <summary>
        /// Clears the look target; affinity stays off and headRandom stays on, as SetLookTarget
        /// leaves them.
        /// </summary>
        public void Finish()
        {
            SetLookTarget(null);
        }
    }
}
