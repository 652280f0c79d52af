/*
 * Holds the configuration dictionary and the typed settings parsed from it, loaded either from the
 * network or from an encrypted local cache file. Source records which load succeeded:
 * LoadFromCache runs only while Source is None, LoadFromNet runs unless it is already Net, and
 * Reinitialize resets it so both can run again. A network load that is null or fails to parse
 * falls back to the cache, and a successful one rewrites the cache. Each cache failure dispatches
 * NotAutonomousSignal and leaves Source unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core.Common;
using Core.Signals;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Supyrb;
using UnityEngine;
using Zenject;

namespace Core.PF.TitleData
{
    [UsedImplicitly]
    public class PlayfabTitleData : IS3ConfigProvider, IDisposable
    {
        public LoadSource Source { get; private set; }

        [Inject] private Language _language;

        /// <summary>
        /// Shared by CacheNewTitleData, which writes the file, and LoadFromCache, which reads it
        /// back.
        /// </summary>
        private readonly string _configFilePath = Application.persistentDataPath + "/Configurations.encrypted";

        public Dictionary<string, string> Configurations;
        public Opt<ExpoSettings> ExpoSettings = Opt<ExpoSettings>.None();
        public ApiInfo ApiInfo;
        public S3Config S3Config { get; private set; }
        public List<OlympiadInfo> Olympiads;
        public Dictionary<string, string> ManualUrlsByLanguage;
        public List<VersionedContent> Announcements;

        public void Reinitialize()
        {
            Source = LoadSource.None;
        }

        public void LoadFromCache()
        {
            if (Source != LoadSource.None)
                return;

            if (!File.Exists(_configFilePath))
            {
                Debug.LogError($"[TitleData] Not stand-alone: missing config file");
                Supyrb.Signals.Get<NotAutonomousSignal>().Dispatch();
                return;
            }

            if (Decipher.DecryptStringFromBytes_Des(File.ReadAllBytes(_configFilePath))
                .IsErr(out Exception err, out string reading))
            {
                Debug.LogError($"[TitleData] Not stand-alone: failed to decrypt config file: {err}");
                Supyrb.Signals.Get<NotAutonomousSignal>().Dispatch();
                return;
            }

            Dictionary<string, string> configs = null;
            try
            {
                // A deserialization failure is only logged here; configs stays null and the check
                // below reports it, as it does for a file whose JSON is the literal null.
                configs = JsonConvert.DeserializeObject<Dictionary<string, string>>(reading);
            }
            catch (Exception e)
            {
                Debug.LogError($"[TitleData] Failed to load local configurations: {e}");
            }

            if (configs is null)
            {
                Debug.LogError($"[TitleData] Not stand-alone: configs are empty");
                Supyrb.Signals.Get<NotAutonomousSignal>().Dispatch();
                return;
            }

            if (LoadData(configs).IsErr(out Exception e1))
            {
                Debug.LogError($"[TitleData] Not stand-alone: could not load configs ({e1})");
                Supyrb.Signals.Get<NotAutonomousSignal>().Dispatch();
                return;
            }

            Source = LoadSource.Cache;
            Debug.Log($"[TitleData] Loaded/Reloaded from {Source}");
        }

        public void LoadFromNet(Dictionary<string, string> configurations)
        {
            if (Source == LoadSource.Net)
                return;

            if (configurations is null)
            {
                LoadFromCache();
                return;
            }

            if (LoadData(configurations).IsErr(out Exception e))
            {
                Debug.LogError($"[TitleData] Load from network failed: {e}");
                LoadFromCache();
                return;
            }

            // A failed cache write is logged but does not stop the network data from being marked
            // as loaded.
            if (CacheNewTitleData().IsErr(out Exception e1))
            {
                Debug.LogError($"[TitleData] Caching failed: {e1}");
            }

            Source = LoadSource.Net;
            Debug.Log($"[TitleData] Loaded/Reloaded from {Source}");
        }

        /// <summary>
        /// Assigns each member as it parses, so a failure partway leaves earlier members already
        /// replaced while the caller keeps the old Source. Each step after the language data
        /// returns its exception as the error; the Language_V3 lookup uses the indexer, so that key
        /// has to be present.
        /// </summary>
        private Res LoadData(Dictionary<string, string> configurations)
        {
            if (configurations is null) return "Input title data is empty";
            Configurations = configurations;

            _language.SetLanguagesData(Configurations["Language_V3"]);

            // Expo settings are parsed only while none are held, so after the first success later
            // reloads keep the earlier value.
            if (ExpoSettings.IsNone())
            {
                ExpoSettings = TitleData.ExpoSettings.FromTitleData(configurations);
            }

            if (S3Config.LoadFromTitleData(configurations).IsErr(out Exception s3ConfigEx, out S3Config s3Config))
                return s3ConfigEx;
            S3Config = s3Config;

            if (ApiInfo.LoadFromTitleData(configurations).IsErr(out Exception apiInfoException, out ApiInfo))
                return apiInfoException;

            if (OlympiadInfo.LoadFromTitleData(configurations).IsErr(out Exception olympiadException, out Olympiads))
                return olympiadException;

            // Missing Announcements or manual entries default to an empty array or object instead
            // of failing.
            if (VersionedContent.Deserialize<List<VersionedContent>>(
                    configurations.GetValueOrDefault("Announcements", "[]")).IsErr(out Exception content,
                    out Announcements)) return content;

            var manuals = Configurations.GetValueOrDefault("Manuals_Evlefen", "{}");

            try
            {
                ManualUrlsByLanguage = JsonConvert.DeserializeObject<Dictionary<string, string>>(manuals);
            }
            catch (Exception ex)
            {
                return ex;
            }

            return Res.Ok();
        }
        
        private Res CacheNewTitleData()
        {
            try
            {
                if (File.Exists(_configFilePath))
                {
                    File.Delete(_configFilePath);
                }

                // Serializes the same dictionary the cache loader expects, so a later
                // LoadFromCache reads it back.
                File.WriteAllBytes(_configFilePath,
                    Decipher.EncryptStringToBytes_Des(
                        JsonConvert.SerializeObject(Configurations)));
            }
            catch (Exception e)
            {
                return e;
            }

            return Res.Ok();
        }

        public void Dispose()
        {
            S3Config?.Dispose();
        }
    }
}
