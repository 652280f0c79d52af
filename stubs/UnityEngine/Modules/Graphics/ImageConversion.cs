// Stand-in for UnityEngine.ImageConversion: a plain stand-in written from this program's callers; it
// forwards to the Texture2D stand-in.
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) { return tex.LoadImage(data, markNonReadable); }
        public static byte[] EncodeToPNG(this Texture2D tex) { return tex.EncodeToPNG(); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return tex.EncodeToJPG(quality); }
        public static byte[] EncodeToJPG(this Texture2D tex) { return tex.EncodeToJPG(); }
    }
}
