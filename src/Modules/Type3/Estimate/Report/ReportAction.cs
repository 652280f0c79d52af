/*
 * Builds one report row for an action in one of four outcomes, each with its own code, percent and
 * answer cells: 1 mistake at 0%, 2 not completed at 0%, 3 out of order at 50%, 4 completed at
 * 100%. For select handlers the title gains the expected answer, and for a recorded mistake it
 * also gains the chosen answer in red.
 */
using System.Collections.Generic;
using Core.Books;
using Core.ReportViewer;
using Modules.Type3.Estimate.CriticalMistakeHandlers;

namespace Modules.Type3.Estimate.Report
{
    public class ReportAction
    {
        public string title;
        public int percent;
        public int grade;
        public int code;
        public List<ReportAnswer> actualAnswers;

        /// <summary>
        /// The select complement and the debriefing text are added only when the handler recorded a
        /// mistake; otherwise the title is the bare action name.
        /// </summary>
        public static ReportAction Error(Action action)
        {
            var title = action.Name;
            if (action.MistakeHandler.MistakeWasMade)
            {
                if (action.MistakeHandler is CriticalMistakeHandlerSelect select)
                    title += select.GetDebriefindComplement();
                title += action.Debriefing;
            }
            return new ReportAction
            {
                title = title,
                percent = 0,
                grade = action.Grade,
                code = 1,
                actualAnswers = new List<ReportAnswer> { new ReportAnswer(TextData.Get(418), ReportAnswerType.TextWithBlot) }
            };
        }
        
        public static ReportAction NotCompleted(Action action)
        {
            string title = action.Name;
            // The expected answer is appended even though the action was never performed, so the
            // report still shows what should have been chosen.
            if (action.MistakeHandler is CriticalMistakeHandlerSelect select)
                title += select.GetCorrectAnswer();
            return new ReportAction
            {
                title = title,
                percent = 0,
                grade = action.Grade,
                code = 2,
                actualAnswers = new List<ReportAnswer> { new ReportAnswer("", ReportAnswerType.Blank) }
            };
        }         
        
        public static ReportAction NotInTime(Action action)
        {
            string title = action.Name;
            if (action.MistakeHandler is CriticalMistakeHandlerSelect select)
                title += select.GetCorrectAnswer();
            return new ReportAction
            {
                title = title,
                percent = 50,
                grade = action.Grade,
                code = 3,
                actualAnswers = new List<ReportAnswer> { new ReportAnswer(TextData.Get(132), ReportAnswerType.TextWithBlot), new ReportAnswer("", ReportAnswerType.Green) }
            };
        }         
        
        /// <summary>
        /// The row title and the green answer cell carry no text from the handler beyond the
        /// expected answer.
        /// </summary>
        public static ReportAction Completed(Action action)
        {
            string title = action.Name;
            if (action.MistakeHandler is CriticalMistakeHandlerSelect select)
                title += select.GetCorrectAnswer();
            return new ReportAction
            {
                title = title,
                percent = 100,
                grade = action.Grade,
                code = 4,
                actualAnswers = new List<ReportAnswer> { new ReportAnswer("", ReportAnswerType.Green) }
            };
        }   
    }
}
