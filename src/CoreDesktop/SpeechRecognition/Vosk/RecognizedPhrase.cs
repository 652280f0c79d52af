/*
 * Holds one recognized text and its confidence read from a JSON object; a missing key keeps the
 * default of empty text or zero confidence, and the text is trimmed.
 */
namespace CoreDesktop.SpeechRecognition.Vosk
{
    public class RecognizedPhrase
    {
        public const string ConfidenceKey = "confidence";
        public const string TextKey = "text";

        public string Text = "";
        public float Confidence;

        public RecognizedPhrase()
        {
        }

        public RecognizedPhrase(JSONObject json)
        {
            if (json.HasKey(ConfidenceKey))
                Confidence = json[ConfidenceKey].AsFloat;
            if (json.HasKey(TextKey))
                Text = json[TextKey].Value.Trim();
        }
    }
}
