// Stand-in for UnityEngine.ScreenCapture: a plain stand-in written from this program's callers. Nothing is
// drawn here, so a capture is a blank (black) image of the screen's size; as in Unity the PNG file is
// written at the end of the frame.
using System;
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {

        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            Action write = null;
            write = () =>
            {
                PlayerLoopRunner.EndOfFrame -= write;
                var png = CaptureScreenshotAsTexture(superSize).EncodeToPNG();
                var path = Path.IsPathRooted(filename) ? filename : Path.Combine(Directory.GetCurrentDirectory(), filename);
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(path, png);
            };
            PlayerLoopRunner.EndOfFrame += write;
        }

        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int scale = Math.Max(1, superSize);
            var texture = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGBA32, false);
            texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            texture.Apply();
            return texture;
        }
    }
}
