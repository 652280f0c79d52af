// Stand-in for RTLTMPro.RTLTextMeshPro (UI text that shows right-to-left languages): a plain stand-in
// written from this program's callers. The shown text is RTLText's display form of the text set.
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        private readonly RTLText _rtl = new RTLText();

        public override string text
        {
            get { return base.text; }
            set { if (_rtl.Set(value)) UpdateText(); }
        }

        public bool ForceFix { get { return _rtl.ForceFix; } set { if (_rtl.ForceFix != value) { _rtl.ForceFix = value; UpdateText(); } } }

        public void UpdateText()
        {
            base.text = _rtl.Display();
            havePropertiesChanged = true;
        }

        // Regenerates the display-order text and the laid-out mesh after a layout change.
        public void FixLtrSubstringsOrder()
        {
            UpdateText();
            ForceMeshUpdate();
        }
    }
}
