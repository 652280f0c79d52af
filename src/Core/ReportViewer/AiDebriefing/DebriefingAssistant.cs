/*
 * Turns a rigged character model into a talking debriefing avatar by adding and configuring SALSA
 * lip sync and eye components in code. Init must run first: it caches the skinned mesh renderers
 * and a name-to-transform map that every blend-shape and bone lookup uses. Lip sync is set up
 * before the eyes so the eye setup can reuse its QueueProcessor. Each setup is skipped when a
 * required blend shape or bone is missing, and returns early when its component already exists.
 * Callers then drive the avatar through animator triggers, a look target and the audio source, and
 * Finish hides it.
 */
using System.Collections.Generic;
using System.Linq;
using CrazyMinnow.SALSA;
using UnityEngine;
using Eyes = CrazyMinnow.SALSA.Eyes;

#pragma warning disable CS0618 
namespace Core.ReportViewer.AiDebriefing {
    public class DebriefingAssistant : MonoBehaviour {
        private Dictionary<string, Transform> _allChildren;
        private Eyes _eyes;
        private SkinnedMeshRenderer[] _smrs;
        private GameObject _model;
        private AudioSource _audioSource;
        private Animator _animator;

        public void Init() {
            _animator = GetComponent<Animator>();
            _model = gameObject;
            _model.SetActive(true);
            _smrs = _model.GetComponentsInChildren<SkinnedMeshRenderer>();
            // ToDictionary throws on repeated keys, so every transform under the model needs a
            // unique name for Init to succeed.
            _allChildren = transform.GetComponentsInChildren<Transform>().ToDictionary(x => x.name);    
            // Lip sync comes first because it creates the AudioSource checked below and the
            // QueueProcessor that the eye setup looks for.
            SetupSalsa();
            SetupEyes();
            // An audio source exists only when lip sync was set up, or when an existing Salsa
            // model had one, so GetAudioSource can return null.
            if (_audioSource != null) {
                _audioSource.playOnAwake = false;
            }
        }

        public void SetTrigger(string triggerName) {
            if (_animator != null) {
                _animator.SetTrigger(triggerName);
            }
        }
        
        /// <summary>
        /// Turns off affinity so the eyes follow the target, not random glances. Does nothing when
        /// the eye setup was skipped and there are no eyes.
        /// </summary>
        public void SetLookTarget(Transform lookTarget) {
            if (_eyes == null) {
                return;
            }
            _eyes.headTargetOffset = Vector3.zero;
            _eyes.lookTarget = lookTarget;
            _eyes.useAffinity = false;
            _eyes.headRandom = true;
        }
        
        /// <summary>
        /// Uses the same name search as the other bones, so this returns null when no transform
        /// name contains head in any letter case.
        /// </summary>
        public Transform GetCameraTarget() {
            return GetBone("Head");
        }
        
        public AudioSource GetAudioSource() {
            return _audioSource;
        }

