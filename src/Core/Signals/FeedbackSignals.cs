/*
 * Signals for the feedback panel and helpdesk. The sent signal carries a string, and the indicator
 * toggle carries a boolean.
 */
using Supyrb;

namespace Core.Signals
{
    public class OpenFeedbackPanelSignal : Signal { }
    
    public class FeedbackSentSignal : Signal<string> { }
    
    public class ToggleNewTicketReplyIndicatorSignal : Signal<bool> { }
    
    public class ExternalOpenHelpdeskSignal : Signal{}
}
