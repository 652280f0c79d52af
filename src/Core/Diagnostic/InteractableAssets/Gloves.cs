using UnityEngine;

namespace Core.Diagnostic.InteractableAssets
{
    /// <summary>
    /// The box of gloves: locked while the gloves are being put on or are already worn, so they
    /// can't be taken twice.
    /// </summary>
    public class Gloves : ControllerDependent
    {
        public void SetLocked(bool locked)
        {
            foreach (var collider in GetComponentsInChildren<Collider>(true))
            {
                collider.enabled = !locked;
            }
        }
    }
}
