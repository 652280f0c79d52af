/*
 * A text piece of flash-card content, kept as a mutable string.
 */
namespace CoreNonVr.FlashCards.Internal
{
    public class Text : IContent
    {
        public string Value;

        public Text(string value)
        {
            Value = value;
        }
    }
}
