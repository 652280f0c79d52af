using System;
using System.Collections.Generic;
using Core.Common;
using Newtonsoft.Json;

namespace Core.PF.TitleData
{
    /// <summary>
    /// Where the program's backend functions are and the key that authorises calls to them, read from
    /// the title data.
    /// </summary>
    public class ApiInfo
    {
        [JsonProperty(PropertyName = "Endpoint")]
        public string Endpoint;
        [JsonProperty(PropertyName = "Key")]
        public string Key;

        [JsonIgnore]
        private const string TitleDataKey = "Api";

        /// <summary>The endpoint with a trailing slash, so function names can be appended to it.</summary>
        public string GetEndpoint()
        {
            if (string.IsNullOrEmpty(Endpoint))
                return Endpoint;
            return Endpoint.EndsWith("/") ? Endpoint : Endpoint + "/";
        }

        public static Res<ApiInfo> LoadFromTitleData(Dictionary<string, string> titleData)
        {
            if (!titleData.TryGetValue(TitleDataKey, out var data))
                return Res<ApiInfo>.Err($"Key not found: {TitleDataKey}");

            try
            {
                var info = JsonConvert.DeserializeObject<ApiInfo>(data);
                if (info == null || string.IsNullOrWhiteSpace(info.Endpoint))
                    return Res<ApiInfo>.Err("Api info has no endpoint");
                return info;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
