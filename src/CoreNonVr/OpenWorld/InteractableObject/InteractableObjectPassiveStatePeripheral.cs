/*
 * Idle state of an interactable: default layer, no answer description, and a switch to focus as
 * soon as the object is hovered.
 */
using Core.OpenWorld;

namespace CoreNonVr.OpenWorld.InteractableObject
{
    public class InteractableObjectPassiveStatePeripheral : InteractableObjectState<OpenWorldViewNonVr>
    {
        /// <summary>
        /// Used only for the initial state, which has no previous state to copy Io and Owc from, so
        /// they are set directly here.
        /// </summary>
        public InteractableObjectPassiveStatePeripheral(InteractableObject<OpenWorldViewNonVr> io,
            OpenWorldController<OpenWorldViewNonVr> owc)
        {
            Io = io;
            Owc = owc;
        }
        public InteractableObjectPassiveStatePeripheral(InteractableObjectState<OpenWorldViewNonVr> previous) : base(previous)
        {
        }

        public override void Enter()
        {
            Owc.view.SetAnswerDescription(null);
            Io.SetLayer(IOLayer.Default);
        }

        public override InteractableObjectState<OpenWorldViewNonVr> Update()
        {
            if (Io.IsHovered())
                return new InteractableObjectFocusStatePeripheral(this);
            return null;
        }
    }
}
