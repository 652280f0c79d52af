using Newtonsoft.Json;

/// <summary>
/// One answer of a button-list or multiple-choice step, read from the runtime JSON. UiElement
/// names the button or toggle in the model that stands for it; Object names the model part it is
/// pinned to on screen.
/// </summary>
public class ButtonListAnswer
{
    [JsonProperty(PropertyName = "answer")]
    public string Answer;

    [JsonProperty(PropertyName = "is_correct")]
    public bool IsCorrect;

    [JsonProperty(PropertyName = "ui_element")]
    public string UiElement;

    [JsonProperty(PropertyName = "object")]
    public string Object;
}
