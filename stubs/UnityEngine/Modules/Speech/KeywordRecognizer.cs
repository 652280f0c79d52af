// Stand-in for UnityEngine.Windows.Speech.KeywordRecognizer: a plain stand-in written from this program's callers.
using System;

namespace UnityEngine.Windows.Speech
{
    public sealed class KeywordRecognizer : PhraseRecognizer
    {
        public KeywordRecognizer(string[] keywords) : this(keywords, ConfidenceLevel.Medium) { }

        public KeywordRecognizer(string[] keywords, ConfidenceLevel minimumConfidence)
        {
            Keywords = keywords ?? throw new ArgumentNullException(nameof(keywords));
        }

        public string[] Keywords { get; }
    }
}
