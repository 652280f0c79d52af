/*
 * Shows a report item made of a title and a pair of number lists, which are handed to a UI data
 * consumer.
 */
using Core.Pulse.Wrap;
using Pulse.Unity;
using TMPro;
using UnityEngine;

namespace Core.Physiology.Internal.Report
{
    public class ReportCustomDataRequestViewController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI titleTMP;
        [SerializeField] private UINumberReportDataConsumer dataConsumer;

        public void Init(string title, (DoubleList, DoubleList) data)
        {
            titleTMP.text = title;
            dataConsumer.SetData(data);
        }
    }
}
