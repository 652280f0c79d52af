/*
 * Gives the non-VR glucometer its local attach pose: 0.125 down and 0.5 along z, pitched 45 and
 * yawed 180 degrees.
 */
using Core.Diagnostic.InteractableAssets;
using UnityEngine;

namespace CoreNonVr.Diagnostic
{
    public class GlucometerNonVr : Glucometer
    {
        protected override Vector3 GetLocalAttachPosition()
        {
            return new Vector3(0, -0.125f, 0.5f);
        }

        protected override Vector3 GetLocalAttachEulerAngles()
        {
            return new Vector3(45f, 180f, 0);
        }
    }
}
