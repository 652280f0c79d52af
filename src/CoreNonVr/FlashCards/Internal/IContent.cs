namespace CoreNonVr.FlashCards.Internal
{
    /// <summary>
    /// One part of a card's content: plain text or a media reference.
    /// </summary>
    public interface IContent
    {
    }
}
