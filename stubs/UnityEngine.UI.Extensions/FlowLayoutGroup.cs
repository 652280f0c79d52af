// Stand-in for UnityEngine.UI.Extensions.FlowLayoutGroup (a layout group that wraps its children into rows):
// a plain stand-in written from this program's callers. It keeps its settings; no layout is computed here.
namespace UnityEngine.UI.Extensions
{
    public class FlowLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public float SpacingX { get; set; }
        public float SpacingY { get; set; }
        public bool ExpandHorizontalSpacing { get; set; }
        public bool ChildForceExpandWidth { get; set; }
        public bool ChildForceExpandHeight { get; set; }
        public bool invertOrder { get; set; }
        public Axis startAxis { get; set; }
    }
}
