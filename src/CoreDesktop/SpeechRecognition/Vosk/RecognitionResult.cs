using System.Collections.Generic;

namespace CoreDesktop.SpeechRecognition.Vosk
{
    /// <summary>
    /// A recognizer's JSON result read into phrases: a final result holds "alternatives" (each with text
    /// and confidence) or a single "text"; a partial one holds "partial".
    /// </summary>
    public class RecognitionResult
    {
        public const string AlternativesKey = "alternatives";
        public const string ResultKey = "result";
        public const string PartialKey = "partial";

        public RecognizedPhrase[] Phrases;
        public bool Partial;

        public RecognitionResult(string json)
        {
            var resultJson = JSONObject.Parse(json);
            var phrases = new List<RecognizedPhrase>();
            if (resultJson.HasKey(AlternativesKey))
            {
                foreach (var alternative in resultJson[AlternativesKey].Children)
                {
                    phrases.Add(new RecognizedPhrase(alternative));
                }
            }
            else if (resultJson.HasKey(ResultKey) || resultJson.HasKey(RecognizedPhrase.TextKey))
            {
                // A single final result without alternatives is taken as certain.
                phrases.Add(new RecognizedPhrase(resultJson) { Confidence = 1f });
            }
            else if (resultJson.HasKey(PartialKey))
            {
                Partial = true;
                phrases.Add(new RecognizedPhrase { Text = resultJson[PartialKey].Value });
            }
            Phrases = phrases.ToArray();
        }
    }
}
