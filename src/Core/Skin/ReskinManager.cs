using UnityEngine;

namespace Core.Skin
{
    /// <summary>
    /// Applies the build's skin when it starts: with a skin set, brand-coloured UI is recoloured
    /// through ColorManager, and sprites through RepaintSprite.
    /// </summary>
    public class ReskinManager : MonoBehaviour
    {
        [SerializeField] private bool useSkin;
        [SerializeField] private Color skinColor = ColorManager.BrandColor;

        private void Awake()
        {
            if (useSkin)
            {
                ColorManager.SetSkin(skinColor);
            }
            else
            {
                ColorManager.ResetSkin();
            }
        }

        public void SetSkin(Color color)
        {
            useSkin = true;
            skinColor = color;
            ColorManager.SetSkin(color);
        }

        /// <summary>A recoloured copy of the sprite; the sprite itself while no skin is active.</summary>
        public static Sprite RepaintSprite(Sprite sprite)
        {
            if (sprite == null || !ColorManager.HasSkin || sprite.texture == null || !sprite.texture.isReadable) return sprite;

            var rect = sprite.rect;
            var x = (int)rect.x;
            var y = (int)rect.y;
            var width = (int)rect.width;
            var height = (int)rect.height;
            var pixels = sprite.texture.GetPixels(x, y, width, height);
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = ColorManager.GetNewColor(pixels[i]);
            }

            var texture = new Texture2D(width, height) { name = sprite.texture.name + "_reskin" };
            texture.SetPixels(pixels);
            texture.Apply();
            var pivot = new Vector2(sprite.pivot.x / Mathf.Max(1f, rect.width), sprite.pivot.y / Mathf.Max(1f, rect.height));
            var repainted = Sprite.Create(texture, new Rect(0, 0, width, height), pivot, sprite.pixelsPerUnit);
            repainted.name = sprite.name;
            return repainted;
        }
    }
}
