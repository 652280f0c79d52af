/*
 * One line of report text with its kind; header text is read back with a trailing colon, and
 * entries can be checked against a set of kinds.
 */
using System.Linq;

namespace Core.ReportViewer
{
    public class ReportEntry
    {
        /// <summary>
        /// The colon is added on read, so a header "Vitals" reads "Vitals:" even after AppendText.
        /// </summary>
        public string Text => Type == ReportEntryType.Header ? _text + ":" : _text;
        private string _text;
        public readonly ReportEntryType Type;
        /// <summary>
        /// Set only by the three-argument constructor; false otherwise.
        /// </summary>
        public readonly bool IsPoint;

        public ReportEntry(ReportEntryType type)
        {
            _text = string.Empty;
            Type = type;
        }

        public ReportEntry(string text, ReportEntryType type)
        {
            _text = text;
            Type = type;
        }

        public void AppendText(string prefix)
        {
            _text += prefix;
        }

        public ReportEntry(string text, ReportEntryType type, bool isPoint)
        {
            _text = text;
            Type = type;
            IsPoint = isPoint;
        }

        /// <summary>
        /// With no kinds given this returns false, so IsNotOneOf returns true.
        /// </summary>
        public bool IsOneOf(params ReportEntryType[] types)
        {
            return types.Contains(Type);
        }
        
        public bool IsNotOneOf(params ReportEntryType[] types)
        {
            return !IsOneOf(types);
        }

        public bool IsHeader() => Type == ReportEntryType.Header;
    }
}
