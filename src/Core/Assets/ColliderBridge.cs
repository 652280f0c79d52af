using UnityEngine;

namespace Core.Assets
{
    /// <summary>Sits on a collider and points at the asset that the collider belongs to.</summary>
    public class ColliderBridge : MonoBehaviour
    {
        public Asset asset;

        private void Awake()
        {
            if (asset == null) asset = GetComponentInParent<Asset>();
        }
    }
}
