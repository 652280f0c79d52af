// Stands in for the physiology engine (namespace Pulse); a plain stand-in written from this
// program's callers, since the engine itself can't be had here. It loads a saved state, keeps the
// data requests and answers each with the value it holds for it (from the state, or set through
// SetValue; NaN when it has none), advances simulated time, and keeps every action it is given
// with the simulated time it came in. It computes no physiology: values change only when set.
using System;
using System.Collections.Generic;
using System.IO;
using Pulse.CDM;

namespace Pulse
{
    public enum eModelType { HumanAdultWholeBody = 0, HumanAdultVentilationMechanics, HumanAdultHemodynamics }

    public class PulseEngine
    {
        /// <summary>An action the engine took, with the simulated time (s) at which it came in.</summary>
        public readonly struct ProcessedAction
        {
            public readonly double Time_s;
            public readonly SEAction Action;
            public ProcessedAction(double time_s, SEAction action) { Time_s = time_s; Action = action; }
            public override string ToString() => $"{Time_s}s {Action}";
        }

        public const double DefaultTimeStep_s = 0.02;

        readonly List<ProcessedAction> _actions = new List<ProcessedAction>();
        readonly List<SEDataRequest> _requests = new List<SEDataRequest>();
        double[] _values = Array.Empty<double>();
        ILogListener _log;
        IEventHandler _events;
        double _time_s;
        bool _ready;

        public eModelType ModelType { get; }
        public string DataDirectory { get; }
        public IReadOnlyList<ProcessedAction> Actions => _actions;
        public IReadOnlyList<SEDataRequest> DataRequests => _requests;
        public bool IsReady => _ready;

        public PulseEngine(eModelType model = eModelType.HumanAdultWholeBody, string dataDir = "./")
        {
            ModelType = model;
            DataDirectory = dataDir;
        }

        public void SetLogListener(ILogListener listener) => _log = listener;
        public void SetEventHandler(IEventHandler handler) => _events = handler;

        public double GetSimulationTime_s() => _time_s;
        public double GetSimulationTime(TimeUnit unit) => Unit.Convert(_time_s, TimeUnit.s, unit);
        public double GetTimeStep(TimeUnit unit) => Unit.Convert(DefaultTimeStep_s, TimeUnit.s, unit);

        public bool SerializeFromFile(string file, SEDataRequestManager dataRequests)
        {
            if (!File.Exists(file))
            {
                _log?.Error("State file not found: " + file);
                return false;
            }
            return SerializeFromString(File.ReadAllText(file), dataRequests, eSerializationFormat.JSON);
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

            _requests.Clear();
            if (dataRequests != null) _requests.AddRange(dataRequests.GetDataRequests());
            _values = new double[_requests.Count];
            for (var i = 0; i < _requests.Count; i++)
            {
                _values[i] = values.Find(_requests[i]);
                if (double.IsNaN(_values[i])) _log?.Warning("The state holds no value for " + _requests[i]);
            }
            _actions.Clear();
            _time_s = 0;
            _ready = true;
            _log?.Info($"State loaded: {values.Count} values, {_requests.Count} data requests");
            return true;
        }

        public bool AdvanceTime() => AdvanceTime_s(DefaultTimeStep_s);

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
            _actions.Add(new ProcessedAction(_time_s, action));
            _log?.Info($"[{_time_s:0.##}s] {action}");
            return true;
        }

        /// <summary>Sets the value reported for every request whose column name (SEDataRequest.ToString()) matches.</summary>
        public bool SetValue(string fieldName, double value)
        {
            var found = false;
            for (var i = 0; i < _requests.Count; i++)
            {
                if (_requests[i].ToString() != fieldName) continue;
                _values[i] = value;
                found = true;
            }
            return found;
        }

        public double GetValue(string fieldName)
        {
            var i = _requests.FindIndex(r => r.ToString() == fieldName);
            return i < 0 ? double.NaN : _values[i];
        }

        /// <summary>Passes an event change to the event handler, at the current simulated time.</summary>
        public void RaiseEvent(eEvent e, bool active)
        {
            _log?.Info($"Event {e} {(active ? "on" : "off")}");
            _events?.HandleEvent(new SEEventChange(e, active, _time_s));
        }
    }
}
