// Part of the stand-in for RTLTMPro's text components, written from this program's callers: the state
// RTLTextMeshPro and RTLTextMeshPro3D share. The text as set is kept; when it holds right-to-left
// characters (or ForceFix is on) the shown text is RTLSupport's display-order form.
namespace RTLTMPro
{
    internal sealed class RTLText
    {
        public string Original = string.Empty;
        public bool ForceFix;

        // Keeps a new text; false when it is the text already kept.
        public bool Set(string value)
        {
            value = value ?? string.Empty;
            if (Original == value) return false;
            Original = value;
            return true;
        }

        public string Display()
        {
            return ForceFix || RTLSupport.IsRTLInput(Original) ? RTLSupport.GetRtlSubstrings(Original, true, true, false, null) : Original;
        }
    }
}
