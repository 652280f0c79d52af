/*
 * Reads the title-data entry under "PathConfig" as JSON into a UrlInfo, then runs InitVersion to
 * fill the two ignored path fields. LoadFromTitleData returns a Res that holds either an error
 * string when the key is absent, the caught exception when parsing or InitVersion throws, or the
 * populated instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core.Common;

namespace Core.PF.TitleData
{
    public class UrlInfo
    {
        [JsonProperty(PropertyName = "BucketNameS3")]
        public string BucketNameS3;
        
        [JsonProperty(PropertyName = "AccessKeyS3")]
        public string AccessKeyS3;
        
        [JsonProperty(PropertyName = "SecretKeyS3")]
        public string SecretKeyS3;
        
        [JsonProperty(PropertyName = "ServiceUrlS3")]
        public string ServiceUrlS3;

        [JsonProperty(PropertyName = "S3Paths")]
        public Dictionary<string, string> S3Paths;
            
        [JsonProperty(PropertyName = "S3BookPaths_v4")]
        public Dictionary<string, string> S3BookPaths_v4;
        
        [JsonProperty(PropertyName = "S3CatalogPaths_15f1")]
        public List<string> S3CatalogPaths_15f1;
            
        [JsonProperty(PropertyName = "S3CatalogPaths_2022_test")]
        public List<string> S3CatalogPath_2022;
            
        /// <summary>
        /// Never read from JSON, and null until InitVersion runs.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> S3BookPaths;
        
        [JsonIgnore]
        public List<string> S3CatalogPaths;
        
        [JsonIgnore]
        private const string TitleDataKey = "PathConfig";

        /// <summary>
        /// Assigns references rather than copies, so edits through either field show in both.
        /// </summary>
        public void InitVersion()
        {
            S3BookPaths = S3BookPaths_v4;
            S3CatalogPaths = S3CatalogPaths_15f1;
        }

        public static Res<UrlInfo> LoadFromTitleData(Dictionary<string, string> titleData)
        {
            if (!titleData.TryGetValue(TitleDataKey, out var data))
            {
                return "Key not found";
            }
            
            try
            {
                // JSON text "null" yields null here, making InitVersion throw into the catch.
                var pathConfig = JsonConvert.DeserializeObject<UrlInfo>(data);
                
                pathConfig.InitVersion();
                
                return pathConfig;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
