// Stand-in for UnityEngine.EventSystems.RaycastResult: a plain stand-in written from this program's callers.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        private GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } set { _gameObject = value; } }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public int displayIndex;

        public bool isValid { get { return module != null && gameObject != null; } }

        public void Clear()
        {
            this = default(RaycastResult);
        }

        public override string ToString()
        {
            return "Name: " + (gameObject != null ? gameObject.name : "null") + " distance: " + distance + " depth: " + depth;
        }
    }
}
