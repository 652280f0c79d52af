namespace Core.Diagnostic.Characters.Patient
{
    /// <summary>
    /// Numeric values may be stored or sent as integers, so existing numbers should not be
    /// reassigned.
    /// </summary>
    public enum PatientAnimCommands
    {
        Stand = 0,
        SitDown = 1,
        LieDown = 2,
        LieDownLeft = 3,
        SitForward = 4,
        HandsDown = 5,
        HandsBehindHead = 6,
        HandsForwardPalmUp = 7,
        HandsForwardPalmDown = 8,
        HandsOnChest = 9,
        HeadStraight = 10,
        HeadRight = 11,
        HeadLeft = 12,
        Undress = 13,
        Dress = 14,
        Painful = 15,
        LieDownRight = 16,
        LieWithKnees = 17,
        SitParent = 18
    }
}
