/*
 * Drives a vital-signs display fed from a PulseData source. SetDataSource points ten data
 * consumers at that source and finds each consumer's column by name through GetDataFieldIndex,
 * which throws if a name is missing. Toggle shows or hides the left side on every call. The first
 * show after start-up or after Clear also raises OnEnabled and turns on the right side, by default
 * behind a blackout that it then releases. Clear detaches every consumer from its data, hides the
 * right side and re-arms that first-show path.
 */
using System;
using System.Linq;
using Core.Blackout;
using Core.Pulse.Wrap;
using Cysharp.Threading.Tasks;
using Pulse.Unity;
using UnityEngine;
using Zenject;

namespace Core.Physiology.Internal
{
    public class VSMViewController : MonoBehaviour
    {
        /// <summary>
        /// These names must match the source's field names once "/" is replaced as in
        /// GetDataFieldIndex.
        /// </summary>
        public const string ECGIIIDataFieldName = "ECG-Lead3ElectricPotential(mV)";
        public const string ABPDataFieldName = "ArterialPressure(mmHg)";
        public const string CO2DataFieldName = "Carina-CarbonDioxide-PartialPressure(mmHg)";
        public const string HeartRateDataFieldName = "HeartRate(1/min)";
        public const string SystolicArterialPressureDataFieldName = "SystolicArterialPressure(mmHg)";
        public const string DiastolicArterialPressureDataFieldName = "DiastolicArterialPressure(mmHg)";
        public const string SaturationDataFieldName = "OxygenSaturation";
        public const string EndTidalCarbonDioxidePressureDataFieldName = "EndTidalCarbonDioxidePressure(mmHg)";
        public const string RespirationRateDataFieldName = "RespirationRate(1/min)";
        public const string SkinTemperatureDataFieldName = "SkinTemperature(degC)";

        [SerializeField] private GameObject leftSideRoot;
        [SerializeField] private GameObject rightSideRoot;

        [SerializeField] private DataConsumer ECGIII;
        [SerializeField] private DataConsumer ABP;
        [SerializeField] private DataConsumer CO2;
        [SerializeField] private DataConsumer heartRate;
        [SerializeField] private DataConsumer systolicArterialPressure;
        [SerializeField] private DataConsumer diastolicArterialPressure;
        [SerializeField] private DataConsumer oxygenSaturation;
        [SerializeField] private DataConsumer endTidalCarbonDioxidePressure;
        /// <summary>
        /// SetDataSource binds this to RespirationRateDataFieldName.
        /// </summary>
        [SerializeField] private DataConsumer respirationPressure;
        [SerializeField] private DataConsumer skinTemperature;

        [Inject] private IBlackout _blackout;

        /// <summary>
        /// True at start and after Clear, and false after the first visible Toggle; it picks which
        /// shows run the enable path.
        /// </summary>
        private bool _fullyHidden = true;
        
        public event Action<bool> OnChangeVisibility;
        /// <summary>
        /// Raised only when showing from the fully hidden state, before the right side is
        /// activated.
        /// </summary>
        public event Action OnEnabled;

        /// <summary>
        /// All data is assigned before any lookup, so a missing field throws after every consumer
        /// already points at the new source, and consumers after the failing one keep their old
        /// indices.
        /// </summary>
        public void SetDataSource(PulseData data)
        {
            ECGIII.data = data;
            ABP.data = data;
            CO2.data = data;
            heartRate.data = data;
            systolicArterialPressure.data = data;
            diastolicArterialPressure.data = data;
            oxygenSaturation.data = data;
            endTidalCarbonDioxidePressure.data = data;
            respirationPressure.data = data;
            skinTemperature.data = data;
            
            ECGIII.dataFieldIndex = GetDataFieldIndex(data, ECGIIIDataFieldName);
            ABP.dataFieldIndex = GetDataFieldIndex(data, ABPDataFieldName);
            CO2.dataFieldIndex = GetDataFieldIndex(data, CO2DataFieldName);
            heartRate.dataFieldIndex = GetDataFieldIndex(data, HeartRateDataFieldName);
            systolicArterialPressure.dataFieldIndex = GetDataFieldIndex(data, SystolicArterialPressureDataFieldName);
            diastolicArterialPressure.dataFieldIndex = GetDataFieldIndex(data, DiastolicArterialPressureDataFieldName);
            oxygenSaturation.dataFieldIndex = GetDataFieldIndex(data, SaturationDataFieldName);
            endTidalCarbonDioxidePressure.dataFieldIndex = GetDataFieldIndex(data, EndTidalCarbonDioxidePressureDataFieldName);
            respirationPressure.dataFieldIndex = GetDataFieldIndex(data, RespirationRateDataFieldName);
            skinTemperature.dataFieldIndex = GetDataFieldIndex(data, SkinTemperatureDataFieldName);
        }

        public static int GetDataFieldIndex(PulseData data, string dataFieldFullName)
        {
            // The lookup compares against names that use the division slash "∕" instead of ASCII
            // "/", so "HeartRate(1/min)" is searched as "HeartRate(1∕min)".
            var formatted = dataFieldFullName.Replace("/", "∕");
            
            // IndexOf below returns the first equal entry, so a duplicated name always resolves to
            // its first position.
            var field = data.fields.list.FirstOrDefault(fieldName => fieldName == formatted);

            if (field == null)
                throw new Exception($"Field {formatted} not found");

            return data.fields.list.IndexOf(field);
        }

        /// <summary>
        /// Callers cannot await this, so a hide call made while a blackout show is pending can run
        /// before the show finishes.
        /// </summary>
        public async UniTaskVoid Toggle(bool visible, bool blackoutIfHiddenAndShow = true)
        {
            if (visible && _fullyHidden)
            {
                if (blackoutIfHiddenAndShow)
                {
                    // Waits until the blackout covers the screen, enables the right side behind
                    // it, then fires the signal so the blackout hides.
                    var blackoutHideSignal = await _blackout.ShowAndGetHideTask();
                    OnEnabled?.Invoke();
                    _fullyHidden = false;
                    rightSideRoot.SetActive(true);
                    blackoutHideSignal.FireOperation();
                }
                else
                {
                    OnEnabled?.Invoke();
                    _fullyHidden = false;
                    rightSideRoot.SetActive(true);
                }
            }
            
            // Runs for both show and hide; hiding leaves the right side active, and only Clear
            // turns it off.
            leftSideRoot.SetActive(visible);
            OnChangeVisibility?.Invoke(visible);
        }

        public void Clear()
        {
            ECGIII.data = null;
            ABP.data = null;
            CO2.data = null;
            heartRate.data = null;
            systolicArterialPressure.data = null;
            diastolicArterialPressure.data = null;
            oxygenSaturation.data = null;
            endTidalCarbonDioxidePressure.data = null;
            respirationPressure.data = null;
            skinTemperature.data = null;

            // Only these three consumers are cleared; the others keep whatever they last
            // displayed.
            ECGIII.Clear();
            ABP.Clear();
            CO2.Clear();

            // Re-arms the first-show path, so the next visible Toggle raises OnEnabled and can use
            // the blackout again.
            _fullyHidden = true;
            rightSideRoot.SetActive(false);
        }
    }
}
