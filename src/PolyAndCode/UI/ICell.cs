namespace PolyAndCode.UI
{
	/// <summary>
	/// A cell of the recycling scroll list, filled by the data source for a given index.
	/// </summary>
	public interface ICell
	{
	}
}
