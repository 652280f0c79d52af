namespace Core.Inventory
{
    /// <summary>
    /// What the player points with; the value is the index of its reticule in the player view
    /// (0 is the plain pointer the view falls back to).
    /// </summary>
    public enum Tool
    {
        ReticulePointer = 0,
        ReticuleHover = 1
    }
}
