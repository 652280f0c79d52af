using Core.Common;
using Core.PF;
using Core.Signals;
using UnityEngine;
using Zenject;

namespace Core.Profile
{
    /// <summary>
    /// Profile's statistics entry: asks for a fresh statistics sync and opens the folder where
    /// the current user's case and lesson reports are saved.
    /// </summary>
    public class StatisticsController : MonoBehaviour
    {
        [Inject] private PlayfabService _playfab;
        [Inject] private Language _language;

        public void ShowStatistics()
        {
            Supyrb.Signals.Get<UpdateStatisticsSignal>().Dispatch();

            // Anonymous users keep their reports in the default folder, like StatisticsManager.
            var userId = _playfab.AuthData is { IsAnonymous: false } ? _playfab.AuthData.PlayFabId : null;
            var path = DirectoryPath.GetReportsPathDefaultFolder(_language.CurrentLanguage, userId);
            DirectoryPath.CheckDirectory(path);
            Application.OpenURL("file://" + path);
        }
    }
}
