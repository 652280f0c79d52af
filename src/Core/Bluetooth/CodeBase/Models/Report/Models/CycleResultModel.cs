using System.Collections.Generic;
using Core.Bluetooth.CodeBase.Models.BraydenModels.Cycle;

namespace Core.Bluetooth.CodeBase.Models.Report.Models
{
    /// <summary>
    /// One measure of a cycle summed up: the values read, the norm they are held to, and how many
    /// of them met it.
    /// </summary>
    public class CycleResultModel
    {
        public CycleResultType Type;
        public string Title;
        public string Unit;
        public float MinNorma;
        public float MaxNorma;
        public readonly List<float> Values = new();
        public int CorrectCount;
        public int TotalCount;

        public float Average
        {
            get
            {
                if (Values.Count == 0)
                {
                    return 0;
                }

                var sum = 0f;
                foreach (var value in Values)
                {
                    sum += value;
                }

                return sum / Values.Count;
            }
        }

        public int Percent => TotalCount == 0 ? 0 : (int)System.Math.Round(100.0 * CorrectCount / TotalCount);
    }
}
