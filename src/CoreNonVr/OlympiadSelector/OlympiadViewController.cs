/*
 * Runs the olympiad panel of the main menu. On Start it registers as a main-menu module; the
 * open-registration signal shows the form and asks the menu to show this module; Submit validates
 * the e-mail and finds the olympiad whose passcode matches before passing both to the olympiad
 * system. State changes come by OlympiadStateChangedSignal and open cases by the system's
 * AvailableScenariosChanged event, and each is kept in a public property and written to a text
 * field. Listeners added in Awake are removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Olympiad;
using Core.PF.TitleData;
using Core.Signals;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CoreNonVr.OlympiadSelector
{
    /// <summary>
    /// The olympiad module of the main menu: registration with e-mail and the olympiad's passcode,
    /// then the olympiad's state and the cases still open to the participant.
    /// </summary>
    public class OlympiadViewController : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private Sprite mainMenuIcon;
        [SerializeField] private GameObject registrationRoot;
        [SerializeField] private TMP_InputField emailInput;
        [SerializeField] private TMP_InputField passcodeInput;
        [SerializeField] private Button submitButton;
        [SerializeField] private TextMeshProUGUI statusText;
        [SerializeField] private TextMeshProUGUI scenariosText;

        [Inject] private OlympiadSystem _olympiadSystem;
        [Inject] private PlayfabTitleData _titleData;

        /// <summary>
        /// Kept so OnDestroy removes listeners from the same signal objects they were added to.
        /// </summary>
        private OlympiadOpenRegistrationSignal _openRegistrationSignal;
        private OlympiadStateChangedSignal _stateChangedSignal;

        /// <summary>
        /// Disabled until the first state signal arrives.
        /// </summary>
        public OlympiadStateChangedSignal.Status Status { get; private set; } = OlympiadStateChangedSignal.Status.Disabled;
        /// <summary>
        /// Never null: it starts empty and a null list from the event is replaced with an empty
        /// one.
        /// </summary>
        public IReadOnlyList<string> AvailableScenarios { get; private set; } = new List<string>();

        private void Awake()
        {
            submitButton.onClick.AddListener(Submit);
            Signals.Get(out _openRegistrationSignal);
            _openRegistrationSignal.AddListener(OpenRegistration);
            Signals.Get(out _stateChangedSignal);
            _stateChangedSignal.AddListener(OnStateChanged);
            _olympiadSystem.Events.AvailableScenariosChanged += OnAvailableScenariosChanged;
            // Hidden until the main menu calls SetActivePanel.
            root.SetActive(false);
        }

        private void Start()
        {
            // The menu receives SetActivePanel as the callback that shows and hides this panel,
            // plus the root transform.
            Signals.Get<MainMenuAddModuleSignal>().Dispatch(new MainMenuAddModuleSignal.Config(
                MainMenuModuleId.Olympiad, mainMenuIcon, SetActivePanel, root.transform, -1));
        }

        private void OnDestroy()
        {
            _openRegistrationSignal?.RemoveListener(OpenRegistration);
            _stateChangedSignal?.RemoveListener(OnStateChanged);
            if (_olympiadSystem != null) _olympiadSystem.Events.AvailableScenariosChanged -= OnAvailableScenariosChanged;
        }

        public void SetActivePanel(bool active) => root.SetActive(active);

        private void OpenRegistration()
        {
            registrationRoot.SetActive(true);
            // Clears a message left from an earlier attempt.
            statusText.text = string.Empty;
            MainMenuShowModuleSignal.Send(MainMenuModuleId.Olympiad);
        }

        /// <summary>The passcode picks the olympiad; a wrong one or an invalid e-mail registers nothing.</summary>
        private void Submit()
        {
            var email = emailInput.text?.Trim();
            var passcode = passcodeInput.text?.Trim();
            // The e-mail is checked first, so a bad e-mail is reported even when the passcode is
            // also wrong.
            if (!Core.EmailValidator.EmailValidator.EmailIsValid(email))
            {
                statusText.text = Text("OlympiadInvalidEmail", "Enter a valid e-mail.");
                return;
            }

            // Exact, case-sensitive match on the trimmed input: " ABC " matches "ABC" but not
            // "abc". Olympiads without a passcode never match, so an empty input fails, and a null
            // list also gives the wrong-passcode message.
            var olympiad = _titleData.Olympiads?.FirstOrDefault(o => !string.IsNullOrEmpty(o.Passcode) && o.Passcode == passcode);
            if (olympiad == null)
            {
                statusText.text = Text("OlympiadWrongPasscode", "Wrong passcode.");
                return;
            }

            registrationRoot.SetActive(false);
            _olympiadSystem.Events.InvokeRegistrationSubmit(email, olympiad);
        }

        private void OnStateChanged(OlympiadStateChangedSignal.Status status)
        {
            Status = status;
            // The form stays open only if it already was and the status is Disabled; any other
            // status closes it, and this never opens it.
            registrationRoot.SetActive(status == OlympiadStateChangedSignal.Status.Disabled && registrationRoot.activeSelf);
            // The status text is the enum value's name.
            statusText.text = status.ToString();
        }

        private void OnAvailableScenariosChanged(List<string> scenarios)
        {
            AvailableScenarios = scenarios ?? new List<string>();
            scenariosText.text = string.Join("\n", AvailableScenarios);
        }

        private static string Text(string key, string fallback)
        {
            // An empty or null localized text falls back to the default the caller passes.
            var text = TextData.Get(key);
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }
}
