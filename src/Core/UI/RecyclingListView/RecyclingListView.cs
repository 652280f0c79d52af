using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Core.UI.RecyclingListView
{
    /// <summary>
    /// A scrolling list of rows: RowCount says how many rows there are, and ItemCallback fills the
    /// row item shown for each row index. Items are kept in a pool and reused when the count changes.
    /// </summary>
    public class RecyclingListView : MonoBehaviour
    {
        public delegate void ItemDelegate(RecyclingListViewItem item, int rowIndex);

        [Tooltip("Prototype of the row item, cloned for each row")]
        public RecyclingListViewItem ChildObj;

        [Tooltip("The scroll rect whose content holds the rows")]
        public ScrollRect scrollRect;

        public ItemDelegate ItemCallback;

        private readonly List<RecyclingListViewItem> items = new List<RecyclingListViewItem>();
        private int rowCount;

        /// <summary>
        /// Setting the count rebuilds the row assignment and calls ItemCallback for every row.
        /// </summary>
        public int RowCount
        {
            get => rowCount;
            set
            {
                rowCount = Mathf.Max(0, value);
                ReorganiseContent();
            }
        }

        protected Transform ContentRoot =>
            scrollRect != null && scrollRect.content != null ? scrollRect.content : transform;

        protected virtual RecyclingListViewItem CreateItem()
        {
            return Instantiate(ChildObj, ContentRoot);
        }

        private void ReorganiseContent()
        {
            while (items.Count < rowCount)
            {
                var item = CreateItem();
                item.transform.SetParent(ContentRoot, false);
                items.Add(item);
            }

            for (var i = 0; i < items.Count; i++)
            {
                var used = i < rowCount;
                items[i].gameObject.SetActive(used);
                if (used)
                {
                    FillItem(items[i], i);
                }
            }
        }

        private void FillItem(RecyclingListViewItem item, int row)
        {
            item.NotifyCurrentAssignment(row);
            ItemCallback?.Invoke(item, row);
        }
    }
}
