// Stand-in for UnityEngine.Networking.DownloadHandlerTexture: a plain stand-in written from this program's
// callers. The body is loaded into a Texture2D when the request completes.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly bool _readable;
        private Texture2D _texture;

        public DownloadHandlerTexture() : this(true) { }

        public DownloadHandlerTexture(bool readable)
        {
            _readable = readable;
        }

        public Texture2D texture { get { return _texture; } }

        protected override void CompleteContent()
        {
            _texture = new Texture2D(2, 2);
            if (!_texture.LoadImage(data, !_readable)) throw new System.IO.InvalidDataException("Failed to decode texture");
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return (www?.downloadHandler as DownloadHandlerTexture)?.texture;
        }
    }
}
