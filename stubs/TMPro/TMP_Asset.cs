// Stand-in for TMPro.TMP_Asset, TMP_FontAsset and TMP_SpriteAsset: a plain stand-in written from this
// program's callers. No glyphs exist here; the assets only carry their names and materials.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
        public int materialHashCode;
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
        public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();
    }
}
