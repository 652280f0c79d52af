// Stand-in for UnityEngine.UI.Extensions.FlowLayoutGroup (a layout group that wraps its children into rows):
// a plain stand-in written from this program's callers. It keeps its settings; no layout is computed here.
namespace UnityEngine.UI.Extensions
{
    public class FlowLayoutGroup : LayoutGroup
    {

        public float SpacingX { get; set; }
        public float SpacingY { get; set; }
        public bool invertOrder { get; set; }
    }
}
