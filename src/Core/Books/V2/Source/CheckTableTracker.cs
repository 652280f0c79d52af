/*
 * Walks a check table's actions in order, grouped into sections, and keeps the current position as
 * a section index and an action index. GetActionsBySection splits the flat list once, in the
 * constructor. Next, Prev and SetCurrentAction move the position, and GetCurrentAction reads it.
 * The runtime-id lookups map an action back to its position or its rank. An alternative action can
 * be stored apart from the position and cleared again.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common;

namespace Core.Books.V2.Source
{
    public class CheckTableTracker
    {
        private readonly List<List<CheckTableAction>> _actionsBySection;
        public Opt<CheckTableAction> AlternativeAction { get; private set; }
        public readonly CheckTable CheckTable;
        private int _sectionIndex;
        private int _actionIndex;

        public bool FirstAction => _actionIndex == 0 && _sectionIndex == 0;
        public bool LastAction => _sectionIndex == _actionsBySection.Count - 1 && _actionIndex == _actionsBySection[_sectionIndex].Count - 1;

        public CheckTableTracker(CheckTable checkTable)
        {
            ClearAlternativeAction();
            CheckTable = checkTable;
            _actionsBySection = GetActionsBySection(checkTable);
        }

        /// <summary>
        /// Each level-0 action opens a new section and is not kept itself; every other action joins
        /// the latest section. The first action must be level 0, because Last() throws on an empty
        /// list. Example: levels 0,1,2,0,1 give sections [1,2] and [1].
        /// </summary>
        private static List<List<CheckTableAction>> GetActionsBySection(CheckTable checkTable)
        {
            var section = new List<List<CheckTableAction>>();
            foreach (var action in checkTable.Actions)
            {
                if (action.Level == 0)
                {
                    section.Add(new List<CheckTableAction>());
                    continue;
                }
                
                section.Last().Add(action);
            }

            return section;
        }

        /// <summary>
        /// Gives each action its own trigger ids in order. An action uses its action triggers if it
        /// has any, otherwise its checkup ids as strings, otherwise one dialog_ id built from its
        /// runtime id.
        /// </summary>
        public List<string> GetAllTriggerIds()
        {
            return _actionsBySection
                .SelectMany(section => section)
                .SelectMany(action =>
                {
                    if (action.ActionTriggers.IsSome(out var actionTriggers))
                        return actionTriggers;
                        
                    if (action.CheckupIdTriggers.IsSome(out var checkupIdTriggers))
                        return checkupIdTriggers.Select(i => i.ToString());
                        
                    return new [] { "dialog_" + action.RuntimeId };
                })
                .ToList();
        }

        /// <summary>
        /// Moves one action forward, stepping to the first action of the next section at a section
        /// end. At the last action of the last section it returns false and stays put.
        /// </summary>
        public bool Next()
        {
            if (_actionIndex == _actionsBySection[_sectionIndex].Count - 1)
            {
                if (_sectionIndex == _actionsBySection.Count - 1) 
                    return false;
                    
                _actionIndex = 0;
                _sectionIndex++;
                return true;
            }

            _actionIndex++;
            return true;
        }
        
        /// <summary>
        /// Works like Next in reverse: at a section start it moves to the last action of the
        /// previous section, and at the very first action it returns false without moving.
        /// </summary>
        public bool Prev()
        {
            if (_actionIndex == 0)
            {
                if (_sectionIndex == 0) 
                    return false;
                    
                _sectionIndex--;
                _actionIndex = _actionsBySection[_sectionIndex].Count - 1;
                return true;
            }

            _actionIndex--;
            return true;
        }

        public CheckTableAction GetCurrentAction() => _actionsBySection[_sectionIndex][_actionIndex];

        /// <summary>
        /// The indices are not checked here; an out-of-range pair makes later GetCurrentAction
        /// calls throw.
        /// </summary>
        public void SetCurrentAction(int sectionIndex, int actionIndex)
        {
            _sectionIndex = sectionIndex;
            _actionIndex = actionIndex;
        }

        public Opt<List<CheckTableAction>> GetCurrentSection()
        {
            return _sectionIndex < _actionsBySection.Count ? _actionsBySection[_sectionIndex] : Opt<List<CheckTableAction>>.None();
        }

        public void ClearAlternativeAction()
        {
            AlternativeAction = Opt<CheckTableAction>.None();
        }

        public void SetAlternativeActionToBeCurrent()
        {
            AlternativeAction = GetCurrentAction();
        }

        /// <summary>
        /// Counts actions across all sections in order until a runtime id matches, and returns that
        /// zero-based count. It returns 0 when no action matches.
        /// </summary>
        public int GetActionRank(string actionId)
        {
            var rank = 0;
            var counter = 0;
            foreach (var a in _actionsBySection.SelectMany(section => section))
            {
                if (a.RuntimeId == actionId)
                {
                    rank = counter;
                    break;
                }
                counter++;
            }
            return rank;
        }

        public Opt<(int sectionIndex, int actionIndex)> FindActionByRuntimeId(string runtimeId)
        {
            for (var sectionIndex = 0; sectionIndex < _actionsBySection.Count; sectionIndex++)
            {
                var section = _actionsBySection[sectionIndex];
                for (var actionIndex = 0; actionIndex < section.Count; actionIndex++)
                {
                    if (section[actionIndex].RuntimeId != runtimeId) 
                        continue;
                    
                    return (sectionIndex, actionIndex);
                }
            }
            return Opt<(int, int)>.None();
        }
    }
}
