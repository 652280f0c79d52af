/*
 * Builds a full-screen table of pictures, videos, titles, descriptions and answer buttons, grouped
 * by a string id. Each Generate method creates a row from a prefab, places it in the picture or
 * answers area, and records it in _uiElementGroups under its id. Show and RefreshAndShow activate
 * one group, Hide deactivates every group and runs the close callbacks, and Reset destroys all
 * rows. Clicking an image row or the resize button toggles the answers panel and resizes the
 * picture to half or full width. One shared VideoPlayer renders into a RenderTexture that is
 * rebuilt each time preparation completes, and answer buttons that share a numeric group act as a
 * single choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.Diagnostic.ScenarioUI.Components.General;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Core.Diagnostic.ScenarioUI.Components.FullScreenTable
{
	public class InstrumentalScreenTable : MonoBehaviour
	{
		/// <summary>
		/// Subtracted from the half-screen width while the answers panel is visible, e.g. 800
		/// becomes 750.
		/// </summary>
		private const float ONE_CONTAINER_PADDING = 50f;
		/// <summary>
		/// Subtracted from the full picture width (twice the half width) while the answers panel is
		/// hidden, e.g. 1600 becomes 1560.
		/// </summary>
		private const float TOTAL_PADDINGS_SUM = 40f;
		public enum TableSender { CommandButton, IpadButton }

		/// <summary>
		/// Set by Show and RefreshAndShow; when it is IpadButton, Hide closes the whole window.
		/// </summary>
		[HideInInspector] public TableSender CurrentSender;

		[SerializeField] private GameObject window;
		[SerializeField] private GameObject rowImage;
		[SerializeField] private GameObject rowCheckboxBigButton;
		[SerializeField] private GameObject contentPicture;
		[SerializeField] private GameObject contentAnswers;
		[SerializeField] private ScrollRect scrollRectPicture;
		[SerializeField] private ScrollRect scrollRectAnswers;
		[SerializeField] private GameObject pictureMainPanel;
		[SerializeField] private GameObject answersMainPanel;
		[SerializeField] private TextMeshProUGUI answersTitleText;
		[SerializeField] private GameObject pictureTitleTextPrefab;
		[SerializeField] private GameObject descriptionTextPrefab;
		[SerializeField] private Button resizeButton;
		[SerializeField] private Button sendButton;
		[SerializeField] private Sprite minimizeSprite;
		[SerializeField] private VideoPlayer videoPlayer;
		[SerializeField] private List<GameObject> videoControlsAndPushers;
		/// <summary>
		/// Owned by this component; ResizeVideoPlayer releases and destroys it before creating a
		/// new one.
		/// </summary>
		private RenderTexture _videoTexture;

		/// <summary>
		/// Invoked at the end of every Hide and, unlike OnClose, is not cleared there.
		/// </summary>
		public Action OnCloseSpecial { get; set; }

		/// <summary>
		/// Maps each answer button to the numeric form of its group id, which
		/// UnpressPreviousCheckbox uses to find the button's group.
		/// </summary>
		private readonly Dictionary<CheckBoxBigButton, int> _checkBoxBigButtons = new Dictionary<CheckBoxBigButton, int>();
		/// <summary>
		/// The currently pressed button per numeric group; a missing key means no button in that
		/// group is pressed.
		/// </summary>
		private readonly Dictionary<int, CheckBoxBigButton> _lastPressedBigButton = new Dictionary<int, CheckBoxBigButton>();
		/// <summary>
		/// Every generated row keyed by its string group id; one group can mix titles, images,
		/// videos, descriptions and answer buttons.
		/// </summary>
		private readonly Dictionary<string, List<UiElement>> _uiElementGroups = new Dictionary<string, List<UiElement>>();

		private int _checkBoxGroupIdGenerator;
		private Sprite _defaultMaximizeSprite;
		private ContentSizeFitter _contentSizeFitter;
		/// <summary>
		/// Invoked once in Hide and then set to null, so a callback runs for only one close.
		/// </summary>
		private Action OnClose { get; set; }

		/// <summary>
		/// The resize icon's starting sprite is kept as the maximize sprite that CheckResize and
		/// RefreshAndShow restore. Because of the prepareCompleted subscription, every Prepare call
		/// ends in ResizeVideoPlayer.
		/// </summary>
		private void Awake()
		{
			resizeButton.onClick.AddListener(ReverseCurrentImageSize);
			sendButton.onClick.AddListener(() => Hide());
			_contentSizeFitter = contentPicture.GetComponent<ContentSizeFitter>();
			var buttonObject = resizeButton.transform.GetChild(0);
			var children = buttonObject.GetComponentInChildren<Image>();
			_defaultMaximizeSprite = children.sprite;

			videoPlayer.prepareCompleted += ResizeVideoPlayer;
		}

		/// <summary>
		/// The first enabled RawImage under contentPicture becomes the video surface; if there is
		/// none, the video is not started. Example: a 1920x1080 video in a 910-wide container gives
		/// a proportion of 1.777 and a height of 511.875, so the texture is 910x511 after the cast
		/// and the container is 910x511.875.
		/// </summary>
		private void ResizeVideoPlayer(VideoPlayer vp)
		{
			RawImage currentImage = null;
			var imagesInContentPicture = contentPicture.transform.GetComponentsInChildren<RawImage>();
			foreach (var image in imagesInContentPicture)
			{
				if (image.enabled)
				{
					currentImage = image;
					break;
				}
			}

			if (currentImage == null)
			{
				return;
			}

			var container = currentImage.transform.parent.GetComponent<RectTransform>();

			var proportion = (float)vp.width / (float)vp.height;
			var width = container.rect.size.x;
			var height = width / proportion;

			// A render texture is created at the container size each time preparation completes,
			// replacing the previous target, which is released.
			if (_videoTexture != null)
			{
				_videoTexture.Release();
				Destroy(_videoTexture);
			}

			var tempRenderTexture = _videoTexture = new RenderTexture((int)width, (int)height, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm, UnityEngine.Experimental.Rendering.GraphicsFormat.D16_UNorm);

			vp.targetTexture = tempRenderTexture;
			currentImage.texture = tempRenderTexture;

			container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

			// Play is called only here, so playback starts only after preparation and sizing are
			// done.
			vp.Play();
		}

		/// <summary>
		/// Rows are destroyed and all group and answer state is forgotten, but the window and the
		/// video player are left as they are.
		/// </summary>
		public void Reset()
		{
			_uiElementGroups.Values
				.ForEach(g => g.ForEach(u => u.Destroy()));

			_uiElementGroups.Clear();
			_checkBoxBigButtons.Clear();
			_lastPressedBigButton.Clear();
		}

		/// <summary>
		/// Acts only when an enabled RawImage already has a texture, such as a shown image or a
		/// prepared video. The panel is toggled before CheckResize because CheckResize reads the
		/// panel's new state.
		/// </summary>
		private void ReverseCurrentImageSize()
		{
			var hasImage = false;
			RawImage currentImage = null;

			var imagesInContentPicture = contentPicture.transform.GetComponentsInChildren<RawImage>();
			foreach (var image in imagesInContentPicture)
			{
				if (image.enabled && image.texture != null)
				{
					hasImage = true;
					currentImage = image;
					break;
				}
			}

			if (!hasImage || currentImage == null)
			{
				return;
			}

			answersMainPanel.gameObject.SetActive(!answersMainPanel.gameObject.activeSelf);
			CheckResize(currentImage);
		}

		/// <summary>
		/// Half the screen width divided by the stored zoom, which defaults to 1. Example: a 1920
		/// screen with zoom 1.2 gives 1920 / 1.2 / 2 = 800.
		/// </summary>
		private float CalculatePictureContainerWidth()
		{
			var currentAuditScale = PlayerPrefs.GetFloat("ZOOM", 1);
			return Screen.width / currentAuditScale / 2f;
		}

		public void GenerateTitleText(string text, string id)
		{
			// Placed on pictureMainPanel rather than the scrolled contentPicture. With
			// worldPositionStays false, the given position becomes its local position.
			var newRow = Instantiate(pictureTitleTextPrefab, new Vector3(20f, -140f, 0f), Quaternion.identity);

			var paneltext = newRow.GetComponentInChildren<PanelText>();
			paneltext.SetText(text, true);
			newRow.transform.SetParent(pictureMainPanel.transform, false);

			// In mirror mode the title is flipped on X.
			if (SessionData.Get<bool>(SessionData.Key.MirrorReverseMode))
			{
				newRow.transform.localScale = new Vector3(-1f, 1f, 1f);
			}

			// только для удобства в иерархии сцены
			newRow.name += ": " + text;
			if (!_uiElementGroups.TryGetValue(id, out var group))
			{
				group = new List<UiElement>();
				_uiElementGroups.Add(id, group);
			}
			group.Add(UiElement.ForSimple(newRow.gameObject));
		}

		/// <summary>
		/// The image keeps the aspect ratio of the given width and height. Example: with a half
		/// width of 800, the width is 750; a 1500x1000 image then gets 750 / 1500 * 1000 = 500
		/// height, which is applied to both the RawImage and the row.
		/// </summary>
		public void GenerateImage(Sprite sprite, string idGroup, int width, int height)
		{
			var theWidth = CalculatePictureContainerWidth();

			var newRow = Instantiate(rowImage, new Vector3(0f, 0f, 0), Quaternion.identity);
			newRow.transform.SetParent(contentPicture.transform, false);
			// Moving the row to the first sibling puts it ahead of rows generated earlier.
			newRow.transform.SetAsFirstSibling();

			var currentImage = newRow.GetComponentInChildren<RawImage>();
			currentImage.texture = sprite.texture;
			currentImage.color = Color.white;
			var correctImageWidth = theWidth - ONE_CONTAINER_PADDING;

			var rectTransform = newRow.GetComponentInChildren<RawImage>().gameObject.GetComponent<RectTransform>();
			var correctImageHeight = correctImageWidth / width * height;
			rectTransform.sizeDelta = new Vector2(correctImageWidth, correctImageHeight);
			newRow.GetComponent<RectTransform>().sizeDelta = new Vector2(correctImageWidth, correctImageHeight);

			if (!_uiElementGroups.TryGetValue(idGroup, out var group))
			{
				group = new List<UiElement>();
				_uiElementGroups.Add(idGroup, group);
			}
			group.Add(UiElement.ForSimple(newRow));

			// Clicking the image toggles the answers panel and resizes this image's container.
			newRow.GetComponent<Button>().onClick.AddListener(() =>
			{
				answersMainPanel.SetActive(!answersMainPanel.gameObject.activeSelf);

				CheckResize(currentImage);
			});

			// Restores the answers title that GenerateDescriptionText clears.
			SetAnswersTitleStatus(true);
		}

		/// <summary>
		/// The RawImage gets no texture here; ResizeVideoPlayer assigns the render texture once
		/// preparation completes. The row is stored with its URL so that RefreshAndShow and Hide
		/// can find the video again.
		/// </summary>
		public void GenerateVideo(string videoUrl, string idGroup)
		{
			var newRow = Instantiate(rowImage, new Vector3(0f, 0f, 0), Quaternion.identity);
			newRow.transform.SetParent(contentPicture.transform, false);
			newRow.transform.SetAsFirstSibling();

			var currentImage = newRow.GetComponentInChildren<RawImage>();
			currentImage.color = Color.white;

			if (!_uiElementGroups.TryGetValue(idGroup, out var group))
			{
				group = new List<UiElement>();
				_uiElementGroups.Add(idGroup, group);
			}

			group.Add(UiElement.ForVideo(newRow, videoUrl));

			newRow.GetComponent<Button>().onClick.AddListener(() =>
			{
				answersMainPanel.SetActive(!answersMainPanel.gameObject.activeSelf);
				CheckResize(currentImage);
			});

			SetAnswersTitleStatus(true);

			videoPlayer.url = videoUrl;
			videoControlsAndPushers.ForEach(p => p.SetActive(true));
			videoPlayer.Prepare();
		}

		/// <summary>
		/// With the panel visible the width is half minus 50; with it hidden, the width is full
		/// minus 40. Example: with a half width of 800 and the panel hidden, the width is 1560, and
		/// a 1280x720 texture gets 1560 / 1280 * 720 = 877.5 height. The icon shows maximize while
		/// the panel is visible and minimize while it is hidden.
		/// </summary>
		private void CheckResize(RawImage imageObject)
		{
			var theWidth = CalculatePictureContainerWidth();

			var correctImageWidth = answersMainPanel.activeSelf
				? theWidth - ONE_CONTAINER_PADDING
				: theWidth * 2f - TOTAL_PADDINGS_SUM;

			// mainTexture covers both image textures and the video render texture.
			var imageTextureHeight = imageObject.GetComponent<RawImage>().mainTexture.height;
			var imageTextureWidth = imageObject.GetComponent<RawImage>().mainTexture.width;
			var correctImageHeight = correctImageWidth / imageTextureWidth * imageTextureHeight;

			imageObject.transform.parent.GetComponent<RectTransform>().sizeDelta
				= new Vector2(correctImageWidth, correctImageHeight);

			var buttonObject = resizeButton.transform.GetChild(0);

			Sprite sprite;

			if (answersMainPanel.activeSelf)
			{
				sprite = _defaultMaximizeSprite;
			}
			else
			{
				sprite = minimizeSprite;
			}
			var children = buttonObject.GetComponent<Image>();
			children.sprite = sprite;
		}

		public void GenerateDescriptionText(string text, string id)
		{
			// Adding a description clears the answers title text.
			SetAnswersTitleStatus(false);

			var newRow = Instantiate(descriptionTextPrefab, new Vector3(0f, -220f, 0f), Quaternion.identity);

			var paneltext = newRow.GetComponentInChildren<PanelText>();
			paneltext.SetText(text, false);
			newRow.transform.SetParent(contentPicture.transform, false);
			newRow.transform.SetAsFirstSibling();

			// только для удобства в иерархии сцены
			newRow.name += ": " + text;
			if (!_uiElementGroups.TryGetValue(id, out var group))
			{
				group = new List<UiElement>();
				_uiElementGroups.Add(id, group);
			}
			group.Add(UiElement.ForSimple(newRow.gameObject));
		}

		/// <summary>
		/// idGroup must parse as an int, or int.Parse throws before anything is created. The button
		/// starts unchecked and cannot uncheck itself, so each press goes through
		/// UnpressPreviousCheckbox.
		/// </summary>
		public CheckBoxBigButton GenerateCheckBigButton(string text, string idGroup)
		{
			var idGroupAsInt = int.Parse(idGroup);
			var newRow = Instantiate(rowCheckboxBigButton, new Vector3(0f, 0f, 0), Quaternion.identity);

			var checkBoxButton = newRow.GetComponent<CheckBoxBigButton>();
			checkBoxButton.SetText(text);
			checkBoxButton.SetUnchecked(true);
			checkBoxButton.IsCanBeUnchecked = false;
			checkBoxButton.OnPress += () => { UnpressPreviousCheckbox(checkBoxButton, false); };

			_checkBoxBigButtons.Add(checkBoxButton, idGroupAsInt);

			newRow.transform.SetParent(contentAnswers.transform, false);
			newRow.transform.SetAsFirstSibling();

			// только для удобства в иерархии сцены
			newRow.name += $": {idGroupAsInt} | {text}";
			if (!_uiElementGroups.TryGetValue(idGroup, out var group))
			{
				group = new List<UiElement>();
				_uiElementGroups.Add(idGroup, group);
			}
			group.Add(UiElement.ForSimple(newRow));

			return checkBoxButton;
		}

		/// <summary>
		/// All groups are hidden first, then only idGroup is shown; an unknown id leaves just the
		/// empty window. Scroll position 1 is the top. When hasAnswers is false, the answers panel
		/// and title are cleared and the send button is shown in their place.
		/// </summary>
		public void RefreshAndShow(string idGroup, bool hasAnswers, TableSender sender)
		{
			CurrentSender = sender;

			_uiElementGroups.Values
				.ForEach(g => g.ForEach(u => u.SetActive(false)));

			var group = _uiElementGroups.GetValueOrDefault(idGroup, new List<UiElement>());
			group.ForEach(u => u.SetActive(true));

			scrollRectAnswers.verticalNormalizedPosition = 1f;
			scrollRectPicture.verticalNormalizedPosition = 1f;
			SetAnswersPanelStatus(true);
			SetAnswersTitleStatus(true);

			if (!hasAnswers)
			{
				SetAnswersPanelStatus(false);
				SetAnswersTitleStatus(false);
			}

			var buttonObject = resizeButton.transform.GetChild(0);
			var children = buttonObject.GetComponentInChildren<Image>();
			children.sprite = _defaultMaximizeSprite;

			resizeButton.gameObject.SetActive(hasAnswers);

			window.SetActive(true);

			// Only the first element that has a URL is used; preparing it again leads to
			// ResizeVideoPlayer and playback.
			if (!(group.FirstOrDefault(u => !u.VideoUrl.IsNone())?.VideoUrl ?? Opt<string>.None()).IsSome(out var url))
			{
				return;
			}

			videoPlayer.url = url;
			videoControlsAndPushers.ForEach(p => p.SetActive(true));
			videoPlayer.Prepare();
		}

		/// <summary>
		/// Video stops only if some active element has a URL. The window stays open unless
		/// hideMainWindow is true, but it always closes when it was opened from IpadButton.
		/// Callbacks run after all rows are deactivated.
		/// </summary>
		public void Hide(bool hideMainWindow = false)
		{
			if (_uiElementGroups.Values.Any(g => g.Any(u => u.IsActive() && u.VideoUrl.IsSome(out _))))
			{
				videoPlayer.Stop();
				videoControlsAndPushers.ForEach(p => p.SetActive(false));
			}
			_uiElementGroups.Values
				.ForEach(g => g.ForEach(u => u.SetActive(false)));

			window.SetActive(!hideMainWindow);

			if (CurrentSender == TableSender.IpadButton) // Если это окно было вызвано из Ipad,
			{
				window.SetActive(false);
			}

			OnClose?.Invoke();
			OnClose = null;
			OnCloseSpecial?.Invoke();
		}

		/// <summary>
		/// Unlike RefreshAndShow, this neither hides other groups nor touches the title, the send
		/// button or the video; it only activates the group and sets panel visibility.
		/// </summary>
		public void Show(string idGroup, bool hasAnswers, TableSender sender)
		{
			CurrentSender = sender;

			var group = _uiElementGroups.GetValueOrDefault(idGroup, new List<UiElement>());
			group.ForEach(u => u.SetActive(true));

			scrollRectAnswers.verticalNormalizedPosition = 1f;
			scrollRectPicture.verticalNormalizedPosition = 1f;

			answersMainPanel.SetActive(hasAnswers);
			resizeButton.gameObject.SetActive(hasAnswers);
			RecalculateContentSize().Forget();

			window.SetActive(true);
		}

		/// <summary>
		/// Disabling the fitter for one frame and then enabling it again makes it recompute the
		/// size after rows were activated. The call is fire-and-forget through Forget.
		/// </summary>
		private async UniTask RecalculateContentSize()
		{
			_contentSizeFitter.enabled = false;
			await UniTask.Yield();
			_contentSizeFitter.enabled = true;
		}

		/// <summary>
		/// The answers panel and the send button are shown alternately, never together.
		/// </summary>
		public void SetAnswersPanelStatus(bool status)
		{
			answersMainPanel.gameObject.SetActive(status);
			sendButton.gameObject.SetActive(!status);
		}

		private void SetAnswersTitleStatus(bool withText)
		{
			answersTitleText.text = withText ? TextData.Get(422) : string.Empty;
		}

		/// <summary>
		/// Makes the buttons act as single choice within a numeric group. Example for group 3:
		/// pressing A records A. Pressing B then records B and unchecks A. Pressing B again removes
		/// the record and unchecks B, because the only caller passes false.
		/// </summary>
		private void UnpressPreviousCheckbox(CheckBoxBigButton checkBoxButton, bool dontUncheckSameButton)
		{
			var idGroupAsInt = _checkBoxBigButtons[checkBoxButton];
			if (_lastPressedBigButton.ContainsKey(idGroupAsInt))
			{
				var currentLastPressed = _lastPressedBigButton[idGroupAsInt];

				if (currentLastPressed == checkBoxButton) // Если нажат на кнопку которая уже была нажата
				{
					if (dontUncheckSameButton)
					{
						return;
					}
					_lastPressedBigButton.Remove(idGroupAsInt);
				}
				else
				{
					_lastPressedBigButton[idGroupAsInt] = checkBoxButton;
				}

				currentLastPressed.SetUnchecked(true);
				return;
			}

			_lastPressedBigButton.Add(idGroupAsInt, checkBoxButton);
		}

		/// <summary>
		/// Wraps a row's game object with an optional video URL; each method checks the object with
		/// Unity's null comparison, so rows that were already destroyed are skipped.
		/// </summary>
		public class UiElement
		{
			public GameObject Go { get; }
			public Opt<string> VideoUrl { get; }

			private UiElement(GameObject go, Opt<string> videoUrl)
			{
				Go = go;
				VideoUrl = videoUrl;
			}

			public static UiElement ForSimple(GameObject gameObject) => new UiElement(gameObject, Opt<string>.None());
			public static UiElement ForVideo(GameObject gameObject, string videoUrl) => new UiElement(gameObject, videoUrl);


			public void Destroy()
			{
				if (Go == null)
				{
					return;
				}

				UnityEngine.Object.Destroy(Go);
			}

			public void SetActive(bool enabled)
			{
				if (Go == null)
				{
					return;
				}
				Go.SetActive(enabled);
			}

			public bool IsActive() => Go != null && Go.activeSelf;
		}
	}
}
