// Stand-in for RTLTMPro.RTLTextMeshPro3D (world-space text that shows right-to-left languages): a plain stand-in
// written from this program's callers. The text set is kept as OriginalText; when it holds right-to-left
// characters (or ForceFix is on) the shown text is RTLSupport's display-order form.
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro3D : TextMeshPro
    {
        private string _originalText = string.Empty;
        private bool _preserveNumbers;
        private bool _farsi = true;
        private bool _fixTags = true;
        private bool _forceFix;

        public string OriginalText { get { return _originalText; } }

        public override string text
        {
            get { return base.text; }
            set
            {
                value = value ?? string.Empty;
                if (_originalText == value) return;
                _originalText = value;
                UpdateText();
            }
        }

        public bool PreserveNumbers { get { return _preserveNumbers; } set { if (_preserveNumbers != value) { _preserveNumbers = value; UpdateText(); } } }
        public bool Farsi { get { return _farsi; } set { if (_farsi != value) { _farsi = value; UpdateText(); } } }
        public bool FixTags { get { return _fixTags; } set { if (_fixTags != value) { _fixTags = value; UpdateText(); } } }
        public bool ForceFix { get { return _forceFix; } set { if (_forceFix != value) { _forceFix = value; UpdateText(); } } }

        public void UpdateText()
        {
            bool fix = _forceFix || RTLSupport.IsRTLInput(_originalText);
            base.text = fix ? GetFixedText(_originalText) : _originalText;
            havePropertiesChanged = true;
        }

        protected virtual string GetFixedText(string input)
        {
            return RTLSupport.FixRTL(input, _fixTags, _preserveNumbers, _farsi);
        }
    }
}
