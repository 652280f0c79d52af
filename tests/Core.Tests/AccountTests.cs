using System.IO;
using Core.PF;
using Core.Profile;
using Core.Warning;
using UnityEngine;
using Xunit;

namespace Core.Tests
{
    // The account forms of the desktop profile panel that the installers create, against the backend
    // stand-in: a user registers, signs out, signs in again and deletes the account, which then can't sign in.
    [Collection(PlayerLoop.Name)]
    public class AccountTests
    {
        private static void Confirm(WarningView warning)
        {
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf));
            PlayerLoop.Click(warning.warningButton1.btn);
        }

        [Fact]
        public void RegisteredAccountSignsOutAndInAndOnceDeletedCannotSignIn()
        {
            // The interface text that the sign-in form shows for an unknown account (40).
            using var start = new DesktopStart(withBackend: true, prepare: data => Content.Store(data,
                "CallarixBase/Common/catalog/translated/Interface/en.json",
                @"{""Items"":[{""id"":40,""name"":""No account has this e-mail""}]}"));
            var playfab = start.Container.Resolve<PlayfabService>();
            var profile = start.Container.Resolve<ProfileController>();
            var panel = profile.GetComponent<ProfileView>();
            var form = profile.GetComponent<AccountView>();
            var warning = Object.FindObjectOfType<WarningView>();
            Assert.True(playfab.AuthData.IsAnonymous);

            Register(panel, form);
            Assert.True(PlayerLoop.RunUntil(() => playfab.AuthData is { IsAnonymous: false }));
            var account = playfab.AuthData.PlayFabId;
            Assert.Equal("trainee", playfab.UserName);
            Assert.False(form.registerRoot.activeSelf);
            Assert.True(panel.logoutButton.gameObject.activeSelf);

            PlayerLoop.Click(panel.logoutButton);
            Confirm(warning);
            Assert.True(PlayerLoop.RunUntil(() => playfab.AuthData is { IsAnonymous: true }));
            Assert.True(panel.loginButton.gameObject.activeSelf);

            PlayerLoop.Click(panel.loginButton);
            form.emailLoginInput.text = "trainee@example.org";
            form.passwordLoginInput.text = "secret1";
            PlayerLoop.Click(form.loginSubmit);
            Assert.True(PlayerLoop.RunUntil(() => playfab.AuthData is { IsAnonymous: false }));
            Assert.Equal(account, playfab.AuthData.PlayFabId);

            PlayerLoop.Click(panel.deleteButton);
            Confirm(warning);
            Assert.True(PlayerLoop.RunUntil(() => playfab.AuthData is { IsAnonymous: true }));
            Assert.False(File.Exists(Path.Combine(start.Backend.Data, "accounts", account + ".json")));

            PlayerLoop.Click(panel.loginButton);
            form.emailLoginInput.text = "trainee@example.org";
            form.passwordLoginInput.text = "secret1";
            PlayerLoop.Click(form.loginSubmit);
            Assert.True(PlayerLoop.RunUntil(() => warning.canvas.activeSelf));
            Assert.Equal("No account has this e-mail", warning.warningText.text);
            Assert.True(playfab.AuthData.IsAnonymous);
            Assert.True(form.loginRoot.activeSelf);
        }

        // The user opens the register form from the profile panel, fills it in and sends it.
        private static void Register(ProfileView panel, AccountView form)
        {
            PlayerLoop.Click(panel.registerButton);
            Assert.True(form.registerRoot.activeSelf);
            form.usernameRegisterInput.text = "trainee";
            form.emailRegisterInput.text = "trainee@example.org";
            form.passwordRegisterInput.text = "secret1";
            form.repeatPasswordRegisterInput.text = "secret1";
            PlayerLoop.Click(form.registerSubmit);
        }

        // The anonymous account that the start registers signs in with a secret kept on the device, not with
        // its ID, which other players may learn: the ID as the password is refused, and signing out of a
        // registered account still returns to the anonymous one.
        [Fact]
        public void AnonymousAccountDoesNotTakeItsIdAsPassword()
        {
            using var start = new DesktopStart(withBackend: true);
            var playfab = start.Container.Resolve<PlayfabService>();
            var profile = start.Container.Resolve<ProfileController>();
            var panel = profile.GetComponent<ProfileView>();
            var form = profile.GetComponent<AccountView>();
            var warning = Object.FindObjectOfType<WarningView>();
            var anonymous = playfab.AuthData.PlayFabId;

            PlayerLoop.Click(panel.loginButton);
            form.emailLoginInput.text = anonymous;
            form.passwordLoginInput.text = anonymous;
            PlayerLoop.Click(form.loginSubmit);
            Confirm(warning);

            Register(panel, form);
            Assert.True(PlayerLoop.RunUntil(() => playfab.AuthData is { IsAnonymous: false }));
            PlayerLoop.Click(panel.logoutButton);
            Confirm(warning);
            Assert.True(PlayerLoop.RunUntil(() => playfab.AuthData is { IsAnonymous: true }));
            Assert.Equal(anonymous, playfab.AuthData.PlayFabId);
        }
    }
}
