/*
 * Base for the component that connects scene assets to the sibling DiagnosticController. Awake
 * subscribes to the asset-initialized and search-assets signals. Each initialized asset goes to
 * the derived class's OnAssetInitialized, which can attach controllers through the two Add
 * helpers. A search attaches an assistant controller to a scene object found by a fixed name. The
 * public fields hold the controllers and items found so far, and OnDestroy drops both listeners.
 */
using Core.Assets;
using Core.Diagnostic.Actions;
using Core.Diagnostic.Characters.Assistant;
using Core.Diagnostic.Characters.Parent;
using Core.Diagnostic.InteractableAssets;
using Core.SpeechKit;
using Core.Signals;
using Core.UI;
using UnityEngine;
using Zenject;
using Patient = Core.Diagnostic.Characters.Patient.PatientController;
using Core.PlayerManager;

namespace Core.Diagnostic
{
    public abstract class DiagnosticAssetControllerBase : MonoBehaviour
    {
        [Inject] private DiContainer _container;
        [Inject] private AssetRegistry _assetRegistry;
        [Inject] private Speaker _speaker;
        [Inject] private IPlayerManager _playerManager;
        
        [HideInInspector]
        public AssistantController assistantController;
        [HideInInspector]
        public Patient patientController;
        [HideInInspector]
        public ParentController parentController;
        
        private AssetInitializedSignal _assetInitializedSignal;
        private SearchAssetsOnSceneSignal _searchAssetsOnSceneSignal;

        [HideInInspector]
        public Carriable assetInHands;
        [HideInInspector]
        public Bed bed;
        [HideInInspector]
        public Gloves gloves;
        
        protected DiagnosticController DiagnosticController;
        protected abstract void OnAssetInitialized(int assetId, GameObject assetGameObject);

        private void Awake() {
            Supyrb.Signals.Get(out _assetInitializedSignal);
            _assetInitializedSignal.AddListener(OnAssetInitialized);
            
            Supyrb.Signals.Get(out _searchAssetsOnSceneSignal);
            _searchAssetsOnSceneSignal.AddListener(SearchAdditionalAssetsOnScene);

            DiagnosticController = GetComponent<DiagnosticController>();
        }

        /// <summary>
        /// If the named object is absent the assistant reference is cleared, so a controller from
        /// an earlier search is not kept.
        /// </summary>
        private void SearchAdditionalAssetsOnScene() {
            var asset = GameObject.Find("VA309");
            if (asset == null) {
                assistantController = null;
                return;
            }

            assistantController = _container.InstantiateComponent<AssistantController>(asset);
            assistantController.Init(_speaker, _playerManager);
        }

        /// <summary>
        /// Zenject fills the injected fields of the new component, unlike the plain AddComponent in
        /// AddViaComponent. Both helpers pass DiagnosticController to Init, so they depend on Awake
        /// having run.
        /// </summary>
        protected T AddViaContainer<T>(GameObject assetGameObject)
            where T : ControllerDependent {

            var controller = _container.InstantiateComponent<T>(assetGameObject);
            controller.Init(DiagnosticController);

            return controller;
        }

        protected T AddViaComponent<T>(GameObject assetGameObject)
            where T : ControllerDependent {

            var controller = assetGameObject.AddComponent<T>();
            controller.Init(DiagnosticController);

            return controller;
        }

        /// <summary>
        /// Restores the held item's defaults, then re-enables the flashlight and stethoscope
        /// objects; the stethoscope call is skipped when the controller, view or instrument is
        /// missing.
        /// </summary>
        public void ReturnItemInHands() {
            if (assetInHands != null) { 
            assetInHands.SetDefaultSettings();
        }
            
        ScenarioInstrumentVisualInspection.SetFlashlightObjectStatus(true, _assetRegistry);
        DiagnosticController?.View?.InstrumentAuscultation?.SetStethoscopeObjectStatus(true);
        }


        /// <summary>
        /// Clears only the patient, bed and gloves; Unity also calls a method with this name in the
        /// editor when the component is added or reset.
        /// </summary>
        public void Reset() {
            patientController = null;
            bed = null;
            gloves = null;
        }

        /// <summary>
        /// The null checks cover the case where Awake never ran.
        /// </summary>
        private void OnDestroy() {
            _assetInitializedSignal?.RemoveListener(OnAssetInitialized);
            _searchAssetsOnSceneSignal?.RemoveListener(SearchAdditionalAssetsOnScene);
        }
    }
}
