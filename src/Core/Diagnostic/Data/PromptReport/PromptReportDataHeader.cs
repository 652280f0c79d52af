/*
 * Builds one titled section of a plain-text report: a heading with a grade percentage and a list
 * of rows. AddRow maps an icon type to a row status and an out-of-order flag. ToString prints
 * "text (N%)" and then each row on its own line. The grade stays 0 under the one-argument
 * constructor until UpdateGrade sets it.
 */
using System;
using System.Collections.Generic;
using Core.ReportViewer.Document;
using static Core.Books.TextData;

namespace Core.Diagnostic.Data.PromptReport
{
    public class PromptReportDataHeader
    {
        private readonly string _text;

        private readonly List<PromptReportDataRow> Rows = new List<PromptReportDataRow>();
        private int GradePercentage { get; set; }

        public PromptReportDataHeader(string text)
        {
            _text = text;
        }
        
        public PromptReportDataHeader(string text, int grade)
        {
            _text = text;
            GradePercentage = grade;
        }

        /// <summary>
        /// The out-of-order flag is set for a DoneIcon only when notInTime is true, but for a
        /// ChecklistItem it is always set; both map to Done. IconType.None gives no status, and any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        public void AddRow(string rowText, bool notInTime, IconType iconType)
        {
            Rows.Add(
                new PromptReportDataRow(
                    rowText,
                    (notInTime && iconType == IconType.DoneIcon) || iconType == IconType.ChecklistItem,
                    iconType switch
                    {
                        IconType.DoneIcon => PromptReportDataRow.Status.Done,
                        IconType.WrongIcon => PromptReportDataRow.Status.Incorrect,
                        IconType.NotDoneIcon => PromptReportDataRow.Status.NotDone,
                        IconType.ChecklistItem => PromptReportDataRow.Status.Done,
                        IconType.None => Core.Common.Opt<PromptReportDataRow.Status>.None(),
                        _ => throw new ArgumentOutOfRangeException(nameof(iconType), iconType, null)
                    }
                ));
        }

        public void UpdateGrade(int grade)
        {
            GradePercentage = grade;
        }
        
        public override string ToString()
        {
            string result = $"{_text} ({GradePercentage}%)\n";
            foreach (var row in Rows)
            {
                result += $"{row}\n";
            }

            return result;
        }
    }
}
