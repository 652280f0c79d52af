/*
 * Data contract with two calls: the number of items, and filling a given cell with the item at an
 * index.
 */
namespace PolyAndCode.UI
{
	public interface IRecyclableScrollRectDataSource
	{
		int GetItemCount();
		void SetCell(ICell cell, int index);
	}
}
