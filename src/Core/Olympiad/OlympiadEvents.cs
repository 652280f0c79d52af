/*
 * Acts as the hub through which the Olympiad classes talk. OlympiadSystem raises init,
 * registration and state-manager requests here, and OlympiadStateManager and other listeners
 * subscribe to the matching events. Each Invoke method raises one event and does nothing when
 * nobody is subscribed. The profile button toggle is the exception: it goes out as a global Supyrb
 * signal, not as an event of this object.
 */
using System.Collections.Generic;
using Core.PF.TitleData;
using Core.Signals;
using Supyrb;

namespace Core.Olympiad
{
    public class OlympiadEvents
    {
        /// <summary>
        /// Raised with the entered email and the chosen Olympiad; OlympiadSystem answers it by
        /// storing new local user info.
        /// </summary>
        public event System.Action<string, OlympiadInfo> RegistrationSubmited;
        public event System.Action<InitReason> OlympiadSystemInit;
        public event System.Action<List<string>> AvailableScenariosChanged;
        public event System.Action<OlympiadUserInfo> UserInfoChanged;
        public event System.Action<string> EmailChanged;
        public event System.Action DetachMainPanelRequired;
        public event System.Action StateManagerSyncRequired;
        public event System.Action StateManagerDisableRequired;
        public event System.Action<OlympiadInfo> StateManagerResetRequired;

        public void InvokeStateManagerDisable()
        {
            StateManagerDisableRequired?.Invoke();
        }

        public void InvokeStateManagerSync()
        {
            StateManagerSyncRequired?.Invoke();
        }

        public void InvokeDetachMainPanel()
        {
            DetachMainPanelRequired?.Invoke();
        }

        public void InvokeEmailChange(string email)
        {
            EmailChanged?.Invoke(email);
        }

        public void InvokeUserInfoChange(OlympiadUserInfo userInfo)
        {
            UserInfoChanged?.Invoke(userInfo);
        }

        public void InvokeAvailableScenariosChange(List<string> scenarios)
        {
            // Null is swapped for an empty list, so subscribers can always enumerate the argument.
            scenarios ??= new List<string>();
            AvailableScenariosChanged?.Invoke(scenarios);
        }

        public void InvokeStateManagerReset(OlympiadInfo olympiadInfo)
        {
            StateManagerResetRequired?.Invoke(olympiadInfo);
        }

        public void InvokeOlympiadSystemInit(InitReason reason)
        {
            OlympiadSystemInit?.Invoke(reason);
        }

        public void InvokeRegistrationSubmit(string email, OlympiadInfo info)
        {
            RegistrationSubmited?.Invoke(email, info);
        }

        public void InvokeProfileOlympiadButtonToggle(bool toggled)
        {
            // Listeners must subscribe to ProfileToggleOlympiadButtonSignal, since no event of
            // this class carries this toggle.
            Supyrb.Signals.Get<ProfileToggleOlympiadButtonSignal>().Dispatch(toggled);
        }
    }
}
