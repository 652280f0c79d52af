/*
 * Base for checks that judge state updates against an action's critical conditions. In the
 * handlers shown, MistakeWasMade stays set once any mistake is seen, while MistakeMadeLastTime
 * reflects only the latest check or SetMistake call.
 */
using System.Collections.Generic;

namespace Modules.Type3.Estimate.CriticalMistakeHandlers
{
    public abstract class CriticalMistakeHandler
    {
        public bool MistakeWasMade = false;
        public bool MistakeMadeLastTime = false;
        protected readonly string ActionName;
        
        protected CriticalMistakeHandler(string actionName)
        {
            ActionName = actionName;
        }
        
        public abstract bool CheckMistake(IReadOnlyDictionary<string, string> globalStates);
        public abstract IReadOnlyDictionary<string, string> GetCorrectStates();
        public abstract void SetMistake(bool value);
    }
}
