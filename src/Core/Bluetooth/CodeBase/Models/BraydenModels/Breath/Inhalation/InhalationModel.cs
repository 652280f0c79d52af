using Core.Bluetooth.CodeBase.Managers;

namespace Core.Bluetooth.CodeBase.Models.BraydenModels.Breath.Inhalation
{
    /// <summary>
    /// One rescue breath read from the manikin: volume in ml and duration in seconds. Judged
    /// against the settings book when created; an empty model stands for a missed breath.
    /// </summary>
    public class InhalationModel
    {
        public float Volume { get; }
        public float Duration { get; }

        public bool IsEmpty { get; }
        public bool IsVolumeCorrect { get; }
        public bool IsDurationCorrect { get; }

        public bool IsCorrect => !IsEmpty && IsVolumeCorrect && IsDurationCorrect;

        public InhalationModel(float volume, float duration, ConfigManager config)
        {
            Volume = volume;
            Duration = duration;

            IsVolumeCorrect = volume >= config.GetParameterValue("CapacityMinNorma") && volume <= config.GetParameterValue("CapacityMaxNorma");
            IsDurationCorrect = duration >= config.GetParameterValue("InhalationDurationMinNorma") && duration <= config.GetParameterValue("InhalationDurationMaxNorma");
        }

        private InhalationModel()
        {
            IsEmpty = true;
        }

        public static InhalationModel Empty() => new InhalationModel();
    }
}
