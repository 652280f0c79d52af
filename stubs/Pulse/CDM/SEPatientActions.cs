// Stands in for the physiology engine's patient actions (Pulse.CDM.SE*); a plain stand-in written
// from this program's callers. Each action keeps the settings it is given; IsValid tells whether
// the settings the action needs are there.
using System.Collections.Generic;
using System.Linq;

namespace Pulse.CDM
{
    /// <summary>Shared shape of the actions that carry one 0..1 severity.</summary>
    public abstract class SEPatientSeverityAction : SEPatientAction
    {
        readonly SEScalar0To1 _severity = new SEScalar0To1();
        public SEScalar0To1 GetSeverity() => _severity;
        public override bool IsValid() => _severity.IsValid();

        internal static SEScalar0To1 Severity(Dictionary<eLungCompartment, SEScalar0To1> map, eLungCompartment c)
        {
            if (!map.TryGetValue(c, out var s) || s == null) map[c] = s = new SEScalar0To1();
            return s;
        }
    }

    public class SEAcuteStress : SEPatientSeverityAction { }
    public class SEAirwayObstruction : SEPatientSeverityAction { }
    public class SEAsthmaAttack : SEPatientSeverityAction { }
    public class SEBrainInjury : SEPatientSeverityAction { }
    public class SEBronchoconstriction : SEPatientSeverityAction { }
    public class SEImpairedAlveolarExchangeExacerbation : SEPatientSeverityAction { }
    public class SEPulmonaryShuntExacerbation : SEPatientSeverityAction { }
    public class SERespiratoryFatigue : SEPatientSeverityAction { }

    public class SETensionPneumothorax : SEPatientSeverityAction
    {
        eSide _side;
        eGate _type;
        public void SetSide(eSide side) => _side = side;
        public eSide GetSide() => _side;
        public void SetType(eGate type) => _type = type;
        public eGate GetTypeValue() => _type;
        public override bool IsValid() => base.IsValid() && _side != eSide.NullSide && _type != eGate.NullGate;
    }

    public class SEAcuteRespiratoryDistressSyndromeExacerbation : SEPatientAction
    {
        readonly Dictionary<eLungCompartment, SEScalar0To1> _severities = new Dictionary<eLungCompartment, SEScalar0To1>();
        public Dictionary<eLungCompartment, SEScalar0To1> GetSeverities() => _severities;
        public SEScalar0To1 GetSeverity(eLungCompartment c) => SEPatientSeverityAction.Severity(_severities, c);
        public override bool IsValid() => _severities.Values.Any(s => s != null && s.IsValid());
    }

    public class SEChronicObstructivePulmonaryDiseaseExacerbation : SEPatientAction
    {
        readonly SEScalar0To1 _bronchitisSeverity = new SEScalar0To1();
        readonly Dictionary<eLungCompartment, SEScalar0To1> _emphysemaSeverities = new Dictionary<eLungCompartment, SEScalar0To1>();
        public SEScalar0To1 GetBronchitisSeverity() => _bronchitisSeverity;
        public Dictionary<eLungCompartment, SEScalar0To1> GetEmphysemaSeverities() => _emphysemaSeverities;
        public SEScalar0To1 GetEmphysemaSeverity(eLungCompartment c) => SEPatientSeverityAction.Severity(_emphysemaSeverities, c);
        public override bool IsValid() => _bronchitisSeverity.IsValid() || _emphysemaSeverities.Values.Any(s => s != null && s.IsValid());
    }

    public class SEArrhythmia : SEPatientAction
    {
        eHeartRhythm _rhythm;
        bool _set;
        public void SetRhythm(eHeartRhythm rhythm) { _rhythm = rhythm; _set = true; }
        public override bool IsValid() => _set;
    }

    public class SEChestCompression : SEPatientAction
    {
        readonly SEScalarForce _force = new SEScalarForce();
        readonly SEScalarLength _depth = new SEScalarLength();
        readonly SEScalarTime _compressionPeriod = new SEScalarTime();
        public SEScalarForce GetForce() => _force;
        public SEScalarLength GetDepth() => _depth;
        public SEScalarTime GetCompressionPeriod() => _compressionPeriod;
        public override bool IsValid() => (_force.IsValid() || _depth.IsValid()) && _compressionPeriod.IsValid();
    }

    public class SEChestCompressionAutomated : SEPatientAction
    {
        readonly SEScalar0To1 _appliedForceFraction = new SEScalar0To1();
        readonly SEScalarFrequency _compressionFrequency = new SEScalarFrequency();
        readonly SEScalarForce _force = new SEScalarForce();
        readonly SEScalarLength _depth = new SEScalarLength();
        public SEScalar0To1 GetAppliedForceFraction() => _appliedForceFraction;
        public SEScalarFrequency GetCompressionFrequency() => _compressionFrequency;
        public SEScalarForce GetForce() => _force;
        public SEScalarLength GetDepth() => _depth;
        public override bool IsValid() => _compressionFrequency.IsValid() && (_force.IsValid() || _depth.IsValid());
    }

