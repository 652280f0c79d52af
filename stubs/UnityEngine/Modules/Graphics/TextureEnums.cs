// Stand-ins for UnityEngine's texture enums (TextureFormat, TextureWrapMode,
// RenderTextureFormat, RenderTextureReadWrite): plain stand-ins written from this program's callers.
namespace UnityEngine
{
    public enum TextureFormat
    {
        /// <summary>
        /// Holds only some of Unity's texture formats.
        /// </summary>
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        R8 = 63, RG16 = 62, ETC2_RGBA8 = 47, ASTC_4x4 = 48
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, Default = 7, ARGBFloat = 11, R8 = 16, DefaultHDR = 9 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
}

namespace UnityEngine.Rendering
{
}
