/*
 * Subclasses the non-VR open world controller so objects made interactable get the peripheral
 * interactable component attached.
 */
using Core.OpenWorld;
using CoreNonVr.OpenWorld;
using CoreNonVr.OpenWorld.InteractableObject;
using UnityEngine;

namespace Platform.OpenWorld
{
    public class OpenWorldControllerPeripheral : OpenWorldControllerNonVr
    {
        protected override InteractableObject<OpenWorldViewNonVr> AddInteractableObjectTo(GameObject @object)
        {
            // AddComponent creates the component on the given GameObject and returns that live
            // instance to the caller.
            return @object.AddComponent<InteractableObjectPeripheral>();
        }
    }
}