    /// <summary>Shared shape of the side + on/off actions.</summary>
    public abstract class SEPatientSideSwitchAction : SEPatientAction
    {
        eSide _side;
        eSwitch _state;
        public void SetSide(eSide side) => _side = side;
        public eSide GetSide() => _side;
        public void SetState(eSwitch state) => _state = state;
        public eSwitch GetState() => _state;
        public override bool IsValid() => _side != eSide.NullSide && _state != eSwitch.NullSwitch;
    }

    public class SEChestOcclusiveDressing : SEPatientSideSwitchAction { }
    public class SENeedleDecompression : SEPatientSideSwitchAction { }

    public class SEDyspnea : SEPatientAction
    {
        readonly SEScalar0To1 _tidalVolumeSeverity = new SEScalar0To1();
        readonly SEScalar0To1 _respirationRateSeverity = new SEScalar0To1();
        public SEScalar0To1 GetTidalVolumeSeverity() => _tidalVolumeSeverity;
        public SEScalar0To1 GetRespirationRateSeverity() => _respirationRateSeverity;
        public override bool IsValid() => _tidalVolumeSeverity.IsValid() || _respirationRateSeverity.IsValid();
    }

    public class SEExercise : SEPatientAction
    {
        readonly SEScalar0To1 _intensity = new SEScalar0To1();
        public SEScalar0To1 GetIntensity() => _intensity;
        public override bool IsValid() => _intensity.IsValid();
    }

    public class SEHemorrhage : SEPatientAction
    {
        eHemorrhage_Type _type;
        eHemorrhage_Compartment _compartment;
        readonly SEScalarVolumePerTime _flowRate = new SEScalarVolumePerTime();
        readonly SEScalar0To1 _severity = new SEScalar0To1();
        public void SetType(eHemorrhage_Type type) => _type = type;
        public eHemorrhage_Type GetTypeValue() => _type;
        public void SetCompartment(eHemorrhage_Compartment compartment) => _compartment = compartment;
        public eHemorrhage_Compartment GetCompartment() => _compartment;
        public SEScalarVolumePerTime GetFlowRate() => _flowRate;
        public SEScalar0To1 GetSeverity() => _severity;
        public override bool IsValid() => _compartment != eHemorrhage_Compartment.None && (_flowRate.IsValid() || _severity.IsValid());
    }

    public class SEIntubation : SEPatientAction
    {
        eIntubation_Type _type;
        public void SetType(eIntubation_Type type) => _type = type;
        public eIntubation_Type GetTypeValue() => _type;
    }

    public class SEPericardialEffusion : SEPatientAction
    {
        readonly SEScalarVolumePerTime _effusionRate = new SEScalarVolumePerTime();
        public SEScalarVolumePerTime GetEffusionRate() => _effusionRate;
        public override bool IsValid() => _effusionRate.IsValid();
    }

    public class SESubstanceBolus : SEPatientAction
    {
        string _substance;
        eSubstanceAdministration_Route _adminRoute;
        readonly SEScalarVolume _dose = new SEScalarVolume();
        readonly SEScalarMassPerVolume _concentration = new SEScalarMassPerVolume();
        public void SetSubstance(string substance) => _substance = substance;
        public string GetSubstance() => _substance;
        public void SetAdminRoute(eSubstanceAdministration_Route route) => _adminRoute = route;
        public SEScalarVolume GetDose() => _dose;
        public SEScalarMassPerVolume GetConcentration() => _concentration;
        public override bool IsValid() => !string.IsNullOrEmpty(_substance) && _dose.IsValid() && _concentration.IsValid();
    }

    public class SESubstanceCompoundInfusion : SEPatientAction
    {
        string _substanceCompound;
        readonly SEScalarVolume _bagVolume = new SEScalarVolume();
        readonly SEScalarVolumePerTime _rate = new SEScalarVolumePerTime();
        public void SetSubstanceCompound(string compound) => _substanceCompound = compound;
        public SEScalarVolume GetBagVolume() => _bagVolume;
        public SEScalarVolumePerTime GetRate() => _rate;
        public override bool IsValid() => !string.IsNullOrEmpty(_substanceCompound) && _rate.IsValid();
    }

    public class SESubstanceInfusion : SEPatientAction
    {
        string _substance;
        readonly SEScalarVolumePerTime _rate = new SEScalarVolumePerTime();
        readonly SEScalarMassPerVolume _concentration = new SEScalarMassPerVolume();
        readonly SEScalarVolume _volume = new SEScalarVolume();
        public void SetSubstance(string substance) => _substance = substance;
        public string GetSubstance() => _substance;
        public SEScalarVolumePerTime GetRate() => _rate;
        public SEScalarMassPerVolume GetConcentration() => _concentration;
        public SEScalarVolume GetVolume() => _volume;
        public override bool IsValid() => !string.IsNullOrEmpty(_substance) && _rate.IsValid() && _concentration.IsValid();
    }

    public class SESupplementalOxygen : SEPatientAction
    {
        eSupplementalOxygen_Device _device;
        readonly SEScalarVolumePerTime _flow = new SEScalarVolumePerTime();
        readonly SEScalarVolume _volume = new SEScalarVolume();
        public void SetDevice(eSupplementalOxygen_Device device) => _device = device;
        public SEScalarVolumePerTime GetFlow() => _flow;
        public SEScalarVolume GetVolume() => _volume;
    }
}
