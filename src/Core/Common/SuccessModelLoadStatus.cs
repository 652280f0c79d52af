using UnityEngine;

namespace Core.Common
{
    /// <summary>
    /// A loaded model, ready to be placed in the scene.
    /// </summary>
    public class SuccessModelLoadStatus : IModelLoadStatus
    {
        public readonly GameObject Model;

        public SuccessModelLoadStatus(GameObject model)
        {
            Model = model;
        }

        public override string ToString() => $"Model loaded: {(Model != null ? Model.name : "none")}";
    }
}
