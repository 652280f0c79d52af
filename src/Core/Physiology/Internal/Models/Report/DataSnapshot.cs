using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.Physiology.Internal.Models.DataRequest;
using Pulse.Unity;

namespace Core.Physiology.Internal.Models.Report
{
    /// <summary>
    /// A copy of the monitor's recent history at the moment of a user action: for each vital sign
    /// the time column and the value column, plus every data request the user had open then.
    /// The copies are independent of the live tables, which keep rolling on.
    /// </summary>
    public class DataSnapshot
    {
        public (DoubleList, DoubleList) ECGIII;
        public (DoubleList, DoubleList) ABP;
        public (DoubleList, DoubleList) CO2;
        public (DoubleList, DoubleList) HeartRate;
        public (DoubleList, DoubleList) SystolicArterialPressure;
        public (DoubleList, DoubleList) DiastolicArterialPressure;
        public (DoubleList, DoubleList) OxygenSaturation;
        public (DoubleList, DoubleList) EndTidalCarbonDioxidePressure;
        public (DoubleList, DoubleList) RespirationPressure;
        public (DoubleList, DoubleList) SkinTemperature;

        /// <summary>
        /// Title (the request's short name) and data of each active custom request, in the order
        /// the requests were listed.
        /// </summary>
        public readonly List<(string, (DoubleList, DoubleList))> CustomDataRequests = new List<(string, (DoubleList, DoubleList))>();

        /// <summary>
        /// Fails when a monitor column or an active request's column is missing from the data.
        /// </summary>
        public static Res<DataSnapshot> Create(PulseData data, IEnumerable<DataRequestModel> activeDataRequests)
        {
            if (data == null || data.fields == null || data.timeStampList == null || data.valuesTable == null)
                return "[DataSnapshot] No data to take a snapshot of";

            var snapshot = new DataSnapshot();
            Res<(DoubleList, DoubleList)> Column(string fieldName)
            {
                var formatted = fieldName.Replace("/", "∕");
                var index = data.fields.list.IndexOf(formatted);
                if (index < 0 || index >= data.valuesTable.Count)
                    return $"[DataSnapshot] Field {formatted} not found";
                return CopyColumn(data, index);
            }

            if (Column(VSMViewController.ECGIIIDataFieldName).IsErr(out var e, out snapshot.ECGIII)) return e;
            if (Column(VSMViewController.ABPDataFieldName).IsErr(out e, out snapshot.ABP)) return e;
            if (Column(VSMViewController.CO2DataFieldName).IsErr(out e, out snapshot.CO2)) return e;
            if (Column(VSMViewController.HeartRateDataFieldName).IsErr(out e, out snapshot.HeartRate)) return e;
            if (Column(VSMViewController.SystolicArterialPressureDataFieldName).IsErr(out e, out snapshot.SystolicArterialPressure)) return e;
            if (Column(VSMViewController.DiastolicArterialPressureDataFieldName).IsErr(out e, out snapshot.DiastolicArterialPressure)) return e;
            if (Column(VSMViewController.SaturationDataFieldName).IsErr(out e, out snapshot.OxygenSaturation)) return e;
            if (Column(VSMViewController.EndTidalCarbonDioxidePressureDataFieldName).IsErr(out e, out snapshot.EndTidalCarbonDioxidePressure)) return e;
            if (Column(VSMViewController.RespirationRateDataFieldName).IsErr(out e, out snapshot.RespirationPressure)) return e;
            if (Column(VSMViewController.SkinTemperatureDataFieldName).IsErr(out e, out snapshot.SkinTemperature)) return e;

            foreach (var request in activeDataRequests ?? Enumerable.Empty<DataRequestModel>())
            {
                if (request.GetDataFieldIndex(data).IsErr(out e, out var index)) return e;
                snapshot.CustomDataRequests.Add((request.ShortName ?? request.Name, CopyColumn(data, index)));
            }

            return snapshot;
        }

        private static (DoubleList, DoubleList) CopyColumn(PulseData data, int index)
        {
            var times = new DoubleList { list = new List<double>(data.timeStampList.list) };
            var values = new DoubleList { list = new List<double>(data.valuesTable[index].list) };
            return (times, values);
        }
    }
}
