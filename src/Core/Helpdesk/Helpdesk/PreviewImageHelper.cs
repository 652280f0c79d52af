using UnityEngine;

namespace Core.Helpdesk.Helpdesk
{
    /// <summary>
    /// Sizes an image frame to the texture's aspect ratio, as large as fits inside the given bounds.
    /// </summary>
    public static class PreviewImageHelper
    {
        public static void FitImageFrameToTexture(RectTransform frame, Texture texture, Vector2 maxSize)
        {
            if (frame == null || texture == null || texture.width <= 0 || texture.height <= 0)
                return;

            float scale = Mathf.Min(maxSize.x / texture.width, maxSize.y / texture.height);
            var size = new Vector2(texture.width * scale, texture.height * scale);
            frame.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            frame.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }
    }
}
