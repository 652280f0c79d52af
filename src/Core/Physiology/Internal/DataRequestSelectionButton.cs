/*
 * Works as a toggle that, when switched on, spawns a SingleDataRequestView showing one field of a
 * PulseData source and removes that view when switched off. The field index comes from the model's
 * GetDataFieldIndex on the current data, and the model's Active flag tracks whether a view exists.
 * Init has to run first. UpdateDataSource swaps the data used by later activations and forwards it
 * to a live view. Destroying an active button runs the switch-off path, so its view and Active
 * flag are cleared.
 */
using Core.Physiology.Internal.Models.DataRequest;
using Pulse.Unity;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal
{
    public class DataRequestSelectionButton : MonoBehaviour
    {
        private const float PreferredHeightAdjustment = 40f;

        [SerializeField] private TextMeshProUGUI titleLabelTMP;
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private GameObject activeFrame;
        [SerializeField] private Button button;

        [SerializeField] private SingleDataRequestView dataRequestViewPrefab;

        private DataRequestModel _model;
        private SingleDataRequestView _view;
        private Transform _dataViewContent;
        private PulseData _pulseData;
        private bool _active;

        private void Awake()
        {
            button.onClick.AddListener(OnClick);
        }

        private void OnEnable()
        {
            layoutElement.preferredHeight = titleLabelTMP.GetPreferredValues().y + PreferredHeightAdjustment;
        }

        public void Init(DataRequestModel model, Transform dataViewContent, PulseData data)
        {
            _pulseData = data;
            _dataViewContent = dataViewContent;
            _model = model;

            titleLabelTMP.text = model.Name;
        }

        private void Activate()
        {
            if (_view != null)
            {
                throw new Exception("[DataRequestSelectionButton] Cannot create new view, previous exists");
            }

            var result = _model.GetDataFieldIndex(_pulseData);

            // Both failures throw before any state changes, so _active and the frame stay off,
            // because OnClick flips them only after Activate returns.
            if (result.IsErr(out var error, out var index))
            {
                throw error;
            }

            _view = Instantiate(dataRequestViewPrefab, _dataViewContent, false);
            _view.Init(_model.ShortName, _pulseData, index);

            _model.Active = true;
        }

        private void Deactivate()
        {
            Destroy(_view.gameObject);
            _view = null;

            _model.Active = false;
        }

        private void OnClick()
        {
            if (_active == true)
            {
                Deactivate();
            }
            else
            {
                Activate();
            }

            _active = !_active;
            activeFrame.SetActive(_active);
        }

        public void UpdateDataSource(PulseData data)
        {
            _pulseData = data;

            if (_view == null)
            {
                return;
            }

            _view.UpdateDataSource(data);
        }

        private void OnDestroy()
        {
            if (_active == false)
            {
                return;
            }

            // Reuses OnClick so that Deactivate destroys the view, which lives under another
            // parent, and resets model.Active.
            OnClick();
        }
    }
}
