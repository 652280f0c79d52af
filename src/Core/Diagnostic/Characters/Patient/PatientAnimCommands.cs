/*
 * Names patient poses and actions as integers, where each distinct move has its own number from 0
 * to 24 and every later member reuses one of those numbers. Because aliases share a value, any of
 * them parses or casts to the same command.
 */
namespace Core.Diagnostic.Characters.Patient
{
    /// <summary>
    /// Numeric values may be stored or sent as integers, so existing numbers should not be
    /// reassigned.
    /// </summary>
    public enum PatientAnimCommands
    {
        /// <summary>
        /// Stand, at zero, is also what an unset or default value of this enum holds.
        /// </summary>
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
        /// <summary>
        /// Numbers follow no pose grouping, so a new move should take the next free number, 25.
        /// </summary>
        LieDownRight = 16,
        LieWithKnees = 17,
        SitParent = 18,
        ObjectiveExamination = 19,
        ParentIdle = 20,
        ParentMove = 21,
        HandsWeightScales = 22,
        SittingOnChair = 23,
        HighTemp = 24,
        /// <summary>
        /// BackTest equals LieDown (2) and BackTest2 equals SitForward (4), so once stored they
        /// cannot be told apart.
        /// </summary>
        BackTest = LieDown,
        BackTest2 = SitForward,

        // Other names the scenarios and the language model's commands use for the same moves.
        STAND_UAA = Stand,
        StandUp = Stand,
        SIT_SAA = SitDown,
        Sit = SitDown,
        SIT_AAA = SitForward,
        SitLeanForward = SitForward,
        LIE_SAA = LieDown,
        LIE_LA = LieDownLeft,
        LieLeftSide = LieDownLeft,
        LIE_RAA = LieDownRight,
        LieRightSide = LieDownRight,
        LieDownKnees = LieWithKnees,
        HANDS_DOWN = HandsDown,
        HANDS_BEHIND_HEAD = HandsBehindHead,
        HandsToBackOfHead = HandsBehindHead,
        HANDS_ON_CHEST_PALM_UP = HandsForwardPalmUp,
        HandsForwardPalmsUp = HandsForwardPalmUp,
        HANDS_ON_CHEST_PALM_DOWN = HandsForwardPalmDown,
        HandsForwardPalmsDown = HandsForwardPalmDown,
        HANDS_ON_CHEST_FINGERS = HandsOnChest,
        HEAD_STRAIGHT = HeadStraight,
        HEAD_RIGHT = HeadRight,
        HeadToRight = HeadRight,
        HEAD_LEFT = HeadLeft,
        HeadToLeft = HeadLeft,
        M_UNDRESS = Undress,
        M_DRESS = Dress,
        PainfulAbdomen = Painful
    }
}
