// Stand-in for UnityEngine.CanvasGroup: a plain stand-in written from this program's callers.
// Its settings are kept; a group that stops being interactable is honoured by Selectable.IsInteractable.
namespace UnityEngine
{
    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
