/*
 * Shows a local image as a thumbnail that opens an enlarged preview when tapped. If the file is
 * missing, Show sends a warning signal. Otherwise it loads the texture asynchronously, fits the
 * thumbnail frame to it within the size read in Awake, prepares the big preview and then activates
 * the root. A load error is logged and the root's state is left unchanged.
 */
using System;
using System.IO;
using Core.Books;
using Core.Common;
using Core.Helpdesk.Helpdesk;
using Core.Signals;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Supyrb;

namespace Core.Communicator.Helpdesk
{
using Signals = Supyrb.Signals;

public class ImagePreview : MonoBehaviour
{
	[SerializeField]
	private GameObject root;
	[SerializeField]
	private Button backButton;
	[SerializeField]
	private GameObject smallImage;
	[SerializeField]
	private BigImagePreview bigImage;

	private Vector2 _smallImageSize;
	
	private void Awake()
	{
		smallImage.GetComponent<Button>().onClick.AddListener(bigImage.Show);
		// Read once, before Show has fitted any image, and reused as the bound for every later
		// image.
		_smallImageSize = smallImage.GetComponent<RectTransform>().rect.size;
	}

	public void Init(Action onBackButtonPressed)
	{
		backButton.onClick.RemoveAllListeners();
		backButton.onClick.AddListener(() => onBackButtonPressed?.Invoke());
	}

	public async UniTask Show(string imageLocalPath)
	{
		if (File.Exists(imageLocalPath) == false)
		{
			Signals.Get<ShowWarningSignal>().Dispatch(new Warning1Config(TextData.Get(423)));
			return;
		}

		var loader = new DefaultMediaLoader();
		var textureResult = await loader.LoadTexture2D(imageLocalPath, global::System.Threading.CancellationToken.None);
		if (textureResult.IsErr(out var exception, out var texture))
		{
			Debug.LogError($"[{nameof(ImagePreview)}] Failed to load texture. Error: {exception}");
			return;
		}

		smallImage.GetComponent<RawImage>().texture = texture;
		PreviewImageHelper.FitImageFrameToTexture(smallImage.GetComponent<RectTransform>(), texture, _smallImageSize);
		bigImage.Prepare(texture);
		root.SetActive(true);
	}

	public void Hide()
	{
		root.SetActive(false);
		// Also closes the enlarged preview, so it cannot stay open once the thumbnail is hidden.
		bigImage.Hide();
	}
}
}
