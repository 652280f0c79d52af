/*
 * Parameterless signals that report developer mode being enabled and request toggling its prompt.
 */
using Supyrb;

namespace Core.Signals
{
    public class DeveloperModeEnabledSignal : Signal { }
    
    public class ToggleDeveloperModePromptSignal : Signal { }
}
