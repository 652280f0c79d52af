/*
 * Gives the non-VR ophthalmoscope its local attach pose: 0.25 down and 0.5 along z, yawed 180
 * degrees, with no pitch or roll.
 */
using Core.Diagnostic.InteractableAssets;
using UnityEngine;

namespace CoreNonVr.Diagnostic
{
    public class OphthalmoscopeNonVr : Ophthalmoscope
    {
        protected override Vector3 GetLocalAttachPosition()
        {
            return new Vector3(0, -0.25f, 0.5f);
        }

        protected override Vector3 GetLocalAttachEulerAngles()
        {
            return new Vector3(0, 180, 0);
        }
    }
}
