/*
 * Each read or add reloads the language's JSON list from disk rather than keeping it in memory, so
 * the file is the only store. Adds load, append and rewrite the whole file under one lock, then
 * send the signal outside it.
 */
namespace Core.Selector
{
    using System.Collections.Generic;
    using System.IO;
    using Common;
    using Newtonsoft.Json;
    using Signals;
    using UnityEngine;

    /// <summary>
    /// Remembers, per language, which scenarios and lessons are fully downloaded, so they can be
    /// offered offline. The lists live in a JSON file in the statuses folder. A newly cached case
    /// raises NewCaseCachedSignal: forced (after a launch) rebuilds the selector lists, otherwise
    /// (a background prefetch) only the download marks are updated.
    /// </summary>
    public static class CaseCache
    {
        /// <summary>
        /// Serialized as is, so these field names are the JSON keys.
        /// </summary>
        private class Entry
        {
            public List<string> scenarios = new List<string>();
            public List<string> courses = new List<string>();
        }

        /// <summary>
        /// Guards the load-append-write sequence so two concurrent adds cannot overwrite each
        /// other's ids.
        /// </summary>
        private static readonly object Sync = new object();

        public static List<string> GetCachedScenarios(LanguageModel language)
        {
            lock (Sync)
            {
                // Returns a copy of a freshly loaded list, so callers cannot change the cache by
                // editing it.
                return new List<string>(Load(language).scenarios);
            }
        }

        public static List<string> GetCachedCourses(LanguageModel language)
        {
            lock (Sync)
            {
                return new List<string>(Load(language).courses);
            }
        }

        public static void AddCachedScenario(string id, LanguageModel language, bool isForced = true)
        {
            Add(id, language, isForced, entry => entry.scenarios);
        }

        public static void AddCachedCourse(string id, LanguageModel language, bool isForced = true)
        {
            Add(id, language, isForced, entry => entry.courses);
        }

        private static void Add(string id, LanguageModel language, bool isForced, System.Func<Entry, List<string>> list)
        {
            lock (Sync)
            {
                var entry = Load(language);
                var ids = list(entry);
                // A duplicate id writes nothing and sends no signal.
                if (ids.Contains(id))
                {
                    return;
                }

                ids.Add(id);
                File.WriteAllText(GetPath(language), JsonConvert.SerializeObject(entry));
            }

            // Only a newly added id reaches this point, and only after the lock is released.
            Supyrb.Signals.Get<NewCaseCachedSignal>().Dispatch(isForced);
        }

        private static Entry Load(LanguageModel language)
        {
            var path = GetPath(language);
            // A missing file means nothing cached yet.
            if (!File.Exists(path))
            {
                return new Entry();
            }

            try
            {
                // A file containing just "null" deserializes to null and is treated as empty.
                return JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) ?? new Entry();
            }
            catch (JsonException e)
            {
                Debug.LogError($"[CaseCache] Unreadable cache list {path}, starting empty: {e.Message}");
                return new Entry();
            }
        }

        internal static string GetPath(LanguageModel language)
        {
            // A null language or code falls back to "none", e.g. "en" gives CachedCases_en.json.
            return DirectoryPath.Statuses + $"CachedCases_{language?.LanguageCode ?? "none"}.json";
        }
    }
}
