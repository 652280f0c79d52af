using Core.Bluetooth.CodeBase.Models.BraydenModels.Breath.Inhalation;

namespace Core.Bluetooth.CodeBase.Models.BraydenModels.Breath
{
    /// <summary>
    /// A breath with its 1-based number in the cycle.
    /// </summary>
    public class FullBreatheModel
    {
        public int Index { get; }
        public InhalationModel Inhalation { get; }

        public FullBreatheModel(int index, InhalationModel inhalation)
        {
            Index = index;
            Inhalation = inhalation;
        }
    }
}
