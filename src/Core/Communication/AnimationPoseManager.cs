/*
 * Defines the body poses a patient can take and the named points where a patient can carry out an
 * action; None marks neither.
 */
namespace Core.Communication
{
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

    public enum PatientActionPoint
    {
        None,

        SitPoint,
        LayDownPoint,
        StandPoint,
        WeightScalePoint
    }
}
