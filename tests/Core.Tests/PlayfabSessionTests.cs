using System;
using Core.PF;
using Xunit;

namespace Core.Tests
{
    // The sign-in service against the local backend, wired as the core installer wires it.
    [Collection(PlayerLoop.Name)]
    public class PlayfabSessionTests : IDisposable
    {
        private readonly PlayfabService _service;

        public PlayfabSessionTests()
        {
            _service = LocalSession.Container("session").Resolve<PlayfabService>();

            PlayerLoop.Await(_service.BootstrapAsync());
            Assert.True(_service.AuthData.IsAnonymous);
            Assert.True(PlayerLoop.Await(_service.Register("trainee", "trainee@example.org", "secret1", "secret1")).IsOk());
        }

        public void Dispose()
        {
            _service.Dispose();
        }

        [Fact]
        public void RegisteredUserKeepsDataAcrossLogoutAndLogin()
        {
            Assert.Equal("trainee", _service.UserName);
            Assert.True(PlayerLoop.Await(_service.SetUserData("progress", "case-7")).IsOk());

            Assert.True(PlayerLoop.Await(_service.Logout()).IsOk());
            Assert.True(_service.AuthData.IsAnonymous);
            Assert.True(PlayerLoop.Await(_service.GetUserData("progress")).IsOk(out var anonymous));
            Assert.True(anonymous.IsNone());

            Assert.True(PlayerLoop.Await(_service.Login("trainee@example.org", "secret1")).IsOk());
            Assert.True(PlayerLoop.Await(_service.GetUserData("progress")).IsOk(out var kept));
            Assert.True(kept.IsSome(out var value));
            Assert.Equal("case-7", value);
        }
    }
}
