// Stands in for the physiology engine (namespace Pulse); a plain stand-in written from this
// program's callers, since the engine itself can't be had here. It loads a saved state, answers
// each data request with the value the state holds for it (NaN when it has none), advances
// simulated time and takes the actions it is given. It computes no physiology: values never
// change, and no event is raised.
using System;
using System.Collections.Generic;
using Pulse.CDM;

namespace Pulse
{
    public enum eModelType { HumanAdultWholeBody = 0, HumanAdultVentilationMechanics, HumanAdultHemodynamics }

    public class PulseEngine
    {
        double[] _values = Array.Empty<double>();
        ILogListener _log;
        double _time_s;
        bool _ready;

        public PulseEngine(eModelType model = eModelType.HumanAdultWholeBody, string dataDir = "./")
        {
        }

        public void SetLogListener(ILogListener listener) => _log = listener;

        /// <summary>The stand-in raises no events, so it keeps no handler.</summary>
        public void SetEventHandler(IEventHandler handler)
        {
        }

        /// <summary>Loads a saved state; each data request then answers with the state's value for it.</summary>
        public bool SerializeFromString(string state, SEDataRequestManager dataRequests, eSerializationFormat format)
        {
            if (format != eSerializationFormat.JSON)
            {
                _log?.Error("Only JSON states can be loaded by this engine");
                return false;
            }
            StateValues values;
            try
            {
                values = StateValues.Parse(state ?? "");
            }
            catch (Exception e)
            {
                _log?.Error("Unable to read the state: " + e.Message);
                return false;
            }

            var requests = dataRequests?.GetDataRequests() ?? new List<SEDataRequest>();
            _values = new double[requests.Count];
            for (var i = 0; i < requests.Count; i++)
            {
                _values[i] = values.Find(requests[i]);
                if (double.IsNaN(_values[i])) _log?.Warning("The state holds no value for " + requests[i]);
            }
            _time_s = 0;
            _ready = true;
            _log?.Info($"State loaded: {values.Count} values, {requests.Count} data requests");
            return true;
        }

        public bool AdvanceTime_s(double duration_s)
        {
            if (!_ready)
            {
                _log?.Error("Cannot advance time: no state is loaded");
                return false;
            }
            if (!(duration_s >= 0)) return false;
            _time_s += duration_s;
            return true;
        }

        /// <summary>Simulated time (s) first, then one value per data request in request order.</summary>
        public double[] PullData()
        {
            var data = new double[_values.Length + 1];
            data[0] = _time_s;
            Array.Copy(_values, 0, data, 1, _values.Length);
            return data;
        }

        public bool ProcessAction(SEAction action)
        {
            if (!_ready || action == null) return false;
            if (!action.IsValid())
            {
                _log?.Error("Invalid action: " + action);
                return false;
            }
            _log?.Info($"[{_time_s:0.##}s] {action}");
            return true;
        }
    }
}
