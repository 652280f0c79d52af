// Stands in for the physiology engine's Unity data asset (Pulse.Unity.PulseData); a plain stand-in
// written from this program's callers: column names, a time column and one value column per name.
using System.Collections.Generic;
using UnityEngine;

namespace Pulse.Unity
{
    public class PulseData : ScriptableObject
    {
        public StringList fields;
        public DoubleList timeStampList;
        public List<DoubleList> valuesTable;
    }
}
