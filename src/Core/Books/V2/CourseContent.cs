/*
 * Defines the scored course entries, cases and lessons, each with a time from which it becomes
 * available.
 */
using System;

namespace Core.Books.V2
{
    public abstract class CourseContent : CourseItem
    {
        private readonly DateTime _availableFrom;
        public readonly int Score;
        
        protected CourseContent(int id, DateTime availableFrom, int score) : base(id)
        {
            _availableFrom = availableFrom;
            Score = score;
        }

        /// <summary>
        /// True while dateTime is strictly before the availability time: with availability at
        /// 10:00, 9:59 gives true and 10:00 gives false.
        /// </summary>
        public override bool AvailableTimeIsAfter(DateTime dateTime)
        {
            return dateTime < _availableFrom;
        }
    }

    public class CourseContentCase : CourseContent
    {
        public readonly int CaseMode;
        
        public CourseContentCase(int id, DateTime availableFrom, int score, int caseMode) : base(id, availableFrom, score)
        {
            CaseMode = caseMode;
        }
    }

    public class CourseContentLesson : CourseContent
    {
        public CourseContentLesson(int id, DateTime availableFrom, int score) : base(id, availableFrom, score)
        {
        }
    }
}
