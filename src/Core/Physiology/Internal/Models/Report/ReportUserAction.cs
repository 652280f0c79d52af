using System;
using Core.Physiology.Internal.Models.Action;
using Core.Physiology.Internal.Models.Grading;

namespace Core.Physiology.Internal.Models.Report
{
    /// <summary>
    /// One line of the physiology report: an expected action (GradingModel set), an action the user
    /// did (ActionModel set), or both when the user's action filled an expected slot.
    /// </summary>
    public class ReportUserAction
    {
        public DataSnapshot DataSnapshot;
        public ImmutComplexActionModel ActionModel;
        public double Time;
        public ComplexGradingModel GradingModel;

        public bool Gradable => GradingModel != null;

        /// <summary>
        /// Done: expected, performed, in time and with matching parameters.
        /// </summary>
        public bool Done()
        {
            return Gradable && ActionModel != null && SelfTimeInRange() && AreParametersCorrect();
        }

        /// <summary>
        /// Expected but never performed.
        /// </summary>
        public bool NotDone()
        {
            return Gradable && ActionModel == null;
        }

        /// <summary>
        /// Performed with the wrong parameters; lateness alone is not an error.
        /// </summary>
        public bool Error()
        {
            return Gradable && ActionModel != null && !AreParametersCorrect();
        }

        /// <summary>
        /// Performed with the right parameters but outside the time window.
        /// </summary>
        public bool NotInTime()
        {
            return Gradable && ActionModel != null && AreParametersCorrect() && !SelfTimeInRange();
        }

        /// <summary>
        /// A performed action nobody expected costs 0.05; otherwise the score, never below zero.
        /// </summary>
        public double GetCompletePercentageFloorZero()
        {
            if (!Gradable && ActionModel != null)
                return -0.05;

            return Math.Max(GetCompleteScore(), 0);
        }

        public double GetCompleteScore()
        {
            return GetCompleteScore(GradingModel, ActionModel, Time);
        }

        /// <summary>
        /// No grading model scores 0; an expected action never performed scores -2, below any
        /// attempt.
        /// </summary>
        public static double GetCompleteScore(ComplexGradingModel gradingModel, ImmutComplexActionModel actionModel, double time)
        {
            if (gradingModel == null)
                return 0.0;

            if (actionModel == null)
                return -2;

            return gradingModel.CalculateScore(actionModel, time);
        }

        public bool SelfTimeInRange()
        {
            return GradingModel != null && GradingModel.CheckTime(Time);
        }

        public string TimePretty()
        {
            return $"{TimeSpan.FromSeconds(Time):hh\\:mm\\:ss}";
        }

        private bool AreParametersCorrect()
        {
            return GradingModel.ActionId == ActionModel.Id && GradingModel.Matches(ActionModel);
        }
    }
}
