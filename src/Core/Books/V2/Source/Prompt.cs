/*
 * Prompt record from JSON whose Type string selects its role, and which converts to a
 * DebriefingPrompt.
 */
using Newtonsoft.Json;

namespace Core.Books.V2.Source
{
    public class Prompt
    {
        [JsonProperty(PropertyName = "id")]     public int Id;
        [JsonProperty(PropertyName = "type")]   public string Type;
        [JsonProperty(PropertyName = "name")]   public string Name;
        [JsonProperty(PropertyName = "prompt")] public string PromptText;

        /// <summary>
        /// Exact, case-sensitive matches on Type; a null or unknown Type makes every flag false.
        /// </summary>
        [JsonIgnore] public bool IsSummary => Type == "summary";
        [JsonIgnore] public bool IsDebriefing => Type == "debriefing";
        /// <summary>
        /// Промпт интерактивных курсов для экрана разбора
        /// </summary>
        [JsonIgnore] public bool IsInteractiveCoursesDebriefing => Type == "debriefing_interactive_courses";
        [JsonIgnore] public bool IsScroll => Type == "scroll";

        /// <summary>
        /// Builds a new DebriefingPrompt on each call, with Name as ModelName and PromptText as
        /// TemplatePrompt; Id and Type are not carried over.
        /// </summary>
        public DebriefingPrompt ToDebriefingPrompt() =>
            new()
            {
                ModelName = Name,
                TemplatePrompt = PromptText,
            };
    }
}
