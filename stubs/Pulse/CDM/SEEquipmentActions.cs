// Stands in for the physiology engine's equipment actions (inhaler, mechanical ventilator) in
// Pulse.CDM; a plain stand-in written from this program's callers.
namespace Pulse.CDM
{
    /// <summary>The inhaler's settings, carried by SEInhalerConfiguration.</summary>
    public class SEInhaler
    {
        eSwitch _state;
        string _substance;
        readonly SEScalarMass _meteredDose = new SEScalarMass();
        readonly SEScalar0To1 _nozzleLoss = new SEScalar0To1();
        public void setState(eSwitch state) => _state = state;
        public eSwitch GetState() => _state;
        public void SetSubstance(string substance) => _substance = substance;
        public string GetSubstance() => _substance;
        public SEScalarMass GetMeteredDose() => _meteredDose;
        public SEScalar0To1 GetNozzleLoss() => _nozzleLoss;
        public override string ToString() => $"state={_state}, substance={_substance}, meteredDose={_meteredDose}, nozzleLoss={_nozzleLoss}";
    }

    public class SEInhalerConfiguration : SEEquipmentAction
    {
        readonly SEInhaler _configuration = new SEInhaler();
        public SEInhaler GetConfiguration() => _configuration;
    }

    public class SEMechanicalVentilatorHold : SEEquipmentAction
    {
        eSwitch _state;
        public void SetState(eSwitch state) => _state = state;
        public eSwitch GetState() => _state;
        public override bool IsValid() => _state != eSwitch.NullSwitch;
    }

    public class SEMechanicalVentilatorLeak : SEEquipmentAction
    {
        readonly SEScalar0To1 _severity = new SEScalar0To1();
        public SEScalar0To1 GetSeverity() => _severity;
        public override bool IsValid() => _severity.IsValid();
    }

    /// <summary>Settings shared by the ventilator modes.</summary>
    public abstract class SEMechanicalVentilatorMode : SEEquipmentAction
    {
        eSwitch _connection;
        readonly SEScalar0To1 _fractionInspiredOxygen = new SEScalar0To1();
        readonly SEScalarPressure _positiveEndExpiratoryPressure = new SEScalarPressure();
        public void SetConnection(eSwitch connection) => _connection = connection;
        public SEScalar0To1 GetFractionInspiredOxygen() => _fractionInspiredOxygen;
        public SEScalarPressure GetPositiveEndExpiratoryPressure() => _positiveEndExpiratoryPressure;
        public override bool IsValid() => _connection == eSwitch.Off || _fractionInspiredOxygen.IsValid() && _positiveEndExpiratoryPressure.IsValid();
    }

    public class SEMechanicalVentilatorContinuousPositiveAirwayPressure : SEMechanicalVentilatorMode
    {
        readonly SEScalarPressure _deltaPressureSupport = new SEScalarPressure();
        readonly SEScalarTime _slope = new SEScalarTime();
        public SEScalarPressure GetDeltaPressureSupport() => _deltaPressureSupport;
        public SEScalarTime GetSlope() => _slope;
    }

    public class SEMechanicalVentilatorPressureControl : SEMechanicalVentilatorMode
    {
        eMechanicalVentilator_PressureControlMode _mode;
        readonly SEScalarPressure _inspiratoryPressure = new SEScalarPressure();
        readonly SEScalarTime _inspiratoryPeriod = new SEScalarTime();
        readonly SEScalarFrequency _respirationRate = new SEScalarFrequency();
        readonly SEScalarTime _slope = new SEScalarTime();
        public void SetMode(eMechanicalVentilator_PressureControlMode mode) => _mode = mode;
        public eMechanicalVentilator_PressureControlMode GetMode() => _mode;
        public SEScalarPressure GetInspiratoryPressure() => _inspiratoryPressure;
        public SEScalarTime GetInspiratoryPeriod() => _inspiratoryPeriod;
        public SEScalarFrequency GetRespirationRate() => _respirationRate;
        public SEScalarTime GetSlope() => _slope;
    }

    public class SEMechanicalVentilatorVolumeControl : SEMechanicalVentilatorMode
    {
        readonly SEScalarVolume _tidalVolume = new SEScalarVolume();
        readonly SEScalarTime _inspiratoryPeriod = new SEScalarTime();
        readonly SEScalarFrequency _respirationRate = new SEScalarFrequency();
        readonly SEScalarVolumePerTime _flow = new SEScalarVolumePerTime();
        public SEScalarVolume GetTidalVolume() => _tidalVolume;
        public SEScalarTime GetInspiratoryPeriod() => _inspiratoryPeriod;
        public SEScalarFrequency GetRespirationRate() => _respirationRate;
        public SEScalarVolumePerTime GetFlow() => _flow;
    }
}
