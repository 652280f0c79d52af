// Stands in for the physiology engine's unit classes (Pulse.CDM.*Unit); a plain stand-in written
// from this program's callers. FromString takes a unit symbol ("1/min", "mmHg") or a member name.
namespace Pulse.CDM
{
    public sealed class FrequencyUnit : Unit
    {
        FrequencyUnit(string s, double f) : base(s, f) { }
        public static readonly FrequencyUnit Per_s = new("1/s", 1), Hz = new("Hz", 1), Per_min = new("1/min", 1.0 / 60), Per_hr = new("1/hr", 1.0 / 3600);
        public static FrequencyUnit FromString(string s) => Find<FrequencyUnit>(s);
    }

    public sealed class PressureUnit : Unit
    {
        PressureUnit(string s, double f) : base(s, f) { }
        public static readonly PressureUnit mmHg = new("mmHg", 1), cmH2O = new("cmH2O", 0.735559), Pa = new("Pa", 0.00750062),
            kPa = new("kPa", 7.50062), atm = new("atm", 760), psi = new("psi", 51.7149), inH2O = new("inH2O", 1.86832);
        public static PressureUnit FromString(string s) => Find<PressureUnit>(s);
    }

    public sealed class TemperatureUnit : Unit
    {
        TemperatureUnit(string s, double f, double o) : base(s, f, o) { }
        public static readonly TemperatureUnit C = new("degC", 1, 0), F = new("degF", 5.0 / 9, -32 * 5.0 / 9), K = new("K", 1, -273.15), R = new("degR", 5.0 / 9, -273.15);
        public static TemperatureUnit FromString(string s) => Find<TemperatureUnit>(s);
    }

    public sealed class ElectricPotentialUnit : Unit
    {
        ElectricPotentialUnit(string s, double f) : base(s, f) { }
        public static readonly ElectricPotentialUnit mV = new("mV", 1), V = new("V", 1000), uV = new("uV", 0.001);
        public static ElectricPotentialUnit FromString(string s) => Find<ElectricPotentialUnit>(s);
    }

    public sealed class TimeUnit : Unit
    {
        TimeUnit(string s, double f) : base(s, f) { }
        public static readonly TimeUnit s = new("s", 1), ms = new("ms", 0.001), min = new("min", 60), hr = new("hr", 3600), day = new("day", 86400), yr = new("yr", 31557600);
        public static TimeUnit FromString(string text) => Find<TimeUnit>(text);
    }

    public sealed class VolumeUnit : Unit
    {
        VolumeUnit(string s, double f) : base(s, f) { }
        public static readonly VolumeUnit mL = new("mL", 1), L = new("L", 1000), dL = new("dL", 100), uL = new("uL", 0.001), m3 = new("m^3", 1e6), cm3 = new("cm^3", 1);
        public static VolumeUnit FromString(string s) => Find<VolumeUnit>(s);
    }

    public sealed class VolumePerTimeUnit : Unit
    {
        VolumePerTimeUnit(string s, double f) : base(s, f) { }
        public static readonly VolumePerTimeUnit mL_Per_s = new("mL/s", 1), L_Per_s = new("L/s", 1000), mL_Per_min = new("mL/min", 1.0 / 60),
            L_Per_min = new("L/min", 1000.0 / 60), mL_Per_hr = new("mL/hr", 1.0 / 3600), L_Per_hr = new("L/hr", 1000.0 / 3600),
            mL_Per_day = new("mL/day", 1.0 / 86400), uL_Per_min = new("uL/min", 0.001 / 60), uL_Per_s = new("uL/s", 0.001), m3_Per_s = new("m^3/s", 1e6);
        public static VolumePerTimeUnit FromString(string s) => Find<VolumePerTimeUnit>(s);
    }

    public sealed class MassUnit : Unit
    {
        MassUnit(string s, double f) : base(s, f) { }
        public static readonly MassUnit g = new("g", 1), kg = new("kg", 1000), mg = new("mg", 0.001), ug = new("ug", 1e-6), lb = new("lb", 453.592), oz = new("oz", 28.3495);
        public static MassUnit FromString(string s) => Find<MassUnit>(s);
    }

    public sealed class MassPerVolumeUnit : Unit
    {
        MassPerVolumeUnit(string s, double f) : base(s, f) { }
        public static readonly MassPerVolumeUnit g_Per_mL = new("g/mL", 1), g_Per_L = new("g/L", 0.001), g_Per_dL = new("g/dL", 0.01),
            mg_Per_mL = new("mg/mL", 0.001), mg_Per_L = new("mg/L", 1e-6), mg_Per_dL = new("mg/dL", 1e-5), ug_Per_mL = new("ug/mL", 1e-6),
            ug_Per_L = new("ug/L", 1e-9), ng_Per_mL = new("ng/mL", 1e-9), kg_Per_m3 = new("kg/m^3", 0.001), g_Per_cm3 = new("g/cm^3", 1), kg_Per_L = new("kg/L", 1);
        public static MassPerVolumeUnit FromString(string s) => Find<MassPerVolumeUnit>(s);
    }

    public sealed class LengthUnit : Unit
    {
        LengthUnit(string s, double f) : base(s, f) { }
        public static readonly LengthUnit m = new("m", 1), cm = new("cm", 0.01), mm = new("mm", 0.001), um = new("um", 1e-6), @in = new("in", 0.0254), ft = new("ft", 0.3048);
        public static LengthUnit FromString(string s) => Find<LengthUnit>(s);
    }

    public sealed class ForceUnit : Unit
    {
        ForceUnit(string s, double f) : base(s, f) { }
        public static readonly ForceUnit N = new("N", 1), lbf = new("lbf", 4.44822), dyn = new("dyn", 1e-5);
        public static ForceUnit FromString(string s) => Find<ForceUnit>(s);
    }
}
