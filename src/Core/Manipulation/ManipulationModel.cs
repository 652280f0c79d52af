/*
 * Wraps a loaded model GameObject and gives the manipulation screens one access point to it. The
 * constructor caches the model's cameras and every child transform, including inactive ones. It
 * then dispatches SetupZoomSignal and destroys all AudioListeners except the first one found.
 * Lookups go either through live component searches on the model or through the cached transform
 * array. Clean destroys the object and tries to release it through Addressables, ignoring any
 * exception that release throws.
 */
using System.Linq;
using Core.Signals;
using Supyrb;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;

namespace Core.Manipulation
{
    public class ManipulationModel
    {
        private readonly GameObject _model;
        private readonly Camera[] _modelCameras;
        private readonly Transform[] _assetChildren;

        public ManipulationModel(GameObject model)
        {
            _model = model;

            _modelCameras = GetComponentsInChildren<Camera>();
            // This is a snapshot taken at construction, so FindChild and LightSetup never see
            // children that are added later.
            _assetChildren = GetComponentsInChildren<Transform>(true);
            
            Supyrb.Signals.Get<SetupZoomSignal>().Dispatch();
            
            // Only the first listener found is kept. For example, with three listeners, the ones
            // at indices 1 and 2 are destroyed.
            var l = GetComponentsInChildren<AudioListener>();
            for (var i = 1; i < l.Length; i++)
            {
                Object.Destroy(l[i]);
            }
        }
        
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
        {
            return _model.GetComponentInChildren<T>(includeInactive);
        }
        
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return _model.GetComponentsInChildren<T>(includeInactive);
        }

        public string Name => _model.name;

        public Transform FindChild(string name)
        {
            return _assetChildren.FirstOrDefault(x => x.name == name);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // This needs at least one Camera under the model, and projection always goes through
            // the first one found.
            return _modelCameras[0].WorldToScreenPoint(position);
        }

        public PlayableDirector PreparePlayableDirector()
        {
            // A model without a PlayableDirector has no timeline; null is returned then.
            var playableDirector = GetComponentInChildren<PlayableDirector>();
            if (playableDirector == null) return null;
            // With playOnAwake off and the director paused, the timeline only advances when a
            // caller plays it.
            playableDirector.playOnAwake = false;
            playableDirector.Pause();
            return playableDirector;
        }

        public void Clean()
        {
            Object.Destroy(_model);
            if (_model == null)
                return;
            
            try
            {
                Addressables.Release(_model);
            }
            catch
            {
                // ignored
            }
        }

        public void LightSetup(string location)
        {
            if (_assetChildren == null) return;

            // This is the first cached child named "Camera", or null, and signal listeners receive
            // it together with the location.
            var cameraRoot = _assetChildren.FirstOrDefault(x => x.name == "Camera");
            Supyrb.Signals.Get<LightSetupSignal>().Dispatch(location, cameraRoot);
        }
    }
}
