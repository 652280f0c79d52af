using System;
using System.Collections.Generic;

namespace CoreNonVr.RensaVo
{
    /// <summary>
    /// Playback state of the running lesson (current step, pause and animation times) and the
    /// data its report is built from.
    /// </summary>
    public class DCourseModel
    {
        public string lessonId;
        public int currentActionIndex;
        public int maxActions;
        public bool isPaused;
        public bool isFinished = true;
        public double pauseTime;
        public double animEndTime;
        public ReportInfo reportInfo = new ReportInfo();

        public void Init(string id, int actionsCount)
        {
            lessonId = id;
            maxActions = actionsCount;
            currentActionIndex = 0;
            isPaused = false;
            isFinished = true;
            pauseTime = 0;
            animEndTime = 0;
            reportInfo = new ReportInfo();
        }

        /// <summary>
        /// What the report needs: the steps, each answered question with whether it was right,
        /// the lesson's specializations and the time the lesson started.
        /// </summary>
        public class ReportInfo
        {
            public List<LessonRuntimeData> complexActions = new List<LessonRuntimeData>();
            public readonly Dictionary<string, bool> answeredQs = new Dictionary<string, bool>();
            public string[] specializationIds;
            public DateTime sTime = DateTime.Now;
        }
    }
}
