using System;
using System.Linq;
using Pulse;
using Pulse.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Debug = UnityEngine.Debug;

namespace Core.Pulse.Wrap
{
    /// <summary>
    /// This is an abstract implementation of the monoBehaviour with data injection from 
    /// the host PulseData.
    /// Inherit from this class and override UpdateFromPulse.
    /// </summary>
    public abstract class DataConsumer : MonoBehaviour
    {
        /// <summary>
        /// Host data. Nothing is drawn while it is null or while its timestamp list is empty.
        /// </summary>
        [HideInInspector] public PulseData data;
        [HideInInspector] public int dataFieldIndex;
        protected abstract void UpdateFromPulse(DoubleList times, DoubleList values);

        protected virtual void LateUpdate()
        {
            if (data == null) return;
            if (data.timeStampList == null || data.timeStampList.IsEmpty()) return;
            // An index outside the values table skips the frame and does not throw. The values
            // passed are the column that matches the shared timestamp list.
            if (dataFieldIndex >= data.valuesTable.Count) return;
            var values = data.valuesTable[dataFieldIndex];
            UpdateFromPulse(data.timeStampList, values);
        }

        public virtual void Clear()
        {
        }
    }
}
