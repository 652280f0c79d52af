/*
 * Handler for actions with no critical conditions: it never reports a mistake, offers no correct
 * states and ignores SetMistake, so its flags stay false.
 */
using System.Collections.Generic;

namespace Modules.Type3.Estimate.CriticalMistakeHandlers
{
    public class CriticalMistakeHandlerEmpty : CriticalMistakeHandler
    {
        public CriticalMistakeHandlerEmpty(string actionName) : base(actionName)
        {
        }

        public override bool CheckMistake(IReadOnlyDictionary<string, string> _) => false;

        public override IReadOnlyDictionary<string, string> GetCorrectStates() => new Dictionary<string, string>();

        public override void SetMistake(bool value)
        {
        }
    }
}
