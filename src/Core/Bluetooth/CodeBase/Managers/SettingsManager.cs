using Core.Books;

namespace Core.Bluetooth.CodeBase.Managers
{
    /// <summary>
    /// Holds the manikin's norms (ConfigManager) and the cycle evaluation built on them.
    /// </summary>
    public class SettingsManager
    {
        public ConfigManager ConfigManager { get; }
        public CycleManager CycleManager { get; }

        public SettingsManager(IBrydenSettingsProvider provider)
        {
            ConfigManager = new ConfigManager(provider);
            CycleManager = new CycleManager(ConfigManager);
        }
    }
}
