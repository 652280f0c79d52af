/*
 * Exposes one read-only BraydenSettingsBook to whatever implements it.
 */
namespace Core.Books
{
    public interface IBrydenSettingsProvider
    {
        BraydenSettingsBook BraydenBook { get; }
    }
}
