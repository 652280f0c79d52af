using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Core.Olympiad
{
    /// <summary>
    /// A participant's olympiad record, kept in PlayerPrefs and in the player's cloud data: which olympiad,
    /// the participant's email, and per scenario whether it is done, its score and its report paths.
    /// IsDirty marks changes made on this device that the cloud copy has not got yet.
    /// </summary>
    public class OlympiadUserInfo
    {
        [JsonProperty(PropertyName = "olympiadId")]
        public string OlympiadId;
        [JsonProperty(PropertyName = "organization")]
        public string Organization;
        [JsonProperty(PropertyName = "participantEmail")]
        public string ParticipantEmail;
        [JsonProperty(PropertyName = "scenarios")]
        public Dictionary<string, ScenarioInfo> ScenariosInfo = new Dictionary<string, ScenarioInfo>();
        [JsonProperty(PropertyName = "dirty")]
        public bool IsDirty { get; private set; }

        public class ScenarioInfo
        {
            [JsonProperty(PropertyName = "completed")]
            public bool Completed;
            [JsonProperty(PropertyName = "score")]
            public int Score;
            [JsonProperty(PropertyName = "reportLocalPath")]
            public string ReportLocalPathNoExtension;
            [JsonProperty(PropertyName = "reportRemotePath")]
            public string ReportRemotePath;
        }

        /// <summary>A new registration: every case of the olympiad not yet done; dirty until it reaches the cloud.</summary>
        public static OlympiadUserInfo GenerateNew(string email, string olympiadId, string organization, IEnumerable<string> cases)
        {
            var info = new OlympiadUserInfo
            {
                OlympiadId = olympiadId,
                Organization = organization,
                ParticipantEmail = email,
                ScenariosInfo = (cases ?? Enumerable.Empty<string>())
                    .Distinct()
                    .ToDictionary(id => id, _ => new ScenarioInfo { ReportRemotePath = string.Empty })
            };
            info.Dirty();
            return info;
        }

        /// <summary>The scenarios still to be played.</summary>
        public List<string> GetAvailableScenarios()
        {
            return ScenariosInfo.Where(kvp => !kvp.Value.Completed).Select(kvp => kvp.Key).ToList();
        }

        public void Dirty()
        {
            IsDirty = true;
        }

        public void Clean()
        {
            IsDirty = false;
        }
    }
}
