/*
 * Boots the game through GameHost against the backend the host runs, and checks what each start-up
 * path leaves behind: the visual data bundle, a loopback match with a bot robot and its weapons'
 * projectiles, guest login, the platform account check, a refused login, an offline boot and a
 * round of client API calls. Each test builds its host on a fresh port and waits with host.Run on
 * a condition. Failure messages carry host.BootDescription, so a stalled boot shows where it
 * stopped. Services are read from ProjectContext.ProjectContainer once the host is running, and
 * backend effects are read from host.Backend's request log and store. The Engine collection keeps
 * these tests from running in parallel with the other engine tests.
 */
using System;
using System.IO;
using System.Linq;
using Backend;
using Game.Tests.Foundation;
using Host;
using SYBEVAN.DependencyInjection.Context;
using Source.Core.Account;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Platform;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Objects.Projectiles;
using Source.Game.Objects.Robots.View;
using Source.Game.UI.Menus.Settings;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The start of the program as the host runs it: the boot scene, the backend stand-in on
    /// 127.0.0.1 and the frame loop.
    /// </summary>
    [Collection("Engine")]
    public sealed class BootTests : IDisposable
    {
        /// <summary>
        /// This is the frame bound for every host built by StartHost. The loopback tests build
        /// their own options with 4000 instead.
        /// </summary>
        private const int MaxFrames = 3000;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own engine state. Its
        /// DataFolder is passed to every host as HostOptions.DataFolder.
        /// </summary>
        private readonly EngineState _engine = new EngineState();

        public void Dispose()
        {
            // This runs after the test's using block has disposed the host, so the engine state is
            // released last.
            _engine.Dispose();
        }

        /// <summary>
        /// Offline wins over guest. StartHost(offline: true) gives Offline = true and Guest =
        /// false, and StartHost(guest: false) gives an online boot without the guest login.
        /// </summary>
        private GameHost StartHost(bool offline = false, bool guest = true)
        {
            return new GameHost(new HostOptions
            {
                Offline = offline,
                Guest = guest && !offline,
                MaxFrames = MaxFrames,
                DataFolder = _engine.DataFolder,
                Port = FreePort()
            });
        }

        /// <summary>
        /// Port 0 lets the system pick an unused loopback port. The listener is stopped at once and
        /// only the number is kept, so each host gets its own port. The method is internal so that
        /// GameplayLoopbackTests can use it too.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void TheDataBundleGivesEachRobotItsViewAndEachWeaponItsProjectile()
        {
            using (GameHost host = StartHost())
            {
                // The wait needs both the Menus scene and visuals.Loaded, because the projectile
                // and robot checks below read the loaded bundle.
                var visuals = ProjectContext.ProjectContainer.Get<IVisualDataService>();
                Assert.True(host.Run(() => host.LoadedScenes.Contains("Menus") && visuals.Loaded), "the visual data did not load: " + host.BootDescription);

                var data = ProjectContext.ProjectContainer.Get<IDataService>();
                foreach (Weapon weapon in data.Weapons)
                {
                    Assert.True(visuals.GetProjectile(weapon.ID) != null, "no projectile for " + weapon.Name);
                }
                var views = new System.Collections.Generic.List<RobotView>();
                foreach (Perk perk in data.Perks)
                {
                    // Robots are looked up by the perk's ID. Each view arrives in the callback,
                    // possibly frames later. The callback's loaded flag is ignored, so the wait
                    // below counts views.
                    visuals.LoadRobotInGame(visuals.GetRobot(perk.ID), (view, loaded) => views.Add(view));
                }
                // The wait passes once one callback has come per perk. A null view still counts
                // here, which is why each view is then checked for null.
                Assert.True(host.Run(() => views.Count == data.Perks.Count), "the robot views did not load");
                Assert.All(views, Assert.NotNull);
            }
        }

        [Fact]
        public void RobotsInTheLoopbackMatchShowTheirOwnersNameAndFireWithoutErrors()
        {
            // A loopback host is built here directly to raise the frame bound to 4000, because the
            // arena and ten seconds of play come after the boot.
            using (GameHost host = new GameHost(new HostOptions { Loopback = true, MaxFrames = 4000, DataFolder = _engine.DataFolder, Port = FreePort() }))
            {
                // The list is taken before the host runs and is asserted empty once the match has
                // played on.
                var exceptions = MenusArmoryTests.Exceptions();
                Assert.True(host.Run(() => host.LoadedScenes.Contains("Temple")), "the match's arena did not load: " + host.BootDescription);

                RobotView robot = null;
                // The assignment inside the condition keeps the robot found on the frame the
                // condition passes.
                Assert.True(host.Run(() => (robot = UnityEngine.Object.FindObjectOfType<RobotView>()) != null), "no robot was shown");
                // Passing true also searches inactive children. If there is no AliasName, the
                // fallback text fails StartsWith with a readable value.
                Assert.StartsWith("Bot ", robot.GetComponentInChildren<Source.Game.Objects.AliasName>(true)?.Name ?? "no name shown");
                // It plays on for ten seconds (it fires at the players that come near) without errors.
                int shown = host.Frame;
                // Run's result is ignored. It stops when the robot is destroyed (a destroyed Unity
                // object compares equal to null) or 600 frames after the robot was first seen.
                // Either way, the log is checked next.
                host.Run(() => robot == null || host.Frame > shown + 600);
                Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
            }
        }

        [Fact]
        public void EnteringGameplayLoadsEveryLoadoutWeaponsProjectile()
        {
            using (GameHost host = new GameHost(new HostOptions { Loopback = true, MaxFrames = 4000, DataFolder = _engine.DataFolder, Port = FreePort() }))
            {
                // What entering Gameplay runs: the scene loader's change of scene.
                var exceptions = new System.Collections.Generic.List<string>();
                // Only exceptions whose stack trace mentions SceneLoader are kept, so errors
                // elsewhere in the boot do not fail this test.
                UnityEngine.Application.logMessageReceived += (message, stack, type) => { if (type == UnityEngine.LogType.Exception && stack.Contains("SceneLoader")) exceptions.Add(message); };
                // The project container is read only once the context is ready. The loadout signal
                // is registered before the match starts, so it hears the first loadouts.
                Assert.True(host.Run(() => ProjectContext.Ready), "the project context did not start: " + host.BootDescription);
                var weaponIDs = new System.Collections.Generic.HashSet<int>();
                // Each loadout change adds the IDs of its primary and secondary weapons and skips
                // empty slots. The HashSet drops repeated IDs.
                ProjectContext.ProjectContainer.Get<LoadoutChangedSignal>().Register((userID, loadouts) => weaponIDs.UnionWith(loadouts.SelectMany(l => new[] { l.PrimaryWeapon, l.SecondaryWeapon }).Where(w => w != null).Select(w => w.ID)));
                // More than one distinct weapon ID is required, so a loadout set using one weapon
                // does not pass the wait.
                Assert.True(host.Run(() => host.LoadedScenes.Contains("Temple") && weaponIDs.Count > 1), "the match's loadouts did not come: " + host.BootDescription);

                // The host loads the Gameplay scene once the match is on, as the Play panel does; the
                // queued loadout weapons then load their projectiles.
                var pool = ProjectContext.ProjectContainer.Get<ProjectilePool>();
                // This waits until the pool's depot holds every collected ID. On failure, the
                // message lists only the IDs still missing.
                Assert.True(host.Run(() => weaponIDs.All(pool.ProjectileDepot.Contains)), "projectiles missing for " + string.Join(", ", weaponIDs.Where(id => !pool.ProjectileDepot.Contains(id))));
                Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
            }
        }

        [Fact]
        public void GuestLoginOnTheBackendLoadsTheMenus()
        {
            using (GameHost host = StartHost())
            {
                Assert.True(host.Run(() => host.LoadedScenes.Contains("Menus")), "the Menus scene was not reached: " + host.BootDescription);

                // The guest path asks for access and then initializes the user, and both requests
                // must appear in the backend's log.
                Assert.Contains("POST /api/account/access", host.Backend.Requests);
                Assert.Contains("POST /api/user/initialize", host.Backend.Requests);
                // Single also checks that the guest boot created exactly one backend user.
                BackendUser user = host.Backend.Store.Users.Values.Single();
                var playerCache = ProjectContext.ProjectContainer.Get<IPlayerCache>();
                // The cached user ID, the user token and the API service's JWT must all match that
                // backend user.
                Assert.Equal(user.UserID, playerCache.UserData.Profile.UserID);
                Assert.Equal(user.Token, playerCache.UserToken);
                Assert.Equal(user.JWT, ProjectContext.ProjectContainer.Get<IAPIService>().JWTAuthToken);
                Assert.Equal(3, playerCache.UserData.Loadouts.Length);
            }
        }

        /// <summary>
        /// A social platform whose player is signed in.
        /// </summary>
        private sealed class SignedInPlatform : ISocialPlatform, ILocalUser
        {
            /// <summary>
            /// The platform is its own local user, so localUser returns the same object.
            /// </summary>
            public ILocalUser localUser => this;
            public string userName => "Pilot";
            public string id => "platform-pilot";
            public bool authenticated => true;
            public bool underage => false;
            /// <summary>
            /// Authentication answers true at once on the caller's thread. A null callback is
            /// ignored.
            /// </summary>
            public void Authenticate(Action<bool> callback) => callback?.Invoke(true);
        }

        [Fact]
        public void TheBootChecksThePlatformsAccountWhenItsSettingIsOn()
        {
            using (GameHost host = StartHost())
            {
                // The project context activates its platform; its player signs in.
                ProjectContext.ProjectContainer.Get<IPlatformService>();
                // This is set after the platform service has been taken from the container, so
                // this signed-in platform replaces whatever the service made active.
                Social.Active = new SignedInPlatform();
                // Social.Active is static, so the finally block resets it. Otherwise later tests
                // in the Engine collection would boot with a signed-in platform.
                try
                {
                    Assert.True(host.Run(() => host.LoadedScenes.Contains("Menus")), "the Menus scene was not reached: " + host.BootDescription);
                    Assert.Contains("POST /api/account/check-platform", host.Backend.Requests);
                }
                finally
                {
                    Social.Active = null;
                }
            }
        }

        [Fact]
        public void RefusedLoginShowsTheBackendsErrorOnTheBootView()
        {
            // guest: false leaves the guest login out, so the boot takes the remembered ID login
            // set below.
            using (GameHost host = StartHost(guest: false))
            {
                // A remembered ID login whose token the backend does not know.
                ProjectContext.ProjectContainer.Get<AccountService>().SetMidatorLogin(new ProfileSettingsData { ID = "pilot@example.invalid", Token = "expired" });

                // Run's result is not asserted. The three checks below say what went wrong.
                host.Run(() => host.BootDescription != null && host.BootDescription.Contains("no longer valid"));

                Assert.Contains("no longer valid", host.BootDescription);
                // A refused login must stop the boot before the Menus scene loads and before the
                // user is initialized.
                Assert.DoesNotContain("Menus", host.LoadedScenes);
                Assert.DoesNotContain("POST /api/user/initialize", host.Backend.Requests);
            }
        }

        [Fact]
        public void OfflineBootUsesTheSavedPlayerAndLoadsTheMenus()
        {
            using (GameHost host = StartHost(offline: true))
            {
                // Requests logged before Run are skipped below, so only what the offline boot
                // itself sends is checked for API calls.
                int requestsBefore = host.Backend.Requests.Count;

                Assert.True(host.Run(() => host.LoadedScenes.Contains("Menus")), "the Menus scene was not reached: " + host.BootDescription);

                // The API is not asked anything offline: the static data and the player come
                // from what the guest session saved.
                Assert.DoesNotContain(host.Backend.Requests.Skip(requestsBefore), request => request.Contains(" /api/"));
                Assert.IsType<OfflineAPIService>(ProjectContext.ProjectContainer.Get<IAPIService>());
                // Single also requires exactly one backend user, and the offline player must carry
                // that user's ID.
                Assert.Equal(host.Backend.Store.Users.Values.Single().UserID, ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.UserID);
                // Non-empty playlists show that static data loaded without asking the API.
                Assert.NotEmpty(ProjectContext.ProjectContainer.Get<IDataService>().Playlists);
            }
        }

        [Fact]
        public void ClientCallsRoundTripThroughTheBackendIntoTheCaches()
        {
            using (GameHost host = StartHost())
            {
                Assert.True(host.Run(() => host.LoadedScenes.Contains("Menus")));
                var api = ProjectContext.ProjectContainer.Get<IClientAPIService>();
                var playerCache = ProjectContext.ProjectContainer.Get<IPlayerCache>();
                // This second backend user is the target of the friend request below.
                BackendUser other = host.Backend.Store.CreateUser("other-device", null, null);

                // Loadouts: the edited loadout is stored in the player cache.
                bool done = false;
                // Loadout 2 gets primary weapon 6, which the cache check below reads back. The
                // done flag is reused for every call below and reset before each one.
                api.EditLoadout(2, 6, 2, response => done = response.Success);
                host.Run(() => done);
                // Run's result is ignored and done is asserted instead, so a callback without
                // success and a wait that ran out fail the same way.
                Assert.True(done);
                var loadout = playerCache.UserData.Loadouts.Single(l => l.ID == 2);
                Assert.Equal(6, loadout.PrimaryID);

                // Friends: the request reaches the other player's inbox.
                done = false;
                // done needs both success and a response naming the other user as the friend.
                api.AddFriend(other.UserID, response => done = response.Success && response.Data.FriendID == other.UserID);
                host.Run(() => done);
                Assert.True(done);
                // The backend store records our user ID among the other user's incoming requests.
                Assert.Contains(playerCache.UserData.Profile.UserID, other.FriendRequestsFrom);

                // Clans: the new clan's ID comes back as an inventory update of the profile.
                done = false;
                api.CreateClan(new Source.Core.WebServices.Data.ClanData { Name = "Testers", Motto = "Run it", tag = "TST" }, response => done = response.Success);
                host.Run(() => done);
                Assert.True(done);
                // A non-zero ClanID shows the profile was updated from the clan creation.
                Assert.NotEqual(0, playerCache.UserData.Profile.ClanID);

                // Store: a purchase with money answers unpaid.
                Source.Core.WebServices.Responses.Store.InitializePurchaseResponse purchase = null;
                // purchase stays null until the callback runs, which is what the wait tests.
                api.InitializePurchase("steam", 1, r => purchase = r);
                host.Run(() => purchase != null);
                Assert.False(purchase.Success);
                // 402 is HTTP's Payment Required status, carried in the response.
                Assert.Equal(402, purchase.StatusCode);
            }
        }
    }
}
