/*
 * Builds one DataRequestSelectionButton for each UI-flagged data request, sorted by name, and
 * tracks which requests are currently active. SetDataSource appends models and creates buttons.
 * Clear detaches the data from each button, destroys the buttons and empties both lists.
 * ToggleVisibility shows or hides the panel and reports the state, and the close button calls it
 * with false.
 */
using Core.Physiology.Internal.Models.DataRequest;
using Pulse.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Physiology.Internal
{
    public class DataRequestViewController : MonoBehaviour
    {
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private Transform content;
        [SerializeField] private DataRequestSelectionButton buttonPrefab;
        [SerializeField] private Transform dataRequestViewContent;
        [SerializeField] private Button closeButton;

        [Inject] private DiContainer _container;

        public event Action<bool> OnChangeVisibility;

        /// <summary>
        /// Evaluated lazily over the live list, so it reflects the Active flags at enumeration
        /// time, including models that have no button.
        /// </summary>
        public IEnumerable<DataRequestModel> LastActiveDataRequests => _dataRequestModels?.Where(dr => dr.Active);

        private readonly List<DataRequestSelectionButton> _selectionButtons = new List<DataRequestSelectionButton>();
        private readonly List<DataRequestModel> _dataRequestModels = new List<DataRequestModel>();

        private void Awake()
        {
            closeButton.onClick.AddListener(() => { ToggleVisibility(false); });
        }

        public void SetDataSource(PulseData data, IEnumerable<DataRequestModel> dataRequestModels)
        {
            _dataRequestModels.AddRange(dataRequestModels);

            // Iterates the whole accumulated list, so models left from an earlier call without
            // Clear would get buttons again.
            foreach (var model in _dataRequestModels.OrderBy(d => d.Name))
            {
                if (model.UI)
                {
                    // Created through the Zenject container so that the button's injected members
                    // are filled in.
                    var newButton = _container.InstantiatePrefabForComponent<DataRequestSelectionButton>(buttonPrefab);
                    newButton.transform.SetParent(content, false);
                    newButton.Init(model, dataRequestViewContent, data);

                    _selectionButtons.Add(newButton);
                }
            }
        }

        public void ToggleVisibility(bool visible)
        {
            panelRoot.SetActive(visible);

            OnChangeVisibility?.Invoke(visible);
        }

        public void Clear()
        {
            foreach (var button in _selectionButtons)
            {
                button.UpdateDataSource(null);
                Destroy(button.gameObject);
            }

            _selectionButtons.Clear();
            _dataRequestModels.Clear();
        }
    }
}
