// Stands in for SALSA's Eyes component (head, eye and eyelid gaze): a plain stand-in written from
// this program's callers. Templates build the expression lists the callers then edit by index;
// the settings are kept; nothing is animated here.
using System.Collections.Generic;
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class Eyes : MonoBehaviour
    {
        // The program's files name the same templates in several ways.
        public enum HeadTemplates
        {
            Human,
            Full,
            DefaultLocal,
            HeadHorizontalVertical,
            HeadTwoBones,
            head2
        }

        public enum EyeTemplates
        {
            Human,
            Full,
            DefaultLocal,
            EyesHorizontalVertical,
            SingleBoneEyes,
            eyes2
        }

        public enum EyelidTemplates
        {
            Expressive,
            FullTriple,
            Blink,
            Blendshape_Blink,
            ShapekeyBlink,
            eyelids2
        }

        public enum EyelidSelection
        {
            DualShape,
            Track,
            TrackBlink,
            EyelidTrack,
            tracking
        }

        // Properties, not fields: a component added at run time starts with these unset.
        public Transform characterRoot { get; set; }
        public QueueProcessor queueProcessor { get; set; }
        public Transform lookTarget { get; set; }

        public Vector3 headTargetOffset;
        public float affinityPercentage = 0.75f;
        public bool useAffinity;
        public bool headRandom = true;
        public bool headEnabled = true;
        public Vector3 headClamp;
        public Vector3 eyeClamp;
        public bool eyeRandom = true;
        public bool blinkEnabled = true;
        public bool trackEnabled = true;
        public bool eyelidTrackEnabled;
        public EyelidSelection eyelidSelection;
        public float eyelidPercentEyes;

        public List<EyesExpression> heads = new List<EyesExpression>();
        public List<EyesExpression> eyes = new List<EyesExpression>();
        public List<EyesExpression> blinklids = new List<EyesExpression>();
        public List<EyesExpression> tracklids = new List<EyesExpression>();

        public bool IsInitialized { get; private set; }

        public Dictionary<EyesExpression, int> RuntimeControllers { get; } = new Dictionary<EyesExpression, int>();

        public void BuildHeadTemplate(HeadTemplates template)
        {
            heads = new List<EyesExpression>
            {
                new EyesExpression("head", new Expression("head").With(ExpressionComponent.ControlType.Bone))
            };
        }

        /// <summary>Builds three eye entries (left, right and a spare one the callers remove).</summary>
        public void BuildEyeTemplate(EyeTemplates template)
        {
            eyes = new List<EyesExpression>();
            foreach (var name in new[] { "eyeL", "eyeR", "eye" })
            {
                eyes.Add(new EyesExpression(name, new Expression(name).With(ExpressionComponent.ControlType.Bone)));
            }
        }

        /// <summary>Builds two blink entries, each with an upper and a lower lid.</summary>
        public void BuildEyelidTemplate(EyelidTemplates template)
        {
            blinklids = new List<EyesExpression>();
            foreach (var name in new[] { "eyelidL", "eyelidR" })
            {
                blinklids.Add(new EyesExpression(name, new Expression(name)
                    .With(ExpressionComponent.ControlType.Shape)
                    .With(ExpressionComponent.ControlType.Shape)));
            }
            tracklids = new List<EyesExpression>();
        }

        public void RemoveExpression(ref List<EyesExpression> expressions, int index)
        {
            if (expressions != null && index >= 0 && index < expressions.Count)
            {
                expressions.RemoveAt(index);
            }
        }

        public void EnableEyelidTrack(bool enable)
        {
            eyelidTrackEnabled = enable;
        }

        public void EnableHead(bool enable)
        {
            headEnabled = enable;
        }

        /// <summary>Makes the tracking lids copies of the blink lids.</summary>
        public void CopyBlinkToTrack()
        {
            tracklids = blinklids.ConvertAll(b => new EyesExpression(b.name, b.expData.Clone()));
        }

        /// <summary>Counts the component/controller pairs now in use (pairs at the same index).</summary>
        public void UpdateRuntimeExpressionControllers(ref List<EyesExpression> expressions)
        {
            foreach (var expression in expressions)
            {
                RuntimeControllers[expression] = System.Math.Min(expression.expData.components.Count,
                    expression.expData.controllerVars.Count);
            }
        }

        public void Initialize()
        {
            IsInitialized = true;
        }
    }
}
