/*
 * Shows one titled value from a PulseData source, resizing its row to fit the title;
 * UpdateDataSource swaps the data but keeps the field index set by Init.
 */
using Core.Pulse.Wrap;
using Pulse.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal
{
    public class SingleDataRequestView : MonoBehaviour
    {
        [SerializeField] private UINumberDataConsumer dataConsumer;
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private LayoutElement layoutElement;

        public void Init(string title, PulseData data, int dataField)
        {
            dataConsumer.data = data;
            dataConsumer.dataFieldIndex = dataField;
            titleLabel.text = title;

            var height = titleLabel.GetPreferredValues().y;
            // Adds 80 to the title's preferred height, with a minimum of 100: a 30-high title
            // gives 110, and a 10-high one gives 100.
            var size = System.Math.Max(height + 80, 100);

            layoutElement.preferredHeight = size;
        }

        public void UpdateDataSource(PulseData data) => dataConsumer.data = data;
    }
}
