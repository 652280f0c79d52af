// Stands in for the physiology engine's enumerations used by actions (Pulse.CDM); a plain stand-in
// written from this program's callers. Actions are built from stored names through Enum.TryParse.
namespace Pulse.CDM
{
    public enum eSwitch { NullSwitch = 0, Off, On }
    public enum eSide { NullSide = 0, Left, Right }
    public enum eGate { NullGate = 0, Open, Closed }
    public enum eLungCompartment { LeftLung = 0, RightLung }
    public enum eHemorrhage_Type { External = 0, Internal }

    public enum eHemorrhage_Compartment
    {
        None = 0, Aorta, Brain, Muscle, LargeIntestine, SmallIntestine, Splanchnic, Spleen, Liver,
        LeftKidney, RightKidney, LeftArm, RightArm, LeftLeg, RightLeg, VenaCava, Skin, Bone, Fat,
    }

    public enum eHeartRhythm
    {
        NormalSinus = 0, SinusBradycardia, SinusTachycardia, SinusPulselessElectricalActivity, Asystole,
        CoarseVentricularFibrillation, FineVentricularFibrillation, PulselessVentricularTachycardia,
        StableVentricularTachycardia, UnstableVentricularTachycardia,
    }

    public enum eIntubation_Type { Off = 0, Esophageal, LeftMainstem, RightMainstem, Tracheal, Oropharyngeal, Nasopharyngeal }
    public enum eMechanicalVentilator_PressureControlMode { AssistedControl = 0, ContinuousMandatoryVentilation }
    public enum eSupplementalOxygen_Device { None = 0, NasalCannula, SimpleMask, NonRebreatherMask }

    public enum eSubstanceAdministration_Route
    {
        Intravenous = 0, Epidural, Intraosseous, Intraarterial, Intracardiac, Intracerebral, Intracerebroventricular,
        Intradermal, Intramuscular, Subcutaneous,
    }

    public enum eSerializationFormat { JSON = 0, BINARY }
}
