using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Core.Signals;
using Supyrb;
using UnityEngine;
using Core.Common;

namespace Core.PF.TitleData
{
    public class S3Config: IDisposable
    {
        [JsonProperty(PropertyName = "Books")]
        public Books BooksConfig;
        
        [JsonProperty(PropertyName = "Addressables")]
        public Addressables AddressablesConfig;
        
        [JsonIgnore]
        private const string TitleDataKey = "S3Config_V2";
        
        public void Init()
        {
            BooksConfig.Init();
            AddressablesConfig.Init();
        }

        public static Res<S3Config> LoadFromTitleData(Dictionary<string, string> titleData)
        {
            if (!titleData.TryGetValue(TitleDataKey, out var data))
            {
                return "Key not found";
            }

            S3Config config;
            try
            {
                config = JsonConvert.DeserializeObject<S3Config>(data);
                config.Init();
            }
            catch (Exception e)
            {
                return e;
            }
                
            return Res<S3Config>.Ok(config);
        }
		
        public void Dispose() 
        {
            BooksConfig?.Dispose();
            AddressablesConfig?.Dispose();
        }
        
        public class Books : IDisposable
        {
            [JsonProperty(PropertyName = "Files")]
            public Dictionary<string, string> Files;
            
            [JsonProperty(PropertyName = "Sources")] 
            public Dictionary<string, string> Sources;

            [JsonProperty(PropertyName = "DefaultSource")]
            public string DefaultSource;
            
            [JsonIgnore]
            public string CurrentSource;
            
            [JsonIgnore]
            private const string PlayerPrefsSelectedKey = "S3Config.Books.OverridenDefault";

            [JsonIgnore]
            private ShowBookSourcesInfoSignal _showBookSourcesInfoSignal;
            
            [JsonIgnore]
            private SelectBookSourceSignal _selectBookSourceSignal;
            
            public void Init()
            {
                Supyrb.Signals.Get(out _showBookSourcesInfoSignal);
                _showBookSourcesInfoSignal.AddListener(OnShowSignal);

                Supyrb.Signals.Get(out _selectBookSourceSignal);
                _selectBookSourceSignal.AddListener(OnSelectSignal);
                
                if (InitCustom())
                {
                    return;
                }

                CurrentSource = Sources[DefaultSource];
            }

            private bool InitCustom()
            {
                if (!PlayerPrefs.HasKey(PlayerPrefsSelectedKey)) return false;
                
                var selectedSource = PlayerPrefs.GetString(PlayerPrefsSelectedKey);

                if (!Sources.TryGetValue(selectedSource, out var source)) return false;

                CurrentSource = source;
                
                return true;
            }

            public Dictionary<string, string> GetBooksCurrentPath()
            {
                return string.IsNullOrEmpty(CurrentSource) 
                    ? Files 
                    : Files.ToDictionary(
                        file => file.Key,
                        file => string.Join('/', CurrentSource, file.Value)
                    );
            }
            
            private void OnShowSignal()
            {
#if !PRODUCTION
                Debug.Log("[S3Config.Books] Current book source: " + Sources.First(p => p.Value == CurrentSource).Key + " **" + (PlayerPrefs.HasKey(PlayerPrefsSelectedKey) ? "Selected" : "Default") + "**");
                Debug.Log($"[S3Config.Books] Available book sources: ");

                foreach (var source in Sources)
                {
                    Debug.Log(source.Key);
                }
                
                Debug.Log("Default");
                Debug.Log("");
#endif
            }
            
            private void OnSelectSignal(string sourceName)
            {
#if !PRODUCTION
                if (sourceName == "Default")
                {
                    Debug.Log($"[S3Config.Books] Changing book source to '{sourceName}'");
                    PlayerPrefs.DeleteKey(PlayerPrefsSelectedKey);
                    Supyrb.Signals.Get<ClearCacheSignal>().Dispatch();
                    return;
                }
                if (!Sources.ContainsKey(sourceName))
                {
                    Debug.Log($"[S3Config.Books] Book source '{sourceName}' not found");
                    return;
                }
                Debug.Log($"[S3Config.Books] Changing book source to '{sourceName}'");
                PlayerPrefs.SetString(PlayerPrefsSelectedKey, sourceName);
                Supyrb.Signals.Get<ClearCacheSignal>().Dispatch();

#endif
            }
            
