using System;
using System.IO;
using UnityEngine;

namespace Core.Miscellaneous
{
    /// <summary>Hands the file's address to the system, which opens it with its default application.</summary>
    public class FileOpenerDefault : IFileOpener
    {
        public bool OpenFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError($"[{nameof(FileOpenerDefault)}] No file to open: {path}");
                return false;
            }

            Application.OpenURL(new Uri(Path.GetFullPath(path)).AbsoluteUri);
            return true;
        }
    }
}
