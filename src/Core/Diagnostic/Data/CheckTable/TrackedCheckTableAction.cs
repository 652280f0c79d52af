/*
 * Tracks one check-table action by ID, with an in-order flag and a list of triggers that
 * Newtonsoft.Json serializes under fixed property names. The private JsonConstructor lets
 * deserialization fill the readonly fields. AddTrigger keeps trigger IDs unique.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Books.V2.Source;
using Newtonsoft.Json;

namespace Core.Diagnostic.Data.CheckTable
{
    public class TrackedCheckTableAction
    {
        [JsonProperty(PropertyName = "ID")]
        public readonly string ID;
        
        [JsonProperty(PropertyName = "IsDoneInOrder")]
        public bool IsDoneInOrder;
        
        [JsonProperty(PropertyName = "Triggers")]
        public readonly List<Trigger> Triggers = new List<Trigger>();
        
        [JsonConstructor]
        private TrackedCheckTableAction()
        {
        }

        public TrackedCheckTableAction(string id)
        {
            ID = id;
        }

        /// <summary>
        /// Returns false and keeps the existing entry when a trigger with the same ID is already
        /// present, so the first trigger added wins.
        /// </summary>
        public bool AddTrigger(Trigger action)
        {
            if (Triggers.Any(a => a.ID == action.ID))
                return false;
            
            Triggers.Add(action);
            return true;
        }
    }
}
