using System;
using System.Collections.Generic;

namespace Core.Common
{
    /// <summary>
    /// The running state of a step-by-step case (current step, pause, animation end) and the
    /// answers given so far, which make its report: per step 0 unanswered, 1 right, -1 wrong.
    /// </summary>
    public class ContextData<T>
    {
        public class ReportInfo
        {
            public string scenarioId;
            public CaseMode mode;
            public DateTime sTime = DateTime.Now;
            public string[] specializationIds = Array.Empty<string>();
            public List<T> items = new List<T>();
            public int[] answers = Array.Empty<int>();
        }

        public int currentActionIndex;
        public int maxSteps;
        public bool isFinished;
        public bool isPaused;
        public double animEndTime;
        public double pauseTime;
        public ReportInfo reportInfo = new ReportInfo();

        public void Init(string scenarioId, int steps, CaseMode mode)
        {
            currentActionIndex = 0;
            maxSteps = steps;
            isFinished = false;
            isPaused = false;
            animEndTime = 0;
            pauseTime = 0;
            reportInfo = new ReportInfo
            {
                scenarioId = scenarioId,
                mode = mode,
                answers = new int[Math.Max(0, steps)],
            };
        }

        /// <summary>
        /// Records the answer of the current step; does nothing past the last step.
        /// </summary>
        public void SetActionAnswerValue(int value)
        {
            if (currentActionIndex >= 0 && currentActionIndex < reportInfo.answers.Length)
                reportInfo.answers[currentActionIndex] = value;
        }
    }
}
