// Part of the stand-in for the physiology engine (no engine library here): reads the numbers of a
// saved state (JSON) so that the engine stand-in can answer data requests from it. Written from
// this program's callers. Every object holding a numeric "Value" (with an optional "Unit"), or
// wrapping one such object, counts as a scalar named by the property that holds it; the "Name",
// "Substance" and "Compartment" strings of the enclosing objects tell where it belongs.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Pulse.CDM;

namespace Pulse
{
    internal sealed class StateValues
    {
        sealed class Entry
        {
            public string Key;
            public List<string> Path;
            public List<string> Names;
            public double Value;
            public string Unit;
        }

        readonly List<Entry> _entries = new List<Entry>();

        public int Count => _entries.Count;

        public static StateValues Parse(string json)
        {
            var values = new StateValues();
            values.Walk(JToken.Parse(json), new List<string>(), new List<string>());
            return values;
        }

        void Walk(JToken token, List<string> path, List<string> names)
        {
            if (token is JArray array)
            {
                foreach (var item in array) Walk(item, path, names);
                return;
            }
            if (token is not JObject obj) return;

            var here = new List<string>(names);
            foreach (var key in new[] { "Name", "Substance", "Compartment" })
            {
                if (obj[key] is JValue { Type: JTokenType.String } v) here.Add((string)v);
            }

            foreach (var p in obj.Properties())
            {
                if (TryScalar(p.Value, out var value, out var unit))
                {
                    _entries.Add(new Entry { Key = p.Name, Path = path, Names = here, Value = value, Unit = unit });
                }
                else if (p.Value is JObject || p.Value is JArray)
                {
                    Walk(p.Value, new List<string>(path) { p.Name }, here);
                }
            }
        }

        static bool TryScalar(JToken token, out double value, out string unit)
        {
            value = double.NaN;
            unit = null;
            if (token is JValue { Type: JTokenType.Float or JTokenType.Integer } number)
            {
                value = (double)number;
                return true;
            }
            if (token is not JObject obj) return false;
            if (obj["Value"] is JValue { Type: JTokenType.Float or JTokenType.Integer } v)
            {
                value = (double)v;
                unit = obj["Unit"] is JValue { Type: JTokenType.String } u ? (string)u : null;
                return true;
            }
            // A wrapper such as {"ScalarPressure": {"Value": 90, "Unit": "mmHg"}}
            var props = obj.Properties().ToList();
            return props.Count == 1 && props[0].Name.StartsWith("Scalar") && props[0].Value is JObject && TryScalar(props[0].Value, out value, out unit);
        }

        /// <summary>The value the state holds for the request, in the request's unit; NaN when it holds none.</summary>
        public double Find(SEDataRequest request)
        {
            var matches = _entries.Where(e => e.Key == request.PropertyName).ToList();
            if (matches.Count == 0)
                matches = _entries.Where(e => string.Equals(e.Key, request.PropertyName, System.StringComparison.OrdinalIgnoreCase)).ToList();
            if (request.CompartmentName != null)
                matches = matches.Where(e => e.Names.Contains(request.CompartmentName) || e.Path.Contains(request.CompartmentName)).ToList();
            if (request.SubstanceName != null)
                matches = matches.Where(e => e.Names.Contains(request.SubstanceName) || e.Path.Contains(request.SubstanceName)).ToList();
            if (request.CompartmentName == null && request.SubstanceName == null && matches.Any(e => e.Names.Count == 0))
                matches = matches.Where(e => e.Names.Count == 0).ToList();
            if (request.Category == eDataRequest_Category.ECG && matches.Any(e => e.Path.Any(p => p.Contains("ECG") || p.Contains("ElectroCardioGram"))))
                matches = matches.Where(e => e.Path.Any(p => p.Contains("ECG") || p.Contains("ElectroCardioGram"))).ToList();

            var entry = matches.FirstOrDefault();
            if (entry == null) return double.NaN;
            if (request.Unit == null || entry.Unit == null) return entry.Value;
            var from = CDM.Unit.FindAny(entry.Unit);
            return from == null ? entry.Value : CDM.Unit.Convert(entry.Value, from, request.Unit);
        }
    }
}
