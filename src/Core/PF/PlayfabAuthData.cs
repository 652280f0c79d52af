/*
 * Turns a PlayFab login result into a session record and remembers the most recent PlayFab id in
 * PlayerPrefs. InitFrom reads the login payload and treats the account as anonymous when its
 * username equals its PlayFab id, ignoring case. It stores the id and raises a signal when the id
 * differs from the saved one. Any failure while reading the payload is returned as an error
 * result. Display name and email can be changed on the instance afterwards.
 */
using Core.Common;
using Core.Signals;
using PlayFab;
using PlayFab.ClientModels;
using Supyrb;
using UnityEngine;

namespace Core.PF
{
    public class PlayfabAuthData
    {
        public const string AnonPlayfabIdPpKey = "ANON_USER_PLAYFAB_ID";

        private const string LastLoggedInPlayfabIdPpKey = "LAST_USER_PLAYFAB_ID";
        
        public bool IsAnonymous { get; private set; }

        public string UserName { get; private set; }

        public string DisplayName { get; private set; }

        public string EntityId { get; private set; }

        public string EntityType { get; private set; }

        public string SessionTicket { get; private set; }

        public string UserEmail { get; private set; }

        public string PlayFabId { get; private set; }

        private PlayfabAuthData() { }

        /// <summary>
        /// A missing payload section throws, for example a null AccountInfo or PrivateInfo, and the
        /// catch turns it into an InvalidInputFields error carrying the exception text.
        /// </summary>
        public static Res<PlayfabAuthData, PlayFabError> InitFrom(LoginResult inResult)
        {
            try
            {
                // For example, id "ABC123" and username "abc123" count as anonymous, so UserName
                // stays null.
                var isLoggedInAnon = string.Equals(
                    inResult.PlayFabId.ToLower(), 
                    inResult.InfoResultPayload.AccountInfo.Username.ToLower());
                
                // This runs before the record is built, so the id is saved and the signal fires
                // even if a later field read throws.
                UpdateLastLoggedInId(inResult.PlayFabId);

                var data = new PlayfabAuthData
                {
                    IsAnonymous = isLoggedInAnon,
                    UserName = isLoggedInAnon ? null : inResult.InfoResultPayload.AccountInfo.Username,
                    DisplayName = inResult.InfoResultPayload.PlayerProfile?.DisplayName,
                    EntityId = inResult.EntityToken.Entity.Id,
                    EntityType = inResult.EntityToken.Entity.Type,
                    SessionTicket = inResult.SessionTicket,
                    UserEmail = inResult.InfoResultPayload.AccountInfo.PrivateInfo.Email,
                    PlayFabId = inResult.PlayFabId,
                };

                return data;
            }
            catch (System.Exception ex)
            {
                return new PlayFabError
                {
                    Error = PlayFabErrorCode.InvalidInputFields,
                    ErrorMessage = ex.ToString()
                };
            }
        }
        
        private static void UpdateLastLoggedInId(string playfabId)
        {
            var hadPreviousLoggedId = PlayerPrefs.HasKey(LastLoggedInPlayfabIdPpKey);
            var isSameAsPreviousLoggedId = PlayerPrefs.GetString(LastLoggedInPlayfabIdPpKey, "") == playfabId;
            // The write and the dispatch are skipped only for a repeat login with the saved id;
            // when no id is saved yet, both always happen.
            if (hadPreviousLoggedId && isSameAsPreviousLoggedId) return;
            
            PlayerPrefs.SetString(LastLoggedInPlayfabIdPpKey, playfabId);
            PlayerPrefs.Save();
            Supyrb.Signals.Get<PlayfabIdChangedSignal>().Dispatch(playfabId);
        }

        public static string GetLastLoggedInId() => PlayerPrefs.GetString(LastLoggedInPlayfabIdPpKey, string.Empty);

        /// <summary>
        /// None is returned only when the key is absent; a stored empty string still yields a
        /// value.
        /// </summary>
        public static Opt<string> GetAnonId()
            => PlayerPrefs.HasKey(AnonPlayfabIdPpKey) 
                ? PlayerPrefs.GetString(AnonPlayfabIdPpKey, "") 
                : Opt<string>.None();

        public void UpdateDisplayName(string newDisplayName)
        {
            DisplayName = newDisplayName;
        }

        public void UpdateEmail(string newEmail)
        {
            UserEmail = newEmail;
        }
    }
}