        /// <summary>
        /// Lip sync is skipped entirely, leaving no audio source, unless all seven blend shapes and
        /// a jaw bone are found.
        /// </summary>
        private void SetupSalsa() {
            if (GetSMRandBlendIndex("Lip_Open").Item2 == -1
                || GetSMRandBlendIndex("Tongue_Raise").Item2 == -1
                || GetSMRandBlendIndex("Tongue_Out").Item2 == -1
                || GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite").Item2 == -1
                || GetSMRandBlendIndex("Open").Item2 == -1
                || GetSMRandBlendIndex("Tight").Item2 == -1
                || GetSMRandBlendIndex("Mouth_Bottom_Lip_Under").Item2 == -1
                || GetBone("JawRoot") == null) {
                return;
            }

            //Component already added before.
            if (_model.TryGetComponent<Salsa>(out var salsaPreprepared)) {
                // An existing Salsa is kept as configured. Only the model's AudioSource is picked
                // up, and it is null if the model has none.
                _audioSource = _model.GetComponent<AudioSource>();
                return;
            }

            var salsa = _model.AddComponent<Salsa>();
            salsa.audioSrc = _model.AddComponent<AudioSource>();
            _audioSource = salsa.audioSrc;
            salsa.queueProcessor = _model.AddComponent<QueueProcessor>();
            salsa.useTimingsOverride = false;
            salsa.originalUpdateDelay = 0.08509f;

            salsa.visemes.Clear();

            // Index 0 of each new expression's components and controllerVars is used right away.
            // Further entries are added in pairs, so the two lists stay matched by index.
            salsa.visemes.Add(new LipsyncExpression("etc", new InspectorControllerHelperData(), 0f, true));

            var etcViseme = salsa.visemes[0].expData;
            var (smr, blendIndex) = GetSMRandBlendIndex("Lip_Open");
            etcViseme.components[0].durationOn = 0.084f;
            etcViseme.components[0].durationOff = 0.105f;
            etcViseme.controllerVars[0].smr = smr;
            etcViseme.controllerVars[0].blendIndex = blendIndex;

            salsa.visemes.Add(new LipsyncExpression("L", new InspectorControllerHelperData(), 0f, true));

            var lViseme = salsa.visemes[1].expData;
            lViseme.components[0].durationOn = 0.084f;
            lViseme.components[0].durationOff = 0.105f;
            lViseme.components[0].controlType = ExpressionComponent.ControlType.Bone;
            
            var bone = GetBone("JawRoot");
            lViseme.controllerVars[0].bone = bone;
            // Start and end are both stored from the jaw's current pose, then only the end
            // rotation is turned by -5.416 degrees about z. The viseme therefore moves the jaw
            // between its rest pose and that rotated pose.
            lViseme.controllerVars[0].StoreStartTform();
            lViseme.controllerVars[0].StoreEndTform();
            lViseme.controllerVars[0].endTform.rot = Quaternion.Euler(lViseme.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0, 0, -5.416f));

            lViseme.controllerVars.Add(new InspectorControllerHelperData());
            lViseme.components.Add(new ExpressionComponent());
            lViseme.components[1].name = "component 1";
            lViseme.components[1].durationOn = 0.084f;
            lViseme.components[1].durationOff = 0.105f;
            lViseme.components[1].easing = LerpEasings.EasingType.Linear;
            lViseme.components[1].controlType = ExpressionComponent.ControlType.Shape;
            (smr, blendIndex) = GetSMRandBlendIndex("Tongue_Raise");
            lViseme.controllerVars[1].smr = smr;
            lViseme.controllerVars[1].blendIndex = blendIndex;

            lViseme.controllerVars.Add(new InspectorControllerHelperData());
            lViseme.components.Add(new ExpressionComponent());
            lViseme.components[2].name = "component 2";
            lViseme.components[2].durationOn = 0.084f;
            lViseme.components[2].durationOff = 0.105f;
            lViseme.components[2].easing = LerpEasings.EasingType.Linear;
            lViseme.components[2].controlType = ExpressionComponent.ControlType.Shape;
            (smr, blendIndex) = GetSMRandBlendIndex("Tongue_Out");
            lViseme.controllerVars[2].smr = smr;
            lViseme.controllerVars[2].blendIndex = blendIndex;
            
            salsa.visemes.Add(new LipsyncExpression("FV", new InspectorControllerHelperData(), 0f, true));

            var fvViseme = salsa.visemes[2].expData;
            (smr, blendIndex) = GetSMRandBlendIndex("Mouth_Bottom_Lip_Under");
            fvViseme.controllerVars[0].smr = smr;
            fvViseme.controllerVars[0].blendIndex = blendIndex;

            fvViseme.controllerVars.Add(new InspectorControllerHelperData());
            fvViseme.components.Add(new ExpressionComponent());
            fvViseme.components[1].name = "component 1";
            fvViseme.components[1].durationOn = 0.084f;
            fvViseme.components[1].durationOff = 0.105f;
            fvViseme.components[1].easing = LerpEasings.EasingType.Linear;
            fvViseme.components[1].controlType = ExpressionComponent.ControlType.Shape;
            (smr, blendIndex) = GetSMRandBlendIndex("Mouth_Bottom_Lip_Bite");
            fvViseme.controllerVars[1].smr = smr;
            fvViseme.controllerVars[1].blendIndex = blendIndex;
            
            salsa.visemes.Add(new LipsyncExpression("O", new InspectorControllerHelperData(), 0f, true));

            var oViseme = salsa.visemes[3].expData;
            oViseme.components[0].durationOn = 0.084f;
            oViseme.components[0].durationOff = 0.105f;
            oViseme.components[0].controlType = ExpressionComponent.ControlType.Bone;
            
