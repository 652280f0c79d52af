using System;
using System.Collections.Generic;
using Core.Common;
using Newtonsoft.Json;

namespace Core.PF.TitleData
{
    /// <summary>
    /// A piece of title-data content (such as an announcement) with a version, so a changed text can be
    /// told from one already shown; its texts are kept per language code.
    /// </summary>
    public class VersionedContent
    {
        [JsonProperty(PropertyName = "Id")]
        public string Id;
        [JsonProperty(PropertyName = "Version")]
        public int Version;
        [JsonProperty(PropertyName = "Content")]
        public Dictionary<string, string> Content = new Dictionary<string, string>();

        public static Res<T> Deserialize<T>(string json)
        {
            try
            {
                var value = JsonConvert.DeserializeObject<T>(json);
                return value == null ? Res<T>.Err("Content is empty") : Res<T>.Ok(value);
            }
            catch (Exception e)
            {
                return Res<T>.Err(e);
            }
        }
    }
}
