/*
 * Parameterless signals close or repeat from the report viewer and show source info. The two
 * select signals carry the chosen source as a string.
 */
using Supyrb;

namespace Core.Signals
{
    public class ForceCloseReportControllerSignal : Signal { }
    
    public class RepeatCaseFromReportViewerSignal : Signal { }

    public class CloseReportViewerSignal : Signal { }
    
    public class ShowBookSourcesInfoSignal : Signal { }

    public class SelectBookSourceSignal : Signal<string> { }
    
    public class ShowAddressablesSourcesInfoSignal : Signal { }

    public class SelectAddressablesSourceSignal : Signal<string> { }
}
