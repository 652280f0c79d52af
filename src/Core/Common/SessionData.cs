/*
 * Keeps session values in one dictionary keyed by an enum, with a single lock around every read
 * and write. Aliased keys share an enum number, so they reach the same entry. The device id is
 * kept apart from that dictionary. It is read lazily from the player prefs, or created there once,
 * and Reset does not touch it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Common
{
    /// <summary>
    /// Values kept for the running session under fixed keys (flags, the current module, the
    /// selected course...), and the id of this device. Reset clears the values. Where callers name one
    /// value under several keys, those keys are aliases of one.
    /// </summary>
    public static class SessionData
    {
        /// <summary>
        /// IsMainMenuVisible and MainMenuVisible have the same number as MainMenuOpen, so all three
        /// read and write one entry. MirrorReverseMode then continues from MainMenuOpen + 1.
        /// </summary>
        public enum Key
        {
            AdministrationDevelopmentMode,
            BlockInput,
            CallarixCaseStoppedData,
            CaseSelectedCourse,
            Connected,
            ConnectionHealthy,
            CurrentCourseTags,
            CurrentExerciseId,
            CurrentModule,
            CurrentScenario,
            CurrentScriptInfo,
            DR3DiagnosesActive,
            Debriefing,
            DebugDiagnostMode,
            Developer,
            DeveloperModeOn,
            DisplayOlympiadLeaderboardAfterCaseFinished,
            Evaluation,
            ExamManipulationCurrentMetCriteriaPrefName,
            IS_NETWORK_STABLE,
            IsAbcdeExamMode,
            IsEditor,
            IsExpoModeActive,
            IsModeResetStatistics,
            IsNetworkStable,
            IsRtlLanguage,
            IsTestMode,
            IsWitAI,
            LastContentPlayed,
            LastUnlockedCourseAndPercentage,
            LaunchedFromTutorialFlag,
            LaunchedScenarioDescription,
            LocalizationLanguageRtlIsOn,
            Location,
            MODULE_TYPE,
            MainMenuOpen,
            IsMainMenuVisible = MainMenuOpen,
            MainMenuVisible = MainMenuOpen,
            MirrorReverseMode,
            Network,
            NetworkConnectionStable,
            NetworkReachability,
            NetworkStability,
            NetworkStable,
            OfflineFeaturesDisables,
            OlympiadScenarioLaunchedAsNext,
            PeripheralsCameraMode,
            Platform,
            PlatformType,
            PopupVisible,
            ReportInfo,
            ReportIsRtl,
            RightToLeft,
            SCALING_MODE_PRESENTATION,
            Score,
            SelectedCourseInfo,
            SettingsShowCheckupsId,
            UseArabicScript,
            UserRequestStatisticsShow,
            UserSkippedDebriefing,
            WarningVisible,
            isRTL,
        }

        private const string DeviceUidPrefKey = "DEVICE_UID";
        /// <summary>
        /// Guards both the value dictionary and the lazy creation of the device id, so two threads
        /// cannot each create a different id.
        /// </summary>
        private static readonly object Sync = new object();
        private static readonly Dictionary<Key, object> Values = new Dictionary<Key, object>();
        private static string _deviceUid;

        /// <summary>
        /// A stable id of this device: made once and kept in the player prefs.
        /// </summary>
        public static string DeviceUid
        {
            get
            {
                lock (Sync)
                {
                    // After the first read, the id is served from memory without going back to the
                    // prefs.
                    if (!string.IsNullOrEmpty(_deviceUid)) return _deviceUid;
                    _deviceUid = PlayerPrefs.GetString(DeviceUidPrefKey, string.Empty);
                    if (string.IsNullOrEmpty(_deviceUid))
                    {
                        // The "N" format gives 32 hex digits with no hyphens. The id is saved and
                        // flushed at once, so later launches read the same one back.
                        _deviceUid = Guid.NewGuid().ToString("N");
                        PlayerPrefs.SetString(DeviceUidPrefKey, _deviceUid);
                        PlayerPrefs.Save();
                    }

                    return _deviceUid;
                }
            }
        }

        public static void Set<T>(Key key, T value)
        {
            lock (Sync)
            {
                // Overwrites any earlier entry under the key, whatever type that entry had.
                Values[key] = value;
            }
        }

        /// <summary>
        /// The value under the key, or defaultValue when none of type T is set.
        /// </summary>
        public static T Get<T>(Key key, T defaultValue = default)
        {
            lock (Sync)
            {
                // The stored type must match T exactly. For example, after Set(Key.Score, 5),
                // Get<string>(Key.Score, "none") returns "none", and Get<long> returns 0, because
                // a boxed int is not a long.
                return Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
            }
        }

        public static void Remove(Key key)
        {
            lock (Sync)
            {
                // Removing a key that is not there does nothing.
                Values.Remove(key);
            }
        }

        public static void Reset()
        {
            lock (Sync)
            {
                // Clears the values only. The cached device id and its pref stay.
                Values.Clear();
            }
        }
    }
}
