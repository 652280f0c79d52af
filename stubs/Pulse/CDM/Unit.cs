// Stands in for the physiology engine's unit base class (Pulse.CDM.Unit); a plain stand-in written
// from this program's callers. A unit is a symbol with a linear conversion to its dimension's base unit.
using System;
using System.Reflection;

namespace Pulse.CDM
{
    public abstract class Unit
    {
        readonly string _symbol;
        readonly double _factor;
        readonly double _offset;

        protected Unit(string symbol, double factor, double offset = 0)
        {
            _symbol = symbol;
            _factor = factor;
            _offset = offset;
        }

        public string GetString() => _symbol;
        public override string ToString() => _symbol;

        internal double ToBase(double value) => value * _factor + _offset;
        internal double FromBase(double value) => (value - _offset) / _factor;

        /// <summary>Converts between two units of the same dimension; NaN when they differ.</summary>
        public static double Convert(double value, Unit from, Unit to)
        {
            if (from == null || to == null || ReferenceEquals(from, to)) return value;
            if (from.GetType() != to.GetType()) return double.NaN;
            return to.FromBase(from.ToBase(value));
        }

        /// <summary>Finds a unit of type T by its symbol, or by the name of its static member.</summary>
        protected static T Find<T>(string text) where T : Unit
        {
            if (TryFind(typeof(T), text, out var unit)) return (T)unit;
            throw new ArgumentException($"Unknown {typeof(T).Name} '{text}'");
        }

        internal static bool TryFind(Type type, string text, out Unit unit)
        {
            unit = null;
            if (string.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var f in fields)
            {
                if (f.GetValue(null) is Unit u && u._symbol == text) { unit = u; return true; }
            }
            foreach (var f in fields)
            {
                if (f.GetValue(null) is Unit u && string.Equals(f.Name, text, StringComparison.OrdinalIgnoreCase)) { unit = u; return true; }
            }
            return false;
        }

        /// <summary>Finds a unit of any known dimension by symbol (used when reading a saved state).</summary>
        internal static Unit FindAny(string symbol)
        {
            foreach (var t in UnitTypes)
            {
                if (TryFind(t, symbol, out var u)) return u;
            }
            return null;
        }

        static readonly Type[] UnitTypes =
        {
            typeof(FrequencyUnit), typeof(PressureUnit), typeof(TemperatureUnit), typeof(ElectricPotentialUnit),
            typeof(TimeUnit), typeof(VolumeUnit), typeof(VolumePerTimeUnit), typeof(MassUnit), typeof(MassPerVolumeUnit),
            typeof(LengthUnit), typeof(ForceUnit),
        };
    }
}
