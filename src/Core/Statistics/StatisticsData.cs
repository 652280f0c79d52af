using System;
using System.Collections.Generic;
using System.Globalization;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Statistics
{
    /// <summary>
    /// The user's statistics file (kept encrypted locally and as a title player file): one task per course
    /// or scenario, each with the reports of its runs, newest first.
    /// </summary>
    [Serializable]
    public class StatisticsData
    {
        public List<Task> courses = new List<Task>();
        public List<Task> scenarios = new List<Task>();
        /// <summary>"1" when the file was started on a desktop device.</summary>
        public string stationary;

        [Serializable]
        public class Task
        {
            public string id;
            public string[] specializationIds;
            public List<Item> items = new List<Item>();
        }

        /// <summary>One run of a case: when it started, how long it took, its mode, score and totals.</summary>
        [Serializable]
        public class Item
        {
            /// <summary>Start date, dd/MM/yyyy.</summary>
            public string date;
            /// <summary>Start time, HH:mm:ss.</summary>
            public string startTime;
            /// <summary>Time from the start to the moment the item was made, hh:mm:ss.</summary>
            public string passedTime;
            public int mode;
            /// <summary>0..100.</summary>
            public double score;
            public string pdfName;
            public int total;
            public int totalPass;
            public int totalWrongAnswers;
            public int totalNotCompleted;
            public int totalNotInTime;

            [JsonConstructor]
            private Item()
            {
            }

            public Item(DateTime launchTime)
            {
                date = launchTime.ToString("dd'/'MM'/'yyyy", CultureInfo.InvariantCulture);
                startTime = launchTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                passedTime = (DateTime.Now - launchTime).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            }

            public Item(DateTime launchTime, CaseMode caseMode, ScoreCounter scoreCounter)
                : this(launchTime)
            {
                mode = (int)caseMode;
                score = scoreCounter.TotalScore;
                SetTotals(scoreCounter.Pass, scoreCounter.WrongAnswer, scoreCounter.NotCompleted, scoreCounter.NotInTime);
            }

            public void SetTotals(int pass, int wrongAnswers, int notCompleted, int notInTime)
            {
                totalPass = pass;
                totalWrongAnswers = wrongAnswers;
                totalNotCompleted = notCompleted;
                totalNotInTime = notInTime;
            }
        }
    }
}
