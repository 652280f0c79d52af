/*
 * Settings add-on contract: device ID, content setup under a root, panel visibility.
 */
using UnityEngine;

namespace Core.Settings
{
    public interface ISettingsComponentInstaller
    {
        string GetDeviceIdToDisplay();
        void Init(Transform contentRoot);
        void SetActivePanel(bool val);
    }
}
