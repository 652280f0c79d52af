/*
 * Formats one report row as its text followed by an optional status in parentheses and an optional
 * out-of-order note. A row with no status simply omits that part.
 */
using Core.Common;
using static Core.Books.TextData;

namespace Core.Diagnostic.Data.PromptReport
{
    public class PromptReportDataRow
    {
        private readonly string _text;
        private readonly bool _notInTime;
        private readonly Opt<Status> _rowStatus;

        public enum Status
        {
            Done,
            NotDone,
            Incorrect
        }

        public PromptReportDataRow(string text, bool notInTime, Opt<Status> rowStatus)
        {
            _text = text;
            _notInTime = notInTime;
            _rowStatus = rowStatus;
        }

        public override string ToString()
        {
            // The status suffix comes before the out-of-order suffix, so a done, out-of-order row
            // reads "text ([477]) ([_132_ВыполненоВнеПоряка])".
            var notInTimeSuffix = _notInTime ? $" ({_132_ВыполненоВнеПоряка})" : string.Empty;
            var rowStatusSuffix = _rowStatus.IsSome(out Status rowStatus)
                ? $" ({ProcessStatus(rowStatus)})"
                : string.Empty;

            return $"{_text}{rowStatusSuffix}{notInTimeSuffix}";
        }

        private string ProcessStatus(Status status)
        {
            // A value outside the three known statuses returns an empty string, which still prints
            // as " ()".
            return status switch
            {
                Status.Done => Get(477),
                Status.NotDone => Get(525),
                Status.Incorrect => Get(509),
                _ => string.Empty,
            };
        }
    }
}
