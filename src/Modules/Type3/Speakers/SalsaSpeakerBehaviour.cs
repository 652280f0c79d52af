/*
 * Adds SALSA lip sync and Eyes components to a character at runtime, wiring them to blend shapes
 * and bones it finds by name under this object. Initialize adds one AudioSource, caches every
 * skinned renderer and child transform, then runs SetupSalsa and SetupEyes. Each setup checks for
 * the shapes and bones it needs and returns without adding anything if one is missing, so a
 * character can end up with lip sync, eye motion, both or neither. Speak plays preloaded speech
 * through the cached AudioSource, which is also the source Salsa reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using CrazyMinnow.SALSA;
using UnityEngine;

using Object = UnityEngine.Object;
namespace Modules.Type3.Speakers
{
    public class SalsaSpeakerBehaviour : MonoBehaviour, ISpeakerBehaviour
    {
        CharacterType _characterType;
        CharacterGender _gender;
        /// <summary>
        /// Created in Initialize and used twice: Speak plays audio into it and Salsa is pointed at
        /// it, which is how mouth motion follows the speech.
        /// </summary>
        AudioSource _audioSource;
        /// <summary>
        /// Stays null when SetupEyes returns early because a bone or the Eye_Blink shape is
        /// missing.
        /// </summary>
        Eyes _eyes;
        /// <summary>
        /// Filled once in Initialize and searched in array order by GetSmrAndBlendIndex, so
        /// renderers added later are not seen.
        /// </summary>
        SkinnedMeshRenderer[] smrs;
        /// <summary>
        /// Child transforms keyed by name, including this object's own transform; when names
        /// repeat, the first one found keeps the slot.
        /// </summary>
        Dictionary<string, Transform> _allChildren;
        Speaker _speaker;

        public ISpeakerBehaviour Initialize(CharacterType characterType, CharacterGender gender, Speaker speaker, Transform lookTarget)
        {
            _characterType = characterType;
            _gender = gender;
            _speaker = speaker;
            // Added before SetupSalsa, because the Salsa component is pointed at this source.
            _audioSource = gameObject.AddComponent<AudioSource>();
            smrs = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
            _allChildren = new Dictionary<string, Transform>();
            foreach (var child in transform.GetComponentsInChildren<Transform>())
            {
                if (!_allChildren.ContainsKey(child.name))
                {
                    _allChildren.Add(child.name, child);
                }
            }
            // Order matters: SetupSalsa may add a QueueProcessor that SetupEyes then reuses
            // instead of adding a second one.
            SetupSalsa();
            SetupEyes(lookTarget);
            return this;
        }

        public void ToggleHeadLocking(bool toLock)
        {
            // The flag is inverted: locking turns Eyes head movement off and unlocking turns it
            // on; this needs the Eyes component that SetupEyes creates.
            _eyes.EnableHead(!toLock);
        }

        public async UniTask Speak(string text)
        {
            // Reapplied on every call so this utterance uses this character's type and gender.
            _speaker.SetCharacterTypeGender(_characterType, _gender);
            // Audio goes to this object's AudioSource; the call is not awaited, so WaitSpeaking
            // below decides when Speak returns, and CancellationToken.None means that wait cannot
            // be cancelled from here.
            _speaker.SpeakPreloaded(text, _characterType, _audioSource).Forget();
            await _speaker.WaitSpeaking(CancellationToken.None);
        }

        void SetupSalsa()
        {
            // All seven shapes and a bone whose name contains JawRoot must exist; otherwise no
            // Salsa is added and speech still plays, just with no mouth motion.
            if (new List<string>(new[]
                {
                    "Lip_Open",
                    "Tongue_Raise",
                    "Tongue_Out",
                    "Mouth_Bottom_Lip_Bite",
                    "Open",
                    "Tight",
                    "Mouth_Bottom_Lip_Under",
                }).Any(x => GetSmrAndBlendIndex(x).index == -1) || GetBone("JawRoot") == null)
            {
                return;
            }

            var salsa = gameObject.AddComponent<Salsa>();
            salsa.audioSrc = _audioSource;
            // Salsa runs its expressions through a QueueProcessor; SetupEyes reuses this one.
            salsa.queueProcessor = gameObject.AddComponent<QueueProcessor>();

            salsa.useTimingsOverride = false;
            salsa.originalUpdateDelay = 0.085090039f;

            // Cleared so the five visemes added below sit at indices 0 to 4, which the index
            // accesses and the trigger assignments at the end rely on.
            salsa.visemes.Clear();

            // Each new LipsyncExpression is used as already holding one component and one
            // controller entry at index 0, which the next lines configure directly.
            salsa.visemes.Add(new LipsyncExpression("etc", new InspectorControllerHelperData(), 0.0f, true));
            var etc = salsa.visemes[0].expData;
            var etcSmrAndBlendIndex = GetSmrAndBlendIndex("Lip_Open");
            etc.components[0].durationOn = 0.0840000063f;
            etc.components[0].durationOff = 0.104999988f;
            etc.controllerVars[0].smr = etcSmrAndBlendIndex.smr;
            etc.controllerVars[0].blendIndex = etcSmrAndBlendIndex.index;

            salsa.visemes.Add(new LipsyncExpression("L", new InspectorControllerHelperData(), 0.0f, true));
            var l = salsa.visemes[1].expData;
            l.components[0].durationOn = 0.0840000063f;
            l.components[0].durationOff = 0.104999988f;
            // Component 0 of L is switched to bone control, so it moves the jaw rather than a
            // blend shape.
            l.components[0].controlType = ExpressionComponent.ControlType.Bone;
            var jawBone = GetBone("JawRoot");
            l.controllerVars[0].bone = jawBone;
            // The start pose is the jaw's current transform; the end pose is that same transform
            // turned a further -5.416 degrees about z, so the viseme opens the jaw by that angle.
            l.controllerVars[0].StoreStartTform();
            l.controllerVars[0].StoreEndTform();
            l.controllerVars[0].endTform.rot = Quaternion.Euler(l.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0.0f, 0.0f, -5.41600037f));

            // controllerVars and components grow in step: entry i of one pairs with entry i of the
            // other, so every Add to one list must be matched by an Add to the other.
            l.controllerVars.Add(new InspectorControllerHelperData());
            l.components.Add(new ExpressionComponent());
            l.components[1].name = "component 1";
            l.components[1].durationOn = 0.0840000063f;
            l.components[1].durationOff = 0.104999988f;
            l.components[1].easing = LerpEasings.EasingType.Linear;
            l.components[1].controlType = ExpressionComponent.ControlType.Shape;

            var tongueSmrAndBlendIndex = GetSmrAndBlendIndex("Tongue_Raise");
            l.controllerVars[1].smr = tongueSmrAndBlendIndex.smr;
            l.controllerVars[1].blendIndex = tongueSmrAndBlendIndex.index;

            l.controllerVars.Add(new InspectorControllerHelperData());
            l.components.Add(new ExpressionComponent());
            l.components[2].name = "component 2";
            l.components[2].durationOn = 0.0840000063f;
            l.components[2].durationOff = 0.104999988f;
            l.components[2].easing = LerpEasings.EasingType.Linear;
            l.components[2].controlType = ExpressionComponent.ControlType.Shape;
            var tongueOutSmrAndBlendIndex = GetSmrAndBlendIndex("Tongue_Out");
            l.controllerVars[2].smr = tongueOutSmrAndBlendIndex.smr;
            l.controllerVars[2].blendIndex = tongueOutSmrAndBlendIndex.index;

            // FV uses shapes only: its default component 0 drives Mouth_Bottom_Lip_Under and an
            // added component 1 drives Mouth_Bottom_Lip_Bite.
            salsa.visemes.Add(new LipsyncExpression("FV", new InspectorControllerHelperData(), 0.0f, true));
            var fv = salsa.visemes[2].expData;
            var fvSmrAndBlendIndex = GetSmrAndBlendIndex("Mouth_Bottom_Lip_Under");
            fv.controllerVars[0].smr = fvSmrAndBlendIndex.smr;
            fv.controllerVars[0].blendIndex = fvSmrAndBlendIndex.index;
            fv.controllerVars.Add(new InspectorControllerHelperData());
            fv.components.Add(new ExpressionComponent());
            fv.components[1].name = "component 1";
            fv.components[1].durationOn = 0.0840000063f;
            fv.components[1].durationOff = 0.104999988f;
            fv.components[1].easing = LerpEasings.EasingType.Linear;
            fv.components[1].controlType = ExpressionComponent.ControlType.Shape;
            var mouthBottomLipBiteSmrAndBlendIndex = GetSmrAndBlendIndex("Mouth_Bottom_Lip_Bite");
            fv.controllerVars[1].smr = mouthBottomLipBiteSmrAndBlendIndex.smr;
            fv.controllerVars[1].blendIndex = mouthBottomLipBiteSmrAndBlendIndex.index;

            // O reuses the jaw bone with the same -5.416 degree z offset as L and adds the Tight
            // shape as a second component.
            salsa.visemes.Add(new LipsyncExpression("O", new InspectorControllerHelperData(), 0.0f, true));
            var o = salsa.visemes[3].expData;
            o.components[0].durationOn = 0.0840000063f;
            o.components[0].durationOff = 0.104999988f;
            o.components[0].controlType = ExpressionComponent.ControlType.Bone;
            o.controllerVars[0].bone = jawBone;
            o.controllerVars[0].StoreStartTform();
            o.controllerVars[0].StoreEndTform();
            o.controllerVars[0].endTform.rot = Quaternion.Euler(o.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0.0f, 0.0f, -5.41600037f));

            o.controllerVars.Add(new InspectorControllerHelperData());
            o.components.Add(new ExpressionComponent());
            o.components[1].name = "component 1";
            o.components[1].durationOn = 0.0840000063f;
            o.components[1].durationOff = 0.104999988f;
            o.components[1].easing = LerpEasings.EasingType.Linear;
            o.components[1].controlType = ExpressionComponent.ControlType.Shape;
            var tightSmrAndBlendIndex = GetSmrAndBlendIndex("Tight");
            o.controllerVars[1].smr = tightSmrAndBlendIndex.smr;
            o.controllerVars[1].blendIndex = tightSmrAndBlendIndex.index;
            // maxShape caps the shape's peak: 54.86 / 100 gives 0.5486, so Tight reaches about 55
            // percent of full weight.
            o.controllerVars[1].maxShape = 54.8600006f / 100;

            salsa.visemes.Add(new LipsyncExpression("AI", new InspectorControllerHelperData(), 0.0f, true));
            var ai = salsa.visemes[4].expData;
            ai.components[0].durationOn = 0.0840000063f;
            ai.components[0].durationOff = 0.104999988f;
            ai.components[0].controlType = ExpressionComponent.ControlType.Bone;
            ai.controllerVars[0].bone = jawBone;
            ai.controllerVars[0].StoreStartTform();
            ai.controllerVars[0].StoreEndTform();
            // AI opens the jaw further than L and O: -7.348 degrees about z against -5.416.
            ai.controllerVars[0].endTform.rot = Quaternion.Euler(ai.controllerVars[0].endTform.rot.eulerAngles + new Vector3(0.0f, 0.0f, -7.3480015f));

            ai.controllerVars.Add(new InspectorControllerHelperData());
            ai.components.Add(new ExpressionComponent());
            ai.components[1].name = "component 1";
            ai.components[1].durationOn = 0.0840000063f;
            ai.components[1].durationOff = 0.104999988f;
            ai.components[1].easing = LerpEasings.EasingType.Linear;
            ai.components[1].controlType = ExpressionComponent.ControlType.Shape;
            var openSmrAndBlendIndex = GetSmrAndBlendIndex("Open");
            ai.controllerVars[1].smr = openSmrAndBlendIndex.smr;
            ai.controllerVars[1].blendIndex = openSmrAndBlendIndex.index;

            // One trigger per viseme, in the order added, rising from index 0 to index 4.
            salsa.visemes[0].trigger = 0.0129999993f;
            salsa.visemes[1].trigger = 0.115999994f;
            salsa.visemes[2].trigger = 0.290999979f;
            salsa.visemes[3].trigger = 0.397000015f;
            salsa.visemes[4].trigger = 0.513000011f;

            // Rebuilds Salsa's runtime controllers from the data edited above; edits made after
            // this call would not be picked up.
            salsa.UpdateExpressionControllers();
        }

        void SetupEyes(Transform lookTarget)
        {
            var requiredBones = new List<string>(new[]
            {
                "Head",
                "L_Eye",
                "R_Eye"
            });
            var blinkSmrAndBlendIndex = GetSmrAndBlendIndex("Eye_Blink");
            // Eyes is added only when the Eye_Blink shape and the Head, L_Eye and R_Eye bones are
            // all found; otherwise _eyes stays null.
            if (blinkSmrAndBlendIndex.index == -1 || requiredBones.Any(x => GetBone(x) == null))
            {
                return;
            }
            _eyes = gameObject.AddComponent<Eyes>();
            _eyes.characterRoot = gameObject.transform;
            // Reuses the QueueProcessor that SetupSalsa added, when there is one.
            _eyes.queueProcessor = gameObject.GetComponent<QueueProcessor>();
            if (_eyes.queueProcessor == null)
            {
                _eyes.queueProcessor = gameObject.AddComponent<QueueProcessor>();
            }
            _eyes.lookTarget = lookTarget;
            _eyes.affinityPercentage = 0.4f;
            _eyes.useAffinity = false;
            _eyes.headRandom = false;

            _eyes.EnableHead(true);
            // The full head template fills heads, and entry 0 is then pointed at the Head bone
            // with a 0.3 on and off ease-in.
            _eyes.BuildHeadTemplate(Eyes.HeadTemplates.Full);

            _eyes.heads[0].expData.controllerVars[0].bone = GetBone("Head");
            _eyes.heads[0].expData.components[0].easing = LerpEasings.EasingType.EaseIn;
            _eyes.heads[0].expData.components[0].durationOn = 0.300000012f;
            _eyes.heads[0].expData.components[0].durationOff = 0.300000012f;
            _eyes.heads[0].expData.components[0].isAnimatorControlled = true;
            _eyes.headClamp = new Vector3(90.0f, 120.0f, 0.0f);

            _eyes.BuildEyeTemplate(Eyes.EyeTemplates.Full);
            // Removes the expression at index 2 of the full eye template, leaving entries 0 and 1
            // for the left and right eye bones.
            _eyes.RemoveExpression(ref _eyes.eyes, 2);
            _eyes.eyes[0].expData.controllerVars[0].bone = GetBone("L_Eye");
            _eyes.eyes[1].expData.controllerVars[0].bone = GetBone("R_Eye");
            _eyes.eyeClamp = new Vector3(5.0f, 45.0f);

            _eyes.BuildEyelidTemplate(Eyes.EyelidTemplates.FullTriple);
            _eyes.eyelidSelection = Eyes.EyelidSelection.Track;
            // Only blinklids[0] is kept; both of its controllers are pointed at the same Eye_Blink
            // shape, and component 1 is then disabled so only component 0 blinks.
            _eyes.RemoveExpression(ref _eyes.blinklids, 1);
            _eyes.blinklids[0].expData.controllerVars[0].smr = blinkSmrAndBlendIndex.smr;
            _eyes.blinklids[0].expData.controllerVars[0].blendIndex = blinkSmrAndBlendIndex.index;
            _eyes.blinklids[0].expData.components[0].durationOn = 0.0199999996f;
            _eyes.blinklids[0].expData.components[0].durationHold = 0.0500000007f;
            _eyes.blinklids[0].expData.controllerVars[1].smr = blinkSmrAndBlendIndex.smr;
            _eyes.blinklids[0].expData.controllerVars[1].blendIndex = blinkSmrAndBlendIndex.index;
            _eyes.blinklids[0].expData.components[1].durationOn = 0.0199999996f;
            _eyes.blinklids[0].expData.components[1].durationHold = 0.0500000007f;
            _eyes.blinklids[0].expData.components[1].enabled = false;
            _eyes.EnableEyelidTrack(true);
            // Copies the blink setup into tracklids; tracklids[0] then gets its own longer on and
            // hold durations.
            _eyes.CopyBlinkToTrack();
            _eyes.eyelidPercentEyes = 0.0299999993f;
            _eyes.tracklids[0].expData.controllerVars[0].smr = blinkSmrAndBlendIndex.smr;
            _eyes.tracklids[0].expData.controllerVars[0].blendIndex = blinkSmrAndBlendIndex.index;
            _eyes.tracklids[0].expData.components[0].durationOn = 0.100000001f;
            _eyes.tracklids[0].expData.components[0].durationHold = 0.100000001f;

            // Runtime controllers are rebuilt for all four groups after every edit, and Initialize
            // runs last so Eyes starts from the final settings.
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.heads);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.eyes);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.blinklids);
            _eyes.UpdateRuntimeExpressionControllers(ref _eyes.tracklids);

            _eyes.Initialize();
        }

        (SkinnedMeshRenderer smr, int index) GetSmrAndBlendIndex(string blendShapeName)
        {
            // Returns the first renderer, in smrs order, whose shared mesh has the named shape,
            // together with that shape's index; (null, -1) when none has it, which callers test
            // through index == -1.
            foreach (var smr in smrs)
            {
                if (smr.sharedMesh.GetBlendShapeIndex(blendShapeName) != -1)
                {
                    return (smr, smr.sharedMesh.GetBlendShapeIndex(blendShapeName));
                }
            }
            return (null, -1);
        }

        Transform GetBone(string boneName)
        {
            // Case-insensitive substring match that returns the first hit in dictionary order:
            // GetBone("Head") also matches a child named "head_end", so when several children
            // match only one is returned; null when none match.
            return _allChildren.Where(child => child.Key.ToLower().Contains(boneName.ToLower())).Select(child => child.Value).FirstOrDefault();
        }
    }
}
