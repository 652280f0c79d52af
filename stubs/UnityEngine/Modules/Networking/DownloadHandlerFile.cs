// Stand-in for UnityEngine.Networking.DownloadHandlerFile: a plain stand-in written from this program's
// callers. Streams the body into the file at the given path.
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private readonly bool _append;
        private FileStream _stream;

        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) : this(path, false) { }

        public DownloadHandlerFile(string path, bool append)
        {
            _path = path;
            _append = append;
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (_stream == null)
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(_path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                _stream = new FileStream(_path, _append ? FileMode.Append : FileMode.Create, FileAccess.Write);
            }
            _stream.Write(data, 0, dataLength);
            return true;
        }

        protected override void CompleteContent()
        {
            if (_stream == null && !_append) File.WriteAllBytes(_path, new byte[0]);
            Close();
        }

        internal void Abort()
        {
            Close();
            if (removeFileOnAbort && File.Exists(_path)) File.Delete(_path);
        }

        private void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        /// <summary>
        /// This stub reads the written file back; Unity throws NotSupportedException for raw data
        /// access on this handler.
        /// </summary>
        protected override byte[] GetData() { return File.Exists(_path) ? File.ReadAllBytes(_path) : null; }

        public override void Dispose() { Close(); }
    }
}
