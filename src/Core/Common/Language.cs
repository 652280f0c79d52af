using System;
using System.Linq;
using Core.Signals;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Common
{
    /// <summary>
    /// The languages the app offers (from the title data) and the current one. The chosen
    /// language code is kept in the player prefs; a new choice takes effect after a restart.
    /// </summary>
    public class Language
    {
        public const string PrefKey = "APP_LANG";

        public LanguageModel[] AvailableLanguages { get; private set; } = Array.Empty<LanguageModel>();

        /// <summary>
        /// Null until the languages are known.
        /// </summary>
        public LanguageModel CurrentLanguage { get; private set; }

        public event Action<LanguageModel> CurrentLanguageChanged;

        /// <summary>
        /// Keeps the language code to use from the next start on.
        /// </summary>
        public void Set(string languageCode)
        {
            PlayerPrefs.SetString(PrefKey, languageCode);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Reads the JSON list of languages from the title data and picks the current one: the
        /// saved choice when it is still offered, otherwise the first language (asking for a
        /// restart when the saved choice is gone).
        /// </summary>
        public void SetLanguagesData(string languagesJson)
        {
            var languages = JsonConvert.DeserializeObject<LanguageModel[]>(languagesJson ?? "[]") ?? Array.Empty<LanguageModel>();
            AvailableLanguages = languages.Where(l => l != null && !string.IsNullOrEmpty(l.LanguageCode)).ToArray();
            if (AvailableLanguages.Length == 0)
            {
                Debug.LogError("[Language] The title data offers no language");
                return;
            }

            var saved = PlayerPrefs.GetString(PrefKey, string.Empty);
            var previous = CurrentLanguage;
            var chosen = AvailableLanguages.FirstOrDefault(l => l.LanguageCode == (previous?.LanguageCode ?? saved));
            var savedIsGone = chosen == null && !string.IsNullOrEmpty(saved);
            chosen ??= AvailableLanguages[0];
            if (string.IsNullOrEmpty(saved) || savedIsGone) Set(chosen.LanguageCode);

            CurrentLanguage = chosen;
            SessionData.Set(SessionData.Key.LocalizationLanguageRtlIsOn, chosen.Rtl);
            SessionData.Set(SessionData.Key.IsRtlLanguage, chosen.Rtl);
            SessionData.Set(SessionData.Key.RightToLeft, chosen.Rtl);
            SessionData.Set(SessionData.Key.isRTL, chosen.Rtl);
            SessionData.Set(SessionData.Key.ReportIsRtl, chosen.Rtl);
            SessionData.Set(SessionData.Key.UseArabicScript, chosen.LanguageCode.StartsWith("ar", StringComparison.OrdinalIgnoreCase));

            if (previous?.LanguageCode != chosen.LanguageCode) CurrentLanguageChanged?.Invoke(chosen);
            Supyrb.Signals.Get<RtlToggleSignal>().Dispatch(chosen.Rtl);
            Supyrb.Signals.Get<RefillLanguageDropdownSignal>().Dispatch();
            if (savedIsGone) Supyrb.Signals.Get<RestartAppBecauseOfLanguageSignal>().Dispatch();
        }
    }
}
