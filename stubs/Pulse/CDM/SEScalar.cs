// Stands in for the physiology engine's scalar property classes (Pulse.CDM.SEScalar and the
// SEScalar<Quantity> family); a plain stand-in written from this program's callers.
// A scalar holds a value (NaN while unset) and, for quantities, the unit it was given in.
using System.Globalization;

namespace Pulse.CDM
{
    public class SEScalar
    {
        protected double value = double.NaN;
        protected Unit unit;

        public bool IsValid() => !double.IsNaN(value);
        public double GetValue() => value;
        public void SetValue(double v) { value = v; unit = null; }
        public Unit GetUnit() => unit;

        public override string ToString()
        {
            if (!IsValid()) return "NaN";
            var s = value.ToString(CultureInfo.InvariantCulture);
            return unit == null ? s : s + "(" + unit + ")";
        }
    }

    public class SEScalar0To1 : SEScalar
    {
    }

    /// <summary>A scalar with a unit of type TUnit; values read back in another unit are converted.</summary>
    public class SEScalarQuantity<TUnit> : SEScalar where TUnit : Unit
    {
        public void SetValue(double v, TUnit u) { value = v; unit = u; }
        public double GetValue(TUnit u) => Unit.Convert(value, unit, u);
        public new TUnit GetUnit() => (TUnit)unit;
    }

    public class SEScalarForce : SEScalarQuantity<ForceUnit> { }
    public class SEScalarLength : SEScalarQuantity<LengthUnit> { }
    public class SEScalarTime : SEScalarQuantity<TimeUnit> { }
    public class SEScalarFrequency : SEScalarQuantity<FrequencyUnit> { }
    public class SEScalarPressure : SEScalarQuantity<PressureUnit> { }
    public class SEScalarVolume : SEScalarQuantity<VolumeUnit> { }
    public class SEScalarVolumePerTime : SEScalarQuantity<VolumePerTimeUnit> { }
    public class SEScalarMass : SEScalarQuantity<MassUnit> { }
    public class SEScalarMassPerVolume : SEScalarQuantity<MassPerVolumeUnit> { }
    public class SEScalarTemperature : SEScalarQuantity<TemperatureUnit> { }
    public class SEScalarElectricPotential : SEScalarQuantity<ElectricPotentialUnit> { }
}
