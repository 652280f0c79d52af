/*
 * Builds one answer row from a content string: SessionView.ExtractContent yields text and media
 * items, and each becomes a text panel, an inline audio button or an open-media button under
 * contentRoot, with their heights summed into the row's preferred height. Init must run first,
 * because it stores the media and audio callbacks that the spawned buttons use and attaches the
 * toggle listeners that set Active. Highlight reads Correct and Active to recolor the row.
 * ShowExplanation reuses the same content builder and adds its height to the row.
 */
using System;
using Core.Books;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace CoreNonVr.FlashCards.Internal
{
    /// <summary>
    /// A single answer option: it builds its content rows, sizes itself, and reports toggle changes
    /// along with whether it is the correct one.
    /// </summary>
    public class FlashCardsAnswer : MonoBehaviour
    {
        [Header("Answer")]
        [SerializeField] private Sprite answerRightIcon;
        [SerializeField] private Sprite answerWrongIcon;
        [SerializeField] private Image toggleBackground;
        [SerializeField] private GameObject toggleGraphics;
        [SerializeField] private Toggle toggle;
        [SerializeField] private LayoutElement layoutElement;

        [Header("Content")]
        [SerializeField] private Transform contentRoot;
        [SerializeField] private DynamicHeightTextPanel textContentPrefab;
        [SerializeField] private Button openMediaContentButtonPrefab;
        [SerializeField] private AudioMediaContentButton audioMediaContentButtonPrefab;
        
        /// <summary>
        /// Added on top of the summed content height in Init; content of 100 gives a
        /// preferredHeight of 185.
        /// </summary>
        private const float RequiredContentPadding = 85f;
        
        private const float ContentSpacing = 20f;
        
        /// <summary>
        /// Media buttons are not measured, so every media item counts this fixed height, whether it
        /// is audio or not.
        /// </summary>
        private const float ButtonHeight = 100f;

        private Func<Media, UniTask> _showMedia;
        
        public bool Correct { get; private set; }
        public bool Active { get; private set; }
        
        private Action _pauseAllAudio;

        /// <summary>
        /// Callers cannot await this method; the toggle group and listeners are attached only after
        /// sizing finishes, so a toggle change before then leaves Active unchanged and does not
        /// call onToggle.
        /// </summary>
        public async UniTaskVoid Init(string answerText, ToggleGroup toggleGroup, bool correct, Action<bool, bool> onToggle, Func<Media, UniTask> onShowMedia, Action pauseAllAudio)
        {
            // Stored before any await, because the buttons spawned by AddContent call these
            // delegates.
            _showMedia = onShowMedia;
            _pauseAllAudio = pauseAllAudio;

            // Height is set only after async content sizing, so the row grows a frame or more
            // after it appears.
            var contentHeight = await AddContent(answerText);
            
            var height = RequiredContentPadding + contentHeight;

            layoutElement.preferredHeight = height;
                
            // Joining the group makes turning this toggle on turn off the others in the same
            // group.
            toggle.group = toggleGroup;
            Correct = correct;
            toggle.onValueChanged.AddListener(active =>
            {
                // Active is stored before onToggle runs, so a handler that reads Active sees the
                // new state.
                Active = active;
                onToggle?.Invoke(active, Correct);
            });
            toggle.onValueChanged.AddListener(ChangeTextColor);
        }

        private void ChangeTextColor(bool selected)
        {
            // Panels are found at call time, so text added later by ShowExplanation is recolored
            // as well.
            var textPanels = contentRoot.GetComponentsInChildren<DynamicHeightTextPanel>();
            
            foreach (var textPanel in textPanels)
            {
                textPanel.ChangeColor(selected ? new Color(0.34509805f, 0.10980392f, 0.5294118f) : new Color(0.09411765f, 0.09411765f, 0.105882354f));
            }
        }

        public void Lock()
        {
            // Only input is blocked; Active and the listeners keep their current state.
            toggle.interactable = false;
        }

        /// <summary>
        /// Correct answers always turn green; a wrong answer turns red only if the user picked it,
        /// and others keep the neutral color.
        /// </summary>
        public void Highlight()
        {
            // Every row starts from the unselected text color, and the branches below override it
            // for the correct answer and for a chosen wrong one.
            ChangeTextColor(false);
            
            if (Correct)
            {
                // The toggle graphics are hidden so that the result sprite on the background
                // shows.
                toggleGraphics.SetActive(false);
                toggleBackground.sprite = answerRightIcon;
                toggleBackground.color = new Color(0.15294118f, 0.68235296f, 0.3764706f);
                var textPanels = contentRoot.GetComponentsInChildren<DynamicHeightTextPanel>();
                foreach (var textComponent in textPanels)
                {
                    textComponent.ChangeColor(new Color(0.15294118f, 0.68235296f, 0.3764706f));
                }
            }
            else if (Active)
            {
                toggleGraphics.SetActive(false);
                toggleBackground.sprite = answerWrongIcon;
                toggleBackground.color = new Color(0.9764706f, 0.32941177f, 0.2901961f);
                var textPanels = contentRoot.GetComponentsInChildren<DynamicHeightTextPanel>();
                foreach (var textComponent in textPanels)
                {
                    textComponent.ChangeColor(new Color(0.9764706f, 0.32941177f, 0.2901961f));
                }
            }
        }

        private async UniTask<float> AddContent(string input, float padding = 0)
        {
            var heightForContent = 0f;

            // Items are handled in order, and each text is awaited before the next is spawned, so
            // the height is known item by item; padding goes only to text panels.
            foreach (var content in SessionView.ExtractContent(input))
            {
                if (content is Text textContent)
                {
                    var spawnedText = Instantiate(textContentPrefab, contentRoot);
                    var height = await spawnedText.SetTextAsync(textContent.Value, padding);
                    heightForContent += ContentSpacing + height;
                }

                if (content is Media media)
                {
                    //Для аудио создаем play/pause прямо в строке
                    if (media.MediaType == Media.Type.Audio)
                    {
                        // Built the same way as the local path in Media.GetFileUpdateConfig, so
                        // the button plays the locally cached file.
                        var audio = UnixPath.Combine(DirectoryPath.FlashCardsMedia, media.FileName);
                        var spawnedMediaButton = Instantiate(audioMediaContentButtonPrefab, contentRoot);
                        spawnedMediaButton.Init(audio, _pauseAllAudio);
                    }
                    //Для остальных создаем кнопку перехода
                    else
                    {
                        var spawnedButton = Instantiate(openMediaContentButtonPrefab, contentRoot);
                        // The lambda captures this media item, and the returned task is not
                        // awaited.
                        spawnedButton.onClick.AddListener(() => _showMedia(media).Forget());
                        
                        var tmp = spawnedButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
                        tmp.text = TextData.Get(media.MediaType == Media.Type.Image ? 585 : 586);
                    }
                    
                    //Озранишиваем кнопку по-любому
                    heightForContent += ContentSpacing + ButtonHeight;
                }
            }

            // Spacing is added before every item, so one spacing is taken off: two 40 px texts
            // give 20+40+20+40-20 = 100. No content gives 0.
            return Math.Max(0, heightForContent - ContentSpacing);
        }

        /// <summary>
        /// Only the correct answer gets an explanation, and its height is added to the current row
        /// height.
        /// </summary>
        public async UniTask ShowExplanation(string explanationText)
        {
            if (!Correct)
            {
                return;
            }
            const float providedSpacing = 53f; //60 - 7
            
            var contentHeight = await AddContent(explanationText, providedSpacing);
            
            // The explanation height is added to the current height, so each call spawns the
            // content again and grows the row once more.
            layoutElement.preferredHeight += contentHeight;
        }

        private void OnDestroy()
        {
            // Clearing the group unregisters this toggle, so the ToggleGroup does not keep a
            // destroyed toggle.
            toggle.group = null;
        }
    }
}
