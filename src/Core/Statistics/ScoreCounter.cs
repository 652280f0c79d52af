namespace Core.Statistics
{
    /// <summary>
    /// The counts a report shows in its score panel (passed, wrong, not completed, not in time) and its total
    /// score in percent.
    /// </summary>
    public class ScoreCounter
    {
        public readonly int Pass;
        public readonly int WrongAnswer;
        public readonly int NotCompleted;
        public readonly int NotInTime;
        public readonly int TotalScore;

        public ScoreCounter(int pass, int wrongAnswer, int notCompleted, int notInTime, int totalScore)
        {
            Pass = pass;
            WrongAnswer = wrongAnswer;
            NotCompleted = notCompleted;
            NotInTime = notInTime;
            TotalScore = totalScore;
        }
    }
}