            // The O viseme reuses the jaw bone and angle of L but adds a Tight shape instead of
            // the tongue shapes.
            oViseme.controllerVars[0].bone = bone;
            oViseme.controllerVars[0].StoreStartTform();
            oViseme.controllerVars[0].StoreEndTform();
            oViseme.controllerVars[0].endTform.rot = Quaternion.Euler(oViseme.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0, 0, -5.416f));

            oViseme.controllerVars.Add(new InspectorControllerHelperData());
            oViseme.components.Add(new ExpressionComponent());
            oViseme.components[1].name = "component 1";
            oViseme.components[1].durationOn = 0.084f;
            oViseme.components[1].durationOff = 0.105f;
            oViseme.components[1].easing = LerpEasings.EasingType.Linear;
            oViseme.components[1].controlType = ExpressionComponent.ControlType.Shape;
            (smr, blendIndex) = GetSMRandBlendIndex("Tight");
            oViseme.controllerVars[1].smr = smr;
            oViseme.controllerVars[1].blendIndex = blendIndex;
            // maxShape is given as a fraction: 54.860 * 0.01 is 0.5486.
            oViseme.controllerVars[1].maxShape = 54.860f * 0.01f;
            
            salsa.visemes.Add(new LipsyncExpression("AI", new InspectorControllerHelperData(), 0f, true));

            var aiViseme = salsa.visemes[4].expData;
            aiViseme.components[0].durationOn = 0.084f;
            aiViseme.components[0].durationOff = 0.105f;
            aiViseme.components[0].controlType = ExpressionComponent.ControlType.Bone;
            
