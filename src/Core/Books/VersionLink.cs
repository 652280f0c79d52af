/*
 * Reads the version and link for one platform from the "Update" entry of PlayFab title data. It
 * returns a Res holding either the VersionLink or the Exception that explains why none was found.
 */
using System;
using System.Collections.Generic;
using Core.Common;
using Core.PF.TitleData;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

namespace Core.Books
{
    public class VersionLink
    {
        [JsonProperty("Version")] public string Version;
        [JsonProperty("Link")] public string Link;

        /// <summary>
        /// Expects "Update" to hold JSON shaped as {outer key: {platform: {"Version","Link"}}}. The
        /// outer key is fixed as "RuAlnoza".
        /// </summary>
        public static Res<VersionLink> FromTitleData(PlayfabTitleData data, string platform)
        {
            if (data?.Configurations == null)
            {
                return new Exception("TitleData is null or empty");
            }

            if (!data.Configurations.TryGetValue("Update", out var updateUrlDictionaryString))
            {
                return new Exception("Update configuration is missing");
            }

            // A missing outer key or platform throws KeyNotFoundException, and malformed JSON a
            // JsonException. The catch returns either one as the result instead of letting it
            // escape.
            try
            {
                return JsonConvert
                    .DeserializeObject<Dictionary<string, Dictionary<string, VersionLink>>>(updateUrlDictionaryString)[
                        "RuAlnoza"][platform];
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
