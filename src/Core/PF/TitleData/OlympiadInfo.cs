/*
 * Parses the "Olympiads" title-data entry, a JSON array, into OlympiadInfo records whose private
 * start and end strings are converted to UTC DateTimes after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;

namespace Core.PF.TitleData
{
    public class OlympiadInfo
    {
        [JsonProperty(PropertyName = "id")]
        public string Id;
        [JsonProperty(PropertyName = "organization")]
        public string Organization;
        [JsonProperty(PropertyName = "passcode")]
        public string Passcode;
        [JsonProperty(PropertyName = "start")]
        private string _start;
        [JsonProperty(PropertyName = "end")]
        private string _end;
        [JsonProperty(PropertyName = "cases")]
        public List<string> Cases;
        
        [JsonIgnore]
        public DateTime Start;
        [JsonIgnore]
        public DateTime End;

        [JsonIgnore]
        private const string TitleDataKey = "Olympiads";
        
        /// <summary>
        /// Both strings use year-day-month order, so the middle field is the day; AssumeUniversal
        /// followed by ToUniversalTime yields UTC kind. A null or misformatted string throws here.
        /// </summary>
        private OlympiadInfo Init()
        {
            Start = DateTime.ParseExact(_start, "yyyy-dd-MM HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal)
                .ToUniversalTime();

            End = DateTime.ParseExact(_end, "yyyy-dd-MM HH:mm:ss", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal)
                .ToUniversalTime();

            return this;
        }

        public static Res<List<OlympiadInfo>> LoadFromTitleData(Dictionary<string, string> titleData)
        {
            // A missing key falls back to an empty array, giving an empty list instead of an
            // error.
            string result = titleData.GetValueOrDefault(TitleDataKey, "[]");

            try
            {
                // ToList forces Init to run inside the try, so parse errors, and a null list from
                // the JSON literal null, are returned as the error result.
                return JsonConvert.DeserializeObject<List<OlympiadInfo>>(result)
                    .Select(info => info.Init()).ToList();
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
