using Zenject;

namespace Core.UI.RecyclingListView
{
    /// <summary>
    /// A recycling list whose row items are created through a Zenject factory (T0), so each row
    /// gets its dependencies injected.
    /// </summary>
    public class RecyclingListViewDi<T0, T1> : RecyclingListView
        where T0 : PlaceholderFactory<T1>
        where T1 : RecyclingListViewItem
    {
        [Inject] private T0 factory;

        protected override RecyclingListViewItem CreateItem()
        {
            return factory.Create();
        }
    }
}
