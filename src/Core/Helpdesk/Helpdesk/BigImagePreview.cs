/*
 * Receives or loads a texture, sizes the image frame to it within the frame's first measured size,
 * and toggles the root object, or this object when no root is set. The frame size is taken once,
 * on Awake or on the first Prepare. Later fits therefore measure against the original bounds, not
 * against a frame already shrunk to an earlier image.
 */
using System.IO;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Helpdesk.Helpdesk
{
    /// <summary>
    /// Full-screen view of an attachment image. Prepare sets the texture, Show opens the view with the
    /// prepared texture, Show(path) loads a local image first; the close button or Hide closes it.
    /// </summary>
    public class BigImagePreview : MonoBehaviour
    {
        [SerializeField]
        private GameObject root;
        [SerializeField]
        private RawImage image;
        [SerializeField]
        private Button closeButton;

        private RectTransform _imageFrame;
        private Vector2 _maxSize;
        private bool _sizeTaken;

        private void Awake()
        {
            if (closeButton != null)
                closeButton.onClick.AddListener(Hide);
            TakeFrameSize();
        }

        private void TakeFrameSize()
        {
            // With no image the flag stays unset, so a later call can try again. With an image the
            // flag is set even when no RectTransform is found, so the measure is taken only once.
            if (_sizeTaken || image == null)
                return;
            _imageFrame = image.GetComponent<RectTransform>();
            if (_imageFrame != null)
                _maxSize = _imageFrame.rect.size;
            _sizeTaken = true;
        }

        public void Prepare(Texture2D texture)
        {
            TakeFrameSize();
            if (image == null)
                return;
            image.texture = texture;
            PreviewImageHelper.FitImageFrameToTexture(_imageFrame, texture, _maxSize);
        }

        public void Show()
        {
            // Without a prepared texture the view stays closed. When no image is assigned at all,
            // it opens anyway.
            if (image != null && image.texture == null)
                return;
            if (root != null)
                root.SetActive(true);
            else
                gameObject.SetActive(true);
        }

        public async UniTask Show(string imageLocalPath)
        {
            if (!File.Exists(imageLocalPath))
            {
                Debug.LogError($"[{nameof(BigImagePreview)}] Image file does not exist: {imageLocalPath}");
                return;
            }

            var textureResult = await new DefaultMediaLoader().LoadTexture2D(imageLocalPath, CancellationToken.None);
            if (textureResult.IsErr(out var error, out var texture))
            {
                Debug.LogError($"[{nameof(BigImagePreview)}] Failed to load texture. Error: {error}");
                return;
            }

            // Prepare must come before Show, because Show refuses to open while image.texture is
            // still null.
            Prepare(texture);
            Show();
        }

        public void Hide()
        {
            if (root != null)
                root.SetActive(false);
            else
                gameObject.SetActive(false);
        }
    }
}
