/*
 * Holds the environment state that decides which cases are offered: connectivity, dev, multiplayer
 * and diagnoses flags, the available packs, and the ids of locally cached scenarios and courses.
 * The constructor starts a background load of the cached ids once a current language exists.
 * SetCachedCaseIds and UnsetCachedCaseIds cancel that load, so a late finish cannot overwrite
 * their result. Null id lists mean the cache state is unknown.
 */
namespace Core.Selector
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Books;
    using Common;
    using Cysharp.Threading.Tasks;

    public class CaseEnvironmentFilter
    {
        private readonly Language _language;
        private readonly CancellationTokenSource _cts;

        public List<string> CachedScenarioIds { get; private set; }
        public List<string> CachedLessonIds { get; private set; }

        public bool DiagnosesDisabled;
        /// <summary>
        /// Not set by this class; CaseSelectorController waits for it to become true before
        /// rebuilding.
        /// </summary>
        public bool Initialized;
        public bool IsDevMode;
        public bool IsOffline;
        public bool IsMultiplayerMode;

        /// <summary>
        /// These are readonly references refilled in place by UpdateAvailableCallarixPacks, so
        /// anyone holding a list sees the updates.
        /// </summary>
        public readonly List<CallarixPack> AvailableCallarixPacks = new();
        public readonly List<string> AllowedMannequinCases = new();

        public CaseEnvironmentFilter(Language language)
        {
            _language = language;
            _cts = new CancellationTokenSource();
            InitCachedCaseIds(_cts.Token).Forget();
        }

        public void UnsetCachedCaseIds()
        {
            _cts?.Cancel();
            CachedScenarioIds = null;
            CachedLessonIds = null;
        }

        public void SetCachedCaseIds()
        {
            _cts?.Cancel();
            CachedScenarioIds = CaseCache.GetCachedScenarios(_language.CurrentLanguage);
            CachedLessonIds = CaseCache.GetCachedCourses(_language.CurrentLanguage);
        }

        private async UniTaskVoid InitCachedCaseIds(CancellationToken cancellationToken)
        {
            // Polls until the language is known; if cancelled, the wait ends and the lists are not
            // filled.
            await UniTask.WaitWhile(() => _language.CurrentLanguage == null, cancellationToken: cancellationToken);
            CachedScenarioIds = CaseCache.GetCachedScenarios(_language.CurrentLanguage);
            CachedLessonIds = CaseCache.GetCachedCourses(_language.CurrentLanguage);
        }

        /// <summary>
        /// AllowedMannequinCases becomes the distinct scenario ids of the packs that allow
        /// mannequin. For example, packs {s1, s2} and {s2, s3} that both allow it give s1, s2, s3.
        /// </summary>
        public void UpdateAvailableCallarixPacks(List<CallarixPack> availablePacks)
        {
            AvailableCallarixPacks.Clear();
            AvailableCallarixPacks.AddRange(availablePacks);

            AllowedMannequinCases.Clear();
            AllowedMannequinCases.AddRange(AvailableCallarixPacks
                .Where(pack => pack.AllowMannequin)
                .SelectMany(pack => pack.ScenariosIds)
                .Distinct());
        }
    }
}
