/*
 * Holds a model name and a prompt template read from JSON.
 */
using Newtonsoft.Json;

namespace Core.Books
{
  public class DebriefingPrompt
  {
    [JsonProperty("model")]
    public string ModelName;
    
    [JsonProperty("prompt")]
    public string TemplatePrompt;
  }
}
