/*
 * Shows one live view per named data request, built from a prefab and bound to Pulse data. Init
 * must be called first to supply the data and the model list that Show looks names up in. Views
 * are tracked by model name, so Hide, IsPresent and GetActiveDataRequestModels all work from that
 * dictionary. Terminate detaches and destroys every view.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Physiology.Internal;
using Core.Physiology.Internal.Models.DataRequest;
using Pulse.Unity;
using UnityEngine;

namespace Core.Abcde
{
    public class DataRequestViewController : MonoBehaviour
    {
        [SerializeField]
        private Transform dataRequestViewContent;

        [SerializeField]
        private SingleDataRequestView dataRequestViewPrefab;

        private readonly Dictionary<string, SingleDataRequestView> _dataViews =
            new Dictionary<string, SingleDataRequestView>();

        private PulseData _pulseData;
        private List<DataRequestModel> _dataRequestModels;

        public void Init(PulseData pulseData, List<DataRequestModel> dataRequestModels)
        {
            _pulseData = pulseData;
            _dataRequestModels = dataRequestModels;
        }

        public void Show(string modelName)
        {
            var instance = Instantiate(dataRequestViewPrefab, dataRequestViewContent, false);

            // The lookup happens after instantiation, so a missing model or a failed field lookup
            // still returns early, after the prefab copy exists.
            var model = _dataRequestModels.FirstOrDefault(model => model.Name == modelName);

            if (model == null)
            {
                Debug.LogError($"[ABCDE] Failed to display data request with name: {modelName}");
                return;
            }

            // The model resolves which field of the Pulse data the view displays, and an error
            // result logs the exception and skips registration.
            if (model.GetDataFieldIndex(_pulseData).IsErr(out var exception, out var index))
            {
                Debug.LogError($"[ABCDE] Failed to display data request with name: {modelName}, error: {exception}");
                return;
            }

            instance.Init(model.ShortName, _pulseData, index);

            // Indexer assignment means showing the same name again replaces its dictionary entry
            // instead of throwing.
            _dataViews[modelName] = instance;
        }

        public void Hide(string modelName)
        {
            // A name not shown earlier, e.g. after a failed Show, is ignored.
            if (!_dataViews.Remove(modelName, out var instance))
                return;

            Destroy(instance.gameObject);
        }

        public bool IsPresent(string modelName)
        {
            return _dataViews.ContainsKey(modelName);
        }

        public void Terminate()
        {
            // A ToList snapshot is iterated so the views can be destroyed before the dictionary is
            // cleared.
            foreach (var view in _dataViews.Values.ToList())
            {
                // Passing null detaches the view from the data source, so it stops reading data
                // that is being released here.
                view.UpdateDataSource(null);
                Destroy(view.gameObject);
            }

            _dataViews.Clear();
            _pulseData = null;
            _dataRequestModels = null;
        }

        public List<DataRequestModel> GetActiveDataRequestModels()
        {
            // Keys are added only after their model was found, so First matches unless the model
            // list changed since Show. Results follow dictionary enumeration order.
            return _dataViews.Keys.Select(id => _dataRequestModels.First(model => model.Name == id)).ToList();
        }
    }
}
