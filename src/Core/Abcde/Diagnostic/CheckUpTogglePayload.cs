/*
 * Immutable event data that DiagnosticData raises through OnCheckUpToggle when a check-up is
 * selected or deselected.
 */
using Core.Books.V2;
using Core.Common;

namespace Core.Abcde.Diagnostic
{
    public class CheckUpTogglePayload
    {
        public readonly CheckUpRef CheckUp;
        public readonly bool Selected;
        public readonly Opt<DhType> DhTypeOpt;
        /// <summary>
        /// Filled from the userName argument of the select or deselect call.
        /// </summary>
        public readonly string SenderName;
        /// <summary>
        /// Deselect events always carry the default true, since DeselectCheckUp passes no value.
        /// </summary>
        public readonly bool PlayNextHint;
        public readonly Opt<Grading.CheckTableActionType.Type> CheckUpType;
        public CheckUpTogglePayload(CheckUpRef checkUp, bool selected, Opt<DhType> dhTypeOpt,
            Opt<Grading.CheckTableActionType.Type> checkUpType, string senderName = null, bool playNextHint = true)
        {
            CheckUp = checkUp;
            Selected = selected;
            DhTypeOpt = dhTypeOpt;
            CheckUpType = checkUpType;
            SenderName = senderName;
            PlayNextHint = playNextHint;
        }
    }
}
