/*
 * Mirrors an AnswerModel as a selectable answer row: a click flips a local flag, pushes it to the
 * model with Toggle, and shows or hides the highlight frame. The row also listens to the model's
 * OnToggled but acts only on a switch to false, so another source can clear the highlight but not
 * set it. Init has to run before OnDestroy, which unsubscribes from the model.
 */
using Core.Physiology.Internal.Models.Questions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal
{
    public class AnswerButton : MonoBehaviour
    {
        private const float PreferredHeightAdjustment = 40f;

        [SerializeField] private TextMeshProUGUI titleLabelTMP;
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private GameObject activeFrame;
        [SerializeField] private Button button;

        /// <summary>
        /// Gives outside code direct access to the underlying Button.
        /// </summary>
        public Button ButtonReferenceForMultiplayer => button;

        private bool _active;
        private AnswerModel _answer;

        public void Init(AnswerModel answer)
        {
            titleLabelTMP.text = answer.Title;

            _answer = answer;
            _answer.OnToggled += OnToggle;
            _active = _answer.Selected;

            activeFrame.SetActive(_active);
        }

        private void OnToggle(bool on)
        {
            if (on == true)
            {
                return;
            }

            _active = false;
            activeFrame.SetActive(_active);
        }

        private void OnEnable()
        {
            // Height is the title's measured text height plus a fixed margin, taken each time the
            // object is enabled.
            layoutElement.preferredHeight = titleLabelTMP.GetPreferredValues().y + PreferredHeightAdjustment;
        }

        private void Awake()
        {
            button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            _active = !_active;

            _answer?.Toggle(_active);

            activeFrame.SetActive(_active);
        }

        private void OnDestroy()
        {
            button.onClick.RemoveAllListeners();

            _answer.OnToggled -= OnToggle;
        }

        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable;
        }
    }
}
