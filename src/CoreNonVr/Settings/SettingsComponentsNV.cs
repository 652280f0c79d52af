/*
 * Builds the non-VR settings panel rows at runtime and drives UI zoom. Init creates a zoom
 * dropdown and two toggles through CreateComponent, which places each labelled row at a sibling
 * index taken from the offset counters, then passes the root to the subclass's PostInit.
 * SetupZoomLimits derives the zoom choices from screen height. ChangeZoom applies the chosen scale
 * to every Canvas, stores it under ZOOM and dispatches ZoomChangedSignal. A SetupZoomSignal
 * replays the dropdown's current value, and OnDestroy removes that listener.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AppConfig;
using Core.Books;
using Core.PostProcessing;
using Core.Settings;
using Core.Signals;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CoreNonVr.Settings
{
    public abstract class SettingsComponentsNV : MonoBehaviour, ISettingsComponentInstaller
    {
        [SerializeField] private GameObject containerPrefab;
        [SerializeField] protected TMP_Dropdown dropdownPrefab;
        [SerializeField] protected Button buttonPrefab;
        [SerializeField] protected Toggle togglePrefab;
        
        [Inject] private PostProcessController _postProcessController;

        [Inject] protected AppConfig appConfig;
        [Inject] private DiContainer _container;
        
        /// <summary>
        /// Counts of rows per kind; each offset method adds the counts of earlier kinds, so
        /// dropdowns come before buttons and buttons before toggles. With these starting values the
        /// first dropdown lands at index 5, and the first toggle after one dropdown at 12.
        /// </summary>
        private int _dropdownsCount = 3;
        private int _buttonsCount = 2;
        private int _togglesCount = 4;
        
        private TMP_Dropdown _zoom;
        protected abstract void PostInit(Transform root);
        public abstract string GetDeviceIdToDisplay();

        private List<float> _zoomOptions;

        private SetupZoomSignal _setupZoomSignal;

        private const int TextsCount = 2;

        protected int GetDropdownOffset()
        {
            // The index is returned before the increment, so the next dropdown, and every later
            // button and toggle offset, moves one slot further down.
            int offset = TextsCount + _dropdownsCount;
            _dropdownsCount++;
            
            return offset;
        }
        
        protected int GetButtonOffset()
        {
            int offset = TextsCount + _dropdownsCount + _buttonsCount;
            _buttonsCount++;
            
            return offset;
        }
        
        protected int GetToggleOffset()
        {
            int offset = TextsCount + _dropdownsCount + _buttonsCount + _togglesCount;
            _togglesCount++;
            
            return offset;
        }
        
        public void Init(Transform contentRoot)
        {
            _zoom = CreateComponent(dropdownPrefab, contentRoot, TextData.Get(166), GetDropdownOffset());
            _zoom.onValueChanged.AddListener(val => ChangeZoom(val, true));
            
            Toggle postFx = CreateComponent(togglePrefab, contentRoot, TextData.Get(228), GetToggleOffset());
            postFx.onValueChanged.AddListener(_postProcessController.EnablePostFX);
            // Set after the listener is attached, so restoring the saved value calls EnablePostFX
            // when it differs from the prefab's state.
            postFx.isOn = PlayerPrefs.GetInt("POST_FX", 1) == 1;
            
            Toggle low = CreateComponent(togglePrefab, contentRoot, TextData.Get(465), GetToggleOffset());
            // Set before the listener is attached, so restoring the saved state neither writes
            // config nor changes the frame rate.
            low.isOn = PlayerPrefs.GetInt("IsLiteGraphics", 0) == 1;
            low.onValueChanged.AddListener(val =>
            {
                appConfig.Set(AppConfig.Type.IS_LITEGRAPHICS ,val);
                Application.targetFrameRate = val ? 30 : 60;
            });
            
            // Needs _zoom to exist, since it fills the dropdown and applies the saved zoom.
            SetupZoomLimits();
            
            Signals.Get(out _setupZoomSignal);
            _setupZoomSignal.AddListener(OnSetupZoomSignal);
            
            PostInit(contentRoot);
        }

        protected void SetupZoomLimits(bool restore = true)
        {
            // At 1080 pixels high, options run from 2.0 down in 0.1 steps while they stay above
            // 0.5. Because scale is always above scale/4, the list is empty only when scale is at
            // most 0.5.
            float scale = Screen.height / 1080f * 2;
            float maxScale = scale / 4;
            maxScale = Mathf.Max(0.5f, maxScale);
            _zoomOptions = new List<float>();
            
            var options = new List<TMP_Dropdown.OptionData>();
            float curScale = Screen.height / 1080f;
            float target = restore ? PlayerPrefs.GetFloat("ZOOM", curScale) : curScale;

            int index = 0;

            for (; scale > maxScale; scale -= 0.1f)
            {
                options.Add(new TMP_Dropdown.OptionData(scale.ToString("N1")));
                _zoomOptions.Add(scale);

                // Options are descending, so index counts the entries above target and selects the
                // first one not exceeding it; a saved 1.0 at 1080 picks about the eleventh. A
                // target below every option yields Count, which ChangeZoom ignores.
                if (target < scale)
                    index++;
            }
            
            if (_zoomOptions.Count == 0)
            {
                options.Add(new TMP_Dropdown.OptionData("1.0"));
                _zoomOptions.Add(1);
            }
            
            // Without restore only _zoomOptions is rebuilt: the dropdown keeps its entries, and
            // because needToSave is false ChangeZoom applies nothing.
            if (restore)
            {
                _zoom.ClearOptions();
                _zoom.options = options;
                _zoom.SetValueWithoutNotify(index);
            }

            ChangeZoom(index, restore);
        }
        
        private void ChangeZoom(int zoomOptionIndex, bool needToSave)
        {
            if (_zoomOptions.Count <= zoomOptionIndex || zoomOptionIndex < 0)
                return;
            if (needToSave)
            {
                float value = _zoomOptions[zoomOptionIndex];
                if (!_zoomOptions.Contains(value))
                    value = _zoomOptions.Max();
                
                // Inactive canvases are included so hidden panels get the scale too.
                Canvas[] canvases = FindObjectsByType<Canvas>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (var canvase in canvases)
                {
                    canvase.scaleFactor = value;
                }
            
                PlayerPrefs.SetFloat("ZOOM", value);
                PlayerPrefs.Save();
            
                Signals.Get<ZoomChangedSignal>().Dispatch("ChangeZoom");
            }
            
        }

        private void OnSetupZoomSignal()
        {
            // Replays the current selection through the dropdown listener, which reapplies and
            // saves the zoom.
            _zoom.onValueChanged.Invoke(_zoom.value);
        }
        
        protected T CreateComponent<T>(T componentPrefab, Transform root, string title, int index) where T: Selectable
        {
            // The container's first child holds the title label and its second child receives the
            // control.
            var container = _container.InstantiatePrefab(containerPrefab);
            container.transform.SetParent(root, false);
            container.transform.SetSiblingIndex(index);

            container.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = title;
            
            var comp = _container.InstantiatePrefabForComponent<T>(componentPrefab);
            comp.transform.SetParent(container.transform.GetChild(1), false);

            return comp;
        }

        protected virtual void OnDestroy()
        {
            // Null-conditional because the signal is only fetched in Init.
            _setupZoomSignal?.RemoveListener(OnSetupZoomSignal);
        }

        public virtual void SetActivePanel(bool val)
        {
            
        }
    }
}
