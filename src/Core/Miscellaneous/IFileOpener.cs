namespace Core.Miscellaneous
{
    /// <summary>Opens a file the program wrote (a report) in the system's viewer.</summary>
    public interface IFileOpener
    {
        bool OpenFile(string path);
    }
}
