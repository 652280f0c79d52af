using System;
using TMPro;

namespace Core.Selector
{
    [Serializable]
    public class Filter
    {
        public Type type;
        public TMP_Dropdown dropdown;

        /// <summary>
        /// Filter types that select which dropdown InitFilter and GetFilterOptionText use.
        /// </summary>
        public enum Type // Can't have this in CaseSelectorView since it's a Generic type.
        {
            Skills,
            Competences,
            Specializations,
            Specialization = Specializations,
            Competence = Competences
        }
    }
}
