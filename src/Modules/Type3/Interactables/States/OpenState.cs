/*
 * State in which the interactable's action menu is shown; entering it opens the menu. In the
 * default variant, a click outside UI closes the menu and returns to available. The touch variant
 * also highlights the object and shows its hint, and only hides the hint on a tap over UI. Any
 * other tap returns to available, and the menu and hint are closed only when that tap hit no
 * interactable.
 */
namespace Modules.Type3.Interactables.States
{
    public class OpenState : InteractableState
    {
        /// <summary>
        /// The constructor is private, so only the nested variants exist.
        /// </summary>
        private OpenState(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
        {
            Interactable.ToggleMenu(true);
        }

        public class OpenStateDefault : OpenState
        {
            public OpenStateDefault(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
            { }

            public override InteractableState UpdateAndReturnNextState()
            {
                // Clicks over UI leave the menu open.
                if (!InputProcessor.IsClicked() || InputProcessor.IsOverUI())
                {
                    return null;
                }
                Interactable.ToggleMenu(false);
                return InputProcessor.CreateAvailableState(Interactable);
            }
        }
        
        public class OpenStateTouch : OpenState
        {
            public OpenStateTouch(Interactable interactable, InputProcessors.InputProcessor inputProcessor) : base(interactable, inputProcessor)
            {
                Interactable.SetLayer(Visuals.Visual.InteractableLayer.Highlight);
                Interactable.ToggleHint(true);
            }

            public override InteractableState UpdateAndReturnNextState()
            {
                if (!InputProcessor.IsClicked())
                {
                    return null;
                }

                if (InputProcessor.IsOverUI())
                {
                    Interactable.ToggleHint(false);
                    return null;
                }

                // A tap on any interactable returns to available without closing the menu or hint
                // here.
                if (!InputProcessor.PointedInteractableEquals(null))
                {
                    return InputProcessor.CreateAvailableState(Interactable);
                }
                // A tap on empty space closes both the menu and the hint.
                Interactable.ToggleMenu(false);
                Interactable.ToggleHint(false);
                return InputProcessor.CreateAvailableState(Interactable);
            }
        }
    }
}
