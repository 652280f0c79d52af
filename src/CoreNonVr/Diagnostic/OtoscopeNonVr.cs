/*
 * Sets the non-VR otoscope's local attach pose, the same as the ophthalmoscope's: 0.25 down, 0.5
 * along z, yawed 180 degrees.
 */
using Core.Diagnostic.InteractableAssets;
using UnityEngine;

namespace CoreNonVr.Diagnostic
{
    public class OtoscopeNonVr : Otoscope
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
