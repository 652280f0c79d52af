using System;
using Core.Signals;
using Supyrb;
using UnityEngine;

namespace Core.Assets
{
    /// <summary>
    /// A scene object the learner can point at and use. On start it announces itself (the
    /// registry keeps it, and AssetInitializedSignal tells the scenario controllers); its id
    /// defaults to the object's name.
    /// </summary>
    public class Asset : MonoBehaviour
    {
        public static event Action<Asset> Initialized;
        public static event Action<Asset> Removed;

        [SerializeField] private AssetInfo info = new AssetInfo();

        public AssetInfo Info => info;
        public string Id => string.IsNullOrEmpty(info.Id) ? name : info.Id;

        private void Start()
        {
            if (string.IsNullOrEmpty(info.Id)) info.Id = name;
            if (string.IsNullOrEmpty(info.Name)) info.Name = name;
            Initialized?.Invoke(this);
            Supyrb.Signals.Get<AssetInitializedSignal>().Dispatch(info.NumericId, gameObject);
        }

        private void OnDestroy()
        {
            Removed?.Invoke(this);
        }
    }
}
