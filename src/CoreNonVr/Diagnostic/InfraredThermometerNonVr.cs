/*
 * Gives the non-VR infrared thermometer its local attach pose: 0.125 down and 0.5 along z, yawed
 * 180 and rolled 90 degrees.
 */
using Core.Diagnostic.InteractableAssets;
using UnityEngine;

namespace CoreNonVr.Diagnostic
{
    public class InfraredThermometerNonVr : InfraredThermometer
    {
        protected override Vector3 GetLocalAttachPosition()
        {
            return new Vector3(0, -0.125f, 0.5f);
        }

        protected override Vector3 GetLocalAttachEulerAngles()
        {
            return new Vector3(0, 180, 90);
        }
    }
}
