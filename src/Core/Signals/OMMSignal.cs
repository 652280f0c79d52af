/*
 * Signals for action models: building one from a string, choosing an option inside a selection,
 * completing one by string, and toggling a universal panel footer button.
 */
using Supyrb;

namespace Core.Signals
{
    public class BuildActionSignal : Signal<string> { }

    public class SelectActionModelOptionSignal : Signal<SelectActionModelOptionSignal.Config>
    {
        /// <summary>
        /// A readonly struct, so its three ids and the option name are fixed at construction and
        /// passed by value when dispatched.
        /// </summary>
        public struct Config
        {
            public readonly string ActionModelId;
            public readonly string SelectionId;
            public readonly string OptionId;
            public readonly string OptionName;

            public Config(string actionModelId, string selectionId, string optionId, string optionName)
            {
                ActionModelId = actionModelId;
                SelectionId = selectionId;
                OptionId = optionId;
                OptionName = optionName;
            }
        }
    }

    public class CompleteActionModelSignal : Signal<string> { }
    
    public class UniversalPanelFooterButtonSignal : Signal<bool> { }
}
