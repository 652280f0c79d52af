// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat and TextureCreationFlags: plain stand-ins
// written from this program's callers.
using System;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0, R8_SRGB = 1, R8G8B8A8_SRGB = 8, R8_UNorm = 5, R8G8B8_UNorm = 10, R8G8B8A8_UNorm = 12,
        R16G16B16A16_SFloat = 48, R32G32B32A32_SFloat = 52, B8G8R8A8_SRGB = 88, B8G8R8A8_UNorm = 92,
        D16_UNorm = 90, D24_UNorm_S8_UInt = 94, D32_SFloat = 93, D32_SFloat_S8_UInt = 95
    }

    [Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }
}