            public void Dispose()
            {
                Debug.Log("[S3Config.Books] Disposed");
                _showBookSourcesInfoSignal?.RemoveListener(OnShowSignal);
                _selectBookSourceSignal?.RemoveListener(OnSelectSignal);
            }
        }

        public class Addressables: IDisposable
        {
            [JsonProperty(PropertyName = "Catalogs")]
            public List<string> CatalogPathTemplates;
            
            [JsonProperty(PropertyName = "Versions")] 
            public List<AvailableVersion> Versions;

            [JsonIgnore]
            public AvailableVersion CurrentVersion;

            public void Init()
            {
                CurrentVersion = 
                    Versions.First(
                        v => Regex.IsMatch(Application.unityVersion, v.Match)
                    );
                
                CurrentVersion.Init();
            }

            public IEnumerable<string> GetCatalogsCurrentPathTemplates()
            {
                return 
                    CatalogPathTemplates.Select(catalog => string.Join('/', CurrentVersion.Source, catalog));
            }
            
            public void Dispose() 
            {
                CurrentVersion?.Dispose();
            }

            public class AvailableVersion: IDisposable
            {
                [JsonProperty(PropertyName = "Name")]
                public string Name;
                
                [JsonProperty(PropertyName = "Match")]
                public string Match;
            
                [JsonProperty(PropertyName = "DefaultSource")]
                public string DefaultSource;
                
                [JsonProperty(PropertyName = "Sources")]
                public Dictionary<string, string> Sources;
                
                [JsonIgnore]
                public string Source;
                
                [JsonIgnore]
                private const string PlayerPrefsSelectedKey = "S3Config.Addressables.OverridenDefault";
            
                [JsonIgnore]
                private ShowAddressablesSourcesInfoSignal _showAddressablesSourcesInfoSignal;
                
                [JsonIgnore]
                private SelectAddressablesSourceSignal _selectAddressablesSourceSignal;

                public void Init()
                {
                    Supyrb.Signals.Get(out _showAddressablesSourcesInfoSignal);
                    _showAddressablesSourcesInfoSignal.AddListener(OnShowSignal);

                    Supyrb.Signals.Get(out _selectAddressablesSourceSignal);
                    _selectAddressablesSourceSignal.AddListener(OnSelectSignal);
                    
                    if (InitCustom())
                    {
                        return;
                    }

                    Source = Sources[DefaultSource];
                }
                
                private bool InitCustom()
                {
                    if (!PlayerPrefs.HasKey(PlayerPrefsSelectedKey)) return false;
                    
                    var selectedSource = PlayerPrefs.GetString(PlayerPrefsSelectedKey);

                    if (!Sources.TryGetValue(selectedSource, out var source)) return false;

                    Source = source;
                    
                    return true;
                }
                
                private void OnShowSignal()
                {
#if !PRODUCTION
                    Debug.Log("[S3Config.Addressables] Current source: " + Sources.First(s => s.Value == Source).Key + " **" + (PlayerPrefs.HasKey(PlayerPrefsSelectedKey) ? "Selected" : "Default") + "**");
                    Debug.Log($"[S3Config.Addressables] Available sources: ");

                    foreach (var source in Sources)
                    {
                        Debug.Log(source.Key);
                    }
                    
                    Debug.Log("Default");
                    Debug.Log("");
#endif
                }

                private void OnSelectSignal(string sourceName)
                {
#if !PRODUCTION
                    if (sourceName == "Default")
                    {
                        Debug.Log($"[S3Config.Addressables] Changing source to '{sourceName}'");
                        PlayerPrefs.DeleteKey(PlayerPrefsSelectedKey);
                        Supyrb.Signals.Get<ClearCacheSignal>().Dispatch();
                        return;
                    }
                    if (!Sources.ContainsKey(sourceName))
                    {
                        Debug.Log($"[S3Config.Addressables] Source '{sourceName}' not found");
                        return;
                    }
                    Debug.Log($"[S3Config.Addressables] Changing source to '{sourceName}'");
                    PlayerPrefs.SetString(PlayerPrefsSelectedKey, sourceName);
                    Supyrb.Signals.Get<ClearCacheSignal>().Dispatch();
#endif
                }

                public void Dispose()
                {
                    _showAddressablesSourcesInfoSignal?.RemoveListener(OnShowSignal);
                    _selectAddressablesSourceSignal?.RemoveListener(OnSelectSignal);
                }
            }
        }
    }
}