            aiViseme.controllerVars[0].bone = bone;
            aiViseme.controllerVars[0].StoreStartTform();
            aiViseme.controllerVars[0].StoreEndTform();
            // AI turns the jaw further, by -7.348 degrees, and pairs it with the Open shape.
            aiViseme.controllerVars[0].endTform.rot = Quaternion.Euler(aiViseme.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0, 0, -7.348f));

            aiViseme.controllerVars.Add(new InspectorControllerHelperData());
            aiViseme.components.Add(new ExpressionComponent());
            aiViseme.components[1].name = "component 1";
            aiViseme.components[1].durationOn = 0.084f;
            aiViseme.components[1].durationOff = 0.105f;
            aiViseme.components[1].easing = LerpEasings.EasingType.Linear;
            aiViseme.components[1].controlType = ExpressionComponent.ControlType.Shape;
            (smr, blendIndex) = GetSMRandBlendIndex("Open");
            aiViseme.controllerVars[1].smr = smr;
            aiViseme.controllerVars[1].blendIndex = blendIndex;

            // Trigger levels rise with the viseme index, so louder audio picks later, more open
            // visemes.
            salsa.visemes[0].trigger = 0.013f;
            salsa.visemes[1].trigger = 0.116f;
            salsa.visemes[2].trigger = 0.291f;
            salsa.visemes[3].trigger = 0.397f;
            salsa.visemes[4].trigger = 0.513f;
            
            // Runs once every viseme and controller above is filled in, so the controllers are
            // built from the finished settings.
            salsa.UpdateExpressionControllers();
        }


        /// <summary>
        /// Eye setup needs an Eye_Blink shape and bones whose names contain Head, L_Eye and R_Eye.
        /// Without any of them, _eyes stays null and SetLookTarget does nothing. An Eyes component
        /// already on the model is reused as it is.
        /// </summary>
        private void SetupEyes() {
            //Already prepared before.
            if (GetSMRandBlendIndex("Eye_Blink").Item2 == -1
                || GetBone("Head") == null
                || GetBone("L_Eye") == null
                || GetBone("R_Eye") == null) {
                return;
            }

            if (_model.TryGetComponent<Eyes>(out _eyes)) {
                return;
            }
            
            _eyes = _model.AddComponent<Eyes>();
            _eyes.characterRoot = _model.transform;

            // Shares the QueueProcessor that SetupSalsa added, adding a new one only when the
            // model has none.
            _eyes.queueProcessor = _model.GetComponent<QueueProcessor>();
            if (_eyes.queueProcessor == null) // either assign in the inspector or use a Init QueueProcessor if one does not exist
            {
                _eyes.queueProcessor = _model.AddComponent<QueueProcessor>();
            }

            _eyes.lookTarget = null;
            _eyes.affinityPercentage = 0.4f;
            _eyes.useAffinity = true;
            _eyes.BuildHeadTemplate(Eyes.HeadTemplates.Human);
            _eyes.heads[0].expData.controllerVars[0].bone = GetBone("Head");
            _eyes.heads[0].expData.components[0].easing = LerpEasings.EasingType.None;
            _eyes.heads[0].expData.components[0].durationOn = 0.3f;
            _eyes.heads[0].expData.components[0].durationOff = 0.3f;
            _eyes.heads[0].expData.components[0].isAnimatorControlled = true; 
            _eyes.headClamp = new Vector3(90.0f, 120.0f, 0.0f);
            
            _eyes.BuildEyeTemplate(Eyes.EyeTemplates.Human);
            _eyes.RemoveExpression(ref _eyes.eyes, 2); 
            _eyes.eyes[0].expData.controllerVars[0].bone = GetBone("L_Eye");
            _eyes.eyes[1].expData.controllerVars[0].bone = GetBone("R_Eye");
            _eyes.eyeClamp = new Vector3(5.0f, 45.0f);
            
            _eyes.BuildEyelidTemplate(Eyes.EyelidTemplates.Expressive);
            _eyes.eyelidSelection = Eyes.EyelidSelection.DualShape; 
            _eyes.RemoveExpression(ref _eyes.blinklids, 1);

            // Both controllers of the single blink expression drive the same Eye_Blink shape, and
            // the second component is disabled. So one shape makes the blink even though DualShape
            // is selected.
            var (smr, blendIndex) = GetSMRandBlendIndex("Eye_Blink");
            _eyes.blinklids[0].expData.controllerVars[0].smr = smr;
            _eyes.blinklids[0].expData.controllerVars[0].blendIndex = blendIndex;
            _eyes.blinklids[0].expData.components[0].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[0].durationHold = 0.05f;

            _eyes.blinklids[0].expData.controllerVars[1].smr = smr;
            _eyes.blinklids[0].expData.controllerVars[1].blendIndex = blendIndex;
            _eyes.blinklids[0].expData.components[1].durationOn = 0.02f;
            _eyes.blinklids[0].expData.components[1].durationHold = 0.05f;
            _eyes.blinklids[0].expData.components[1].enabled = false;

            _eyes.EnableEyelidTrack(true);
            // Tracking eyelids are copied from the blink setup first, so the lines after it only
            // override the shape and timings of the first track lid.
            _eyes.CopyBlinkToTrack();
            _eyes.eyelidPercentEyes = 0.03f; 
            _eyes.tracklids[0].expData.controllerVars[0].smr = smr;
            _eyes.tracklids[0].expData.controllerVars[0].blendIndex = blendIndex;
            _eyes.tracklids[0].expData.components[0].durationOn = 0.1f;
            _eyes.tracklids[0].expData.components[0].durationHold = 0.1f;

            // The runtime controllers of all four groups are rebuilt from the settings above
            // before Initialize is called.
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.heads);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.eyes);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.blinklids);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.tracklids);
            
            _eyes.Initialize();
        }

        /// <summary>
        /// Returns the first renderer whose shared mesh has a blend shape with exactly this name,
        /// together with its index, or (null, -1). Callers test Item2 against -1 to detect a
        /// missing shape.
        /// </summary>
        private (SkinnedMeshRenderer, int) GetSMRandBlendIndex(string blendShapeName) {
            foreach (var smr in _smrs) {
                if (smr.sharedMesh.GetBlendShapeIndex(blendShapeName) != -1) {
                    return (smr, smr.sharedMesh.GetBlendShapeIndex(blendShapeName));
                }
            }   

            return (null, -1);
        }

        /// <summary>
        /// Matches case-insensitively on any part of the name, so Head also finds a name such as
        /// HeadTop. With several matches, the first one the dictionary yields wins; with none, it
        /// returns null.
        /// </summary>
        private Transform GetBone(string boneName) {
            return _allChildren.Where(child => child.Key.ToLower().Contains(boneName.ToLower())).Select(child => child.Value).FirstOrDefault();
        }

        /// <summary>
        /// Clears the look target through SetLookTarget before hiding the model. Calling Init again
        /// reactivates it and reuses the Salsa and Eyes components already added.
        /// </summary>
        public void Finish() {
            SetLookTarget(null);
            gameObject.SetActive(false);
        }
    }
}
