using System;
using System.Linq;
using System.Net.Http;
using Backend;
using Game.Tests.Foundation;
using Host;
using Source.Core.Caches;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Game.UI.Menus;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// What the login starts in the running program, as the host starts it and a guest logs in:
    /// real-time notifications through the notification stand-in (friends, a clan joined and left), the
    /// player's id in the log, and the deep link receiver.
    /// </summary>
    [Collection("Engine")]
    public sealed class ServicesSessionTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly GameHost _host;

        public ServicesSessionTests()
        {
            // A fresh host per test, on a free port, logged in as a guest.
            _host = new GameHost(new HostOptions { Guest = true, MaxFrames = 3000, DataFolder = _engine.DataFolder, Port = BootTests.FreePort() });
            Assert.True(_host.Run(() => _host.LoadedScenes.Contains("Menus")), "the Menus scene was not reached: " + _host.BootDescription);
        }

        public void Dispose()
        {
            _host.Dispose();
            _engine.Dispose();
        }

        [Fact]
        public void AFriendRequestOfASecondPlayerReachesTheInboxThroughTheNotificationServer()
        {
            var remoteCache = ProjectContext.ProjectContainer.Get<RemoteCache>();
            int me = ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.UserID;
            BackendUser other;
            // The store is changed only under its lock while the backend is running.
            lock (_host.Backend.Store.Lock)
            {
                // A new device id on every run gives a player no earlier test has touched.
                other = _host.Backend.Store.CreateUser("device-" + Guid.NewGuid().ToString("N"), null, null);
            }

            // The second player's client sends the request to the backend.
            Post(other, "/api/friend/" + me + "/add");

            // Matched on both type and sender, so an unrelated inbox message cannot pass.
            Assert.True(_host.Run(() => remoteCache.GetInbox().Any(m => m.Type == "friend-request-received" && m.Profile.UserID == other.UserID)), "the request did not reach the inbox");
        }

        /// <summary>A request of a player's client to the backend, sent with their sign-in.</summary>
        private void Post(BackendUser user, string path)
        {
            using (var http = new HttpClient())
            {
                // The backend reads the sender from the auth object: the user's id and their
                // token.
                string body = "{\"auth\":{\"user_id\":" + user.UserID + ",\"user_token\":\"" + user.Token + "\"}}";
                // The path is the failure message, telling which request was refused.
                Assert.True(http.PostAsync(_host.Backend.URL + path, new StringContent(body)).Result.IsSuccessStatusCode, path);
            }
        }

        [Fact]
        public void AFriendshipTheSecondPlayerAcceptsAndLaterRemovesFollowsInTheFriendList()
        {
            var remoteCache = ProjectContext.ProjectContainer.Get<RemoteCache>();
            BackendUser me, other;
            lock (_host.Backend.Store.Lock)
            {
                // The logged-in player's backend record, looked up by the id in the cache, so
                // requests can be sent in their name.
                me = _host.Backend.Store.Users[ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.UserID];
                other = _host.Backend.Store.CreateUser("device-" + Guid.NewGuid().ToString("N"), null, null);
            }

            Post(me, "/api/friend/" + other.UserID + "/add");
            // The friendship exists only once the second player accepts. Only then does the cache
            // show it.
            Post(other, "/api/friend/" + me.UserID + "/request/accept");
            Assert.True(_host.Run(() => remoteCache.IsFriend(other.UserID)), "the accepted request did not arrive");

            // The removal comes as its own kind of payload (no inbox message).
            Post(other, "/api/friend/" + me.UserID + "/remove");
            Assert.True(_host.Run(() => !remoteCache.IsFriend(other.UserID)), "the removal did not arrive");
        }

        [Fact]
        public void JoiningTheClanOfASecondPlayerPutsItsIDInThePlayersCacheAndLeavingItClearsIt()
        {
            var playerCache = ProjectContext.ProjectContainer.Get<IPlayerCache>();
            BackendUser other;
            lock (_host.Backend.Store.Lock)
            {
                other = _host.Backend.Store.CreateUser("device-" + Guid.NewGuid().ToString("N"), null, null);
            }
            Post(other, "/api/clan/create");
            int clanID;
            lock (_host.Backend.Store.Lock)
            {
                // The clan id is set on the creator's profile by the create request.
                clanID = (int)other.Profile["clan_id"];
            }

            // The clan's notification of its new member brings the clan to the player's cache.
            Response joined = null;
            ProjectContext.ProjectContainer.Get<IClientAPIService>().JoinClan(clanID, response => joined = response);
            // Success is read only after Run returns true, so the answer is set by then.
            Assert.True(_host.Run(() => joined != null) && joined.Success, "the clan was not joined");
            Assert.True(_host.Run(() => playerCache.UserData.Profile.ClanID == clanID), "the clan is not in the player's cache");

            // Leaving it: the clan's notification of the member who left clears the player's clan.
            Response left = null;
            ProjectContext.ProjectContainer.Get<RemoteCache>().LeaveClan(response => left = response);
            // After leaving, the player's cache holds a ClanID of 0.
            Assert.True(_host.Run(() => left != null && playerCache.UserData.Profile.ClanID == 0), "the clan was not left");
        }

        [Fact]
        public void LogLinesAfterTheLoginCarryThePlayersID()
        {
            int me = ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.UserID;
            string line = null;
            // Keeps only the last message, so the line is the one this Log call produced.
            Application.logMessageReceived += (message, stack, type) => line = message;

            ProjectContext.ProjectContainer.Get<ISBMLog>().Log("after the login");

            // The player's id prefixes the message, followed by a space.
            Assert.Equal(me + " after the login", line);
        }

        [Fact]
        public void TheProgramsOneDeepLinkControllerMakesAPlatformLinkThePendingScreen()
        {
            // Inactive objects are included, so exactly one controller must exist in the program.
            DeepLinkController controller = Assert.Single(UnityEngine.Object.FindObjectsOfType<DeepLinkController>(true));

            // The platform sends the link wrapped in a JSON object under "link".
            controller.OpenDeepLink("{\"link\":\"game://profile/1234\"}");

            DeepLinkContext context = ProjectContext.ProjectContainer.Get<DeepLinkContext>();
            Assert.True(context.HasPendingDeeplink);
            Assert.Equal(ScreenId.Profile, context.ScreenDeepLink.ID);
            Assert.Equal("1234", context.ScreenDeepLink.Context);
        }
    }
}
