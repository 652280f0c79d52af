// Stand-in for UnityEngine.EventSystems.RaycastResult: a plain stand-in written from this program's callers.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity's, this struct has no sorting layer, hit index or world hit position.
    /// </summary>
    public struct RaycastResult
    {
        private GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } set { _gameObject = value; } }
        public BaseRaycaster module;
        public float distance;
        public int depth;
        public int sortingOrder;

        public override string ToString()
        {
            return "Name: " + (gameObject != null ? gameObject.name : "null") + " distance: " + distance + " depth: " + depth;
        }
    }
}
