/*
 * Enums for who speaks in a patient dialog, the point a patient moves to, and the patient's body
 * pose; the last two start with None, which is their default value.
 */
namespace Core.Diagnostic.Characters.Patient
{
    public enum PatientDialogType
    {
        PatientSpeak, ParentSpeak
    }

    public enum PatientActionPoint
    {
        None,
        SitPoint,
        LayDownPoint,
        StandPoint,
        WeightScalePoint
    }

    public enum PatientPose
    {
        None,

        Stand,

        SitDown,

        SitLeanForward,

        LieDown,

        LieFlat,

        LieLeftSide,

        LieRightSide,

        LieWithKnees,

        PainfulAbdomen
    }
}
