/*
 * Builds a cycle's report block: Setup stores the cycle number and a copy of its result list for
 * readers of Index and Models, sets the heading from CycleManager and writes one text line per
 * measure into resultsText.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Core.Bluetooth.CodeBase.Managers;
using Core.Bluetooth.CodeBase.Models.Report.Models;
using TMPro;
using UnityEngine;

namespace Core.Bluetooth.CodeBase.Models.Report.Visualizers
{
    /// <summary>
    /// Report block of one CPR cycle: its heading and, per measure, the share of values within the
    /// norm with their average. The device controller captures it as the cycle's screenshot.
    /// </summary>
    public class BraydenCycleVisualizer : MonoBehaviour
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text resultsText;

        public int Index { get; private set; }
        public IReadOnlyList<CycleResultModel> Models => _models;

        private readonly List<CycleResultModel> _models = new();

        public void Setup(int index, List<CycleResultModel> models, bool isReport)
        {
            Index = index;
            // Clearing before AddRange lets Setup run again on the same block without keeping the
            // models of an earlier cycle.
            _models.Clear();
            _models.AddRange(models);

            if (titleText != null)
            {
                titleText.text = CycleManager.GetCycleDescriptionByIndex(index, isReport);
            }

            var text = new StringBuilder();
            foreach (var model in models)
            {
                // With 24 of 30 values correct and an average of 5.24, a line reads, for example,
                // "Depth: 24/30 (80%), 5.2 cm [5-6]"; the invariant culture keeps a dot as the
                // decimal point on any device locale.
                text.Append(model.Title).Append(": ")
                    .Append(model.CorrectCount).Append('/').Append(model.TotalCount)
                    .Append(" (").Append(model.Percent).Append("%), ")
                    .Append(model.Average.ToString("0.#", CultureInfo.InvariantCulture)).Append(' ').Append(model.Unit)
                    .Append(" [").Append(model.MinNorma.ToString("0.#", CultureInfo.InvariantCulture))
                    .Append("-").Append(model.MaxNorma.ToString("0.#", CultureInfo.InvariantCulture)).Append(']')
                    .AppendLine();
            }

            if (resultsText != null)
            {
                resultsText.text = text.ToString();
            }
        }
    }
}
