// Stands in for SALSA's lip-sync component: a plain stand-in written from this program's callers.
// It keeps the audio source, timings and visemes the program sets; nothing is animated here.
using System.Collections.Generic;
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class Salsa : MonoBehaviour
    {
        // Properties, not fields: a component added at run time starts with these unset.
        public AudioSource audioSrc { get; set; }
        public QueueProcessor queueProcessor { get; set; }

        public bool useTimingsOverride;
        public float originalUpdateDelay = 0.08f;
        public List<LipsyncExpression> visemes = new List<LipsyncExpression>();

        /// <summary>The visemes in use, rebuilt from the edited list by UpdateExpressionControllers.</summary>
        public IReadOnlyList<LipsyncExpression> RuntimeVisemes { get; private set; } = new List<LipsyncExpression>();

        public void UpdateExpressionControllers()
        {
            RuntimeVisemes = visemes.FindAll(v => v.expData.components.Count == v.expData.controllerVars.Count);
        }
    }
}
