/*
 * Sets the non-VR tonometer's local attach pose: 0.165 down and 0.5 along z, yawed 180 degrees,
 * with no pitch or roll.
 */
using Core.Diagnostic.InteractableAssets;
using UnityEngine;

namespace CoreNonVr.Diagnostic
{
    public class TonometerNonVr : Tonometer
    {
        protected override Vector3 GetLocalAttachPosition()
        {
            return new Vector3(0, -0.165f, 0.5f);
        }

        protected override Vector3 GetLocalAttachEulerAngles()
        {
            return new Vector3(0, 180, 0);
        }
    }
}
