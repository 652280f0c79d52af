using System;
using System.Linq;
using Core.Signals;
using Supyrb;
using UnityEngine;

namespace Core.Light
{
    public class LightController : IDisposable
    {
        private readonly LightSetupSignal _lightSetupSignal;
        private const string LightObjectName = "VA11";

        public LightController()
        {
            // Fetches the signal and subscribes, so setup runs on every dispatch until Dispose is
            // called.
            Supyrb.Signals.Get(out _lightSetupSignal);
            _lightSetupSignal.AddListener(OnLightSetup);
        }
        
        private void OnLightSetup(string sceneId, Transform cameraParent)
        {
            _lightSetupSignal.Consume();
            // Includes inactive objects because the match is only activated below; results are
            // unsorted, so if names repeat, any one of them may be picked.
            var i = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)?
                .FirstOrDefault(t => t.name == LightObjectName);
            // Without a match the scene is left unchanged.
            if (i == null) return;
            // SetParent keeps the light's world position by default while it follows the camera
            // from now on.
            i.SetParent(cameraParent);
            i.gameObject.SetActive(true);
        }
        
        public void Dispose()
        {
            _lightSetupSignal.RemoveListener(OnLightSetup);
        }
    }
}
