/*
 * Runs matches on the loopback server in two ways. One test builds the match services itself in
 * the test's container and pumps their dispatcher and frames by hand; the other two start a full
 * GameHost in loopback mode. Build binds the data, settings and FakeService objects these services
 * need, plus every signal their constructors and properties name. It then resolves the client,
 * loopback and Neon services into fields that Dispose stops and disposes. The host tests reach
 * into the server's room by reflection to move, damage and kill the human player, then look for
 * the effects on the client's facades, HUD and menus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Game.Tests.Foundation;
using Neon.Core.Client;
using NeonUnityClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Caches;
using Source.Core.Installers;
using Source.Core.NeonService;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.Objects.GameMode;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Players.Client;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.Awards;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.UI.KillLog;
using Source.Game.UI.Overlay;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.Dispatching;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// A loopback match whose manifest shows the player controllers through the game's own
    /// player facade, as the gameplay scene does.
    /// </summary>
    [Collection("Engine")]
    public sealed class GameplayLoopbackTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();
        /// <summary>
        /// PumpUntil calls this dispatcher's Update on each pass.
        /// </summary>
        private readonly CallbackDispatcher _dispatcher = new CallbackDispatcher();
        /// <summary>
        /// These three fields are set only by Build and stay null in the host tests, which is why
        /// Dispose checks them.
        /// </summary>
        private ArmajetLoopbackService _loopback;
        private NeonService _neon;
        private IArmajetClientService _client;

        public void Dispose()
        {
            // The loopback service is stopped only if Build made it and it is still running.
            if (_loopback != null && _loopback.IsRunning)
            {
                _loopback.Stop();
            }
            _neon?.Dispose();
            (_client as IDisposable)?.Dispose();
            _engine.Dispose();
        }

        private static string Root()
        {
            // This walks up from the test binaries' folder to the first folder holding
            // Game.csproj. If there is none, dir ends as null and reading FullName throws
            // NullReferenceException.
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        private static NeonSettings Settings(string manifest)
        {
            NeonSettings settings = ScriptableObject.CreateInstance<NeonSettings>();
            // The game's NeonSettings JSON is read over a fresh instance.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Root(), "004_Source/src/Source/Core/NeonService/Resources/Settings/NeonSettings.json")), settings);
            // One PlayerFacade prefab is shared by every player controller entry.
            GameObject playerFacade = FrameLoop.CreatePrefab("PlayerFacade", typeof(PlayerFacade));
            EntityManifest assets = ScriptableObject.CreateInstance<EntityManifest>();
            assets.Entities = JArray.Parse(manifest).Select(entry =>
            {
                EntityAsset asset = ScriptableObject.CreateInstance<EntityAsset>();
                asset.TypeName = (string)entry["$type"];
                // The trailing comma matches the exact type name followed by its assembly, so only
                // entries for BasePlayerController itself get the facade. A longer type name that
                // starts the same way gets none.
                asset.Facade = asset.TypeName.StartsWith("NorviRio.Core.BasePlayerController,") ? playerFacade : null;
                return asset;
            }).ToArray();
            // The settings get the raw manifest text as well as the asset list built from it.
            EngineState.SetField(settings, "_entityManifestFile", new TextAsset(manifest));
            EngineState.SetField(settings, "_entityManifestAsset", assets);
            return settings;
        }

        /// <summary>
        /// Collects the types of every constructor parameter and every instance property of type,
        /// public or not. Each distinct one that is a concrete signal and is not yet given by the
        /// container is bound to itself. Calling it for several types therefore binds a signal
        /// named by more than one of them only once.
        /// </summary>
        private void BindSignals(Type type)
        {
            var types = new List<Type>();
            foreach (var constructor in type.GetConstructors())
            {
                types.AddRange(constructor.GetParameters().Select(p => p.ParameterType));
            }
            foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                types.Add(property.PropertyType);
            }
            foreach (Type signal in types.Distinct())
            {
                // Abstract types are skipped because they cannot be made. A signal the container
                // already gives is left alone.
                if (!signal.IsAbstract && IsSignal(signal) && _container.Get(signal) == null)
                {
                    typeof(IContainer).GetMethod("BindSelf").MakeGenericMethod(signal).Invoke(_container, null);
                }
            }
        }

        /// <summary>
        /// Walks the base chain. A type counts as a signal when it, or any of its bases, is a
        /// closed SignalBase&lt;T&gt;, for example a class deriving from SignalBase&lt;int&gt;.
        /// </summary>
        private static bool IsSignal(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SYBEVAN.DependencyInjection.Signals.SignalBase<>))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Binds everything the loopback, Neon and client services and the matchmaking and
        /// game-mode types need. Only then does it resolve the three services into fields, so the
        /// order of the bindings below the signals does not matter, but all of them must come
        /// before the Gets.
        /// </summary>
        private void Build()
        {
            string root = Root();
            string manifest = File.ReadAllText(Path.Combine(root, "004_Source/src/NorviRio/Resources/Neon/EntityManifest.json"));
            var log = new RecordingLog();
            var data = new DataService(log);
            // Static data for the match comes from the tests' own JSON file.
            data.Configure(JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(Path.Combine(root, "tests/Game.Tests/NorviRio/Data/MatchStaticData.json"))));
            string resources = Path.Combine(root, "004_Source/src/NorviRio/Resources");

            var userData = new UserData { Profile = new ProfileData { UserID = 42, Alias = "Pilot" } };
            // This is built without a constructor, and only OfflineMode is set to true.
            var userSettings = (UserSettingsData)RuntimeHelpers.GetUninitializedObject(typeof(UserSettingsData));
            userSettings.OfflineMode = true;
            var apiSettings = new APISettings("http://127.0.0.1:9/", "StaticData", "http://127.0.0.1:9/", "http://127.0.0.1:9/", "1", 1, AuthenticationType.Standard);

            _container.Bind<ISBMLog>().AsSingle<ISBMLog>(log);
            _container.Bind<CallbackDispatcher>().AsSingle(_dispatcher);
            _container.Bind<GameCache>().AsSingle(new GameCache());
            _container.Bind<APISettings>().AsSingle(apiSettings);
            _container.Bind<BuildSettings>().AsSingle(new BuildSettings(new RealTimeServerSettings(), null, apiSettings, null, null, null, null));
            _container.Bind<UserSettingsData>().AsSingle(userSettings);
            _container.Bind<IDataService>().AsSingle<IDataService>(data);
            _container.Bind<IStorageService>().AsSingle<IStorageService>(new StorageService(resources, resources));
            // This FakeService player cache answers UserData (user 42, alias Pilot) and UserToken,
            // and every other member gives its default.
            _container.Bind<IPlayerCache>().AsSingle(FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { "UserData", userData }, { "UserToken", string.Empty } }));
            _container.Bind<IClientAPIService>().AsSingle(FakeService<IClientAPIService>.Create(new Dictionary<string, object>()));
            _container.Bind<ISceneLoader>().AsSingle(FakeService<ISceneLoader>.Create(new Dictionary<string, object>()));
            _container.Bind<GameClient>().AsSingle(new GameClient(false));
            _container.Bind<NeonSettings>().AsSingle(Settings(manifest));
            _container.Bind<RoundEndStats>().AsSingle<RoundEndStats>();
            // Signals are bound first, so that building these services finds every signal their
            // constructors and properties name.
            foreach (Type type in new[] { typeof(NeonService), typeof(ArmajetLoopbackService), typeof(ArmajetClientService), typeof(MatchmakingService), typeof(GameModeFacade) })
            {
                BindSignals(type);
            }
            _container.Bind<MatchmakingService>().AsSingle<MatchmakingService>();
            _container.Bind<GameModeFacade>().AsSingle<GameModeFacade>();
            _container.Bind<IArmajetLoopbackService>().AsSingle<ArmajetLoopbackService>();
            _container.Bind<INeonService>().AsSingle<NeonService>();
            _container.Bind<IArmajetClientService>().AsSingle<ArmajetClientService>();

            _client = _container.Get<IArmajetClientService>();
            // The services are cast to their concrete types for Stop, ConnectToLoopback,
            // SpawnFacades and Dispose.
            _loopback = (ArmajetLoopbackService)_container.Get<IArmajetLoopbackService>();
            _neon = (NeonService)_container.Get<INeonService>();
        }

        /// <summary>
        /// Each pass runs the dispatcher's queued callbacks and one frame, then tests done. It
        /// sleeps 5 ms between passes. It returns false once timeoutMs has passed, 10 s by default,
        /// and a caller can give a longer limit, as the 30 s wait for the character does.
        /// </summary>
        private bool PumpUntil(Func<bool> done, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                _dispatcher.Update();
                FrameLoop.RunFrame();
                if (done())
                {
                    return true;
                }
                Thread.Sleep(5);
            }
            return false;
        }

        [Fact]
        public void TheLocalPlayersControllerShowsThroughAnOwnedPlayerFacade()
        {
            Build();
            bool joined = false;
            // The join callback only sets the flag; its reader argument is not read.
            _container.Get<JoinedRoomSignal>().Register((state, reader) => joined = true);
            var created = new List<PlayerFacade>();
            // Every PlayerFacade created is collected, whether owned or not.
            _container.Get<PlayerCreatedSignal>().Register(created.Add);

            _neon.ConnectToLoopback();
            Assert.True(PumpUntil(() => joined), "the client did not join a room on the loopback server");
            // Facades are switched on only after the room is joined. The join request then asks
            // for no team.
            _neon.SpawnFacades = true;
            _container.Get<RequestJoinSignal>().Fire(GameTeam.None);

            Assert.True(PumpUntil(() => created.Any(p => p.IsOwner)), "no owned player facade was shown");
            // The first owned facade is the local one. It must be in the client's list, and no
            // other created facade may be owned.
            PlayerFacade local = created.First(p => p.IsOwner);
            Assert.Contains(local, _client.PlayerFacades);
            Assert.All(created.Where(p => p != local), p => Assert.False(p.IsOwner));
            var owned = new List<CharacterEntity>();
            // Only characters the client owns are collected, from the entities spawned after this
            // point.
            _container.Get<GameClient>().OnPostEntitySpawned += e => { if (e is CharacterEntity c && c.IsOwner) owned.Add(c); };
            // The room keeps a loadout chosen from the match's start on; one chosen before, in the
            // tick that a joining human starts it, is cleared (the gameplay UI then asks again).
            Assert.True(PumpUntil(() => _client.GameInstance?.GameMode != null && (_client.GameInstance.GameMode.State == GameState.Starting || _client.GameInstance.GameMode.State.IsInProgress())), "the match did not start");
            // Loadout 0 is chosen only once the match is starting or in progress.
            _container.Get<RequestLoadoutSignal>().Fire(0);
            // The wait needs exactly one owned character, owned by the local player, and allows 30
            // s instead of the default 10.
            Assert.True(PumpUntil(() => owned.Count == 1 && owned[0].Owner == _client.LocalPlayer, 30000), "the local player's character did not arrive owned by it");

            // Stopping the server ends the match. local == null uses Unity's null check, so a
            // destroyed facade passes.
            _loopback.Stop();
            Assert.True(PumpUntil(() => local == null), "the player facade outlived the match");
        }

        [Fact]
        public void TheLocalPawnFollowsItsCharacterFiresAndShowsDamageDeathAndRespawn()
        {
            // The host's loopback match: its pawn prefab, and its Gameplay scene with the HUD's
            // state service and the input devices.
            using (var host = new Host.GameHost(new Host.HostOptions { Loopback = true, MaxFrames = 12000, DataFolder = _engine.DataFolder, Port = BootTests.FreePort() }))
            {
                // The project container is read at once. The scene container is read later, once
                // the Gameplay scene is up.
                IContainer project = ProjectContext.ProjectContainer;
                var client = project.Get<IArmajetClientService>();
                // The match counts as started when its game mode exists and is Starting or in
                // progress.
                Assert.True(host.Run(() => client.GameInstance?.GameMode != null && (client.GameInstance.GameMode.State == GameState.Starting || client.GameInstance.GameMode.State.IsInProgress())), "the match did not start");
                project.Get<RequestLoadoutSignal>().Fire(0);

                PawnFacade local = null;
                // The condition looks for a pawn that is both owned and alive, and the assignment
                // keeps it.
                Assert.True(host.Run(() => (local = UnityEngine.Object.FindObjectsOfType<PawnFacade>().FirstOrDefault(pawn => pawn.IsOwner && pawn.IsAlive)) != null), "no local pawn facade was shown");
                // The facade's position follows the character's interpolated state.
                var character = (CharacterEntity)client.LocalPlayer.ControlledEntity;
                // Worked example: the pawn must have left the origin and lie within 0.5 units of
                // the character's X and Y. For instance, (10.2, 3.0) against (10.0, 3.1) is about
                // 0.22 apart, so it passes.
                Assert.True(host.Run(() => local.transform.position != Vector3.zero && (new Vector2(local.transform.position.x, local.transform.position.y) - new Vector2(character.Position.X, character.Position.Y)).magnitude < 0.5f), "the pawn did not take the server's position");

                // The HUD's state service reports the spawn, which gives the input device control:
                // the D key moves the character on the server, the fire button fires its weapon.
                var room = ((global::NorviRio.Server.ArmajetServer)typeof(ArmajetLoopbackService).GetField("_server", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(project.Get<IArmajetLoopbackService>())).Server.Rooms.Cast<global::NorviRio.Server.ArmajetRoom>().First();
                // This is the server's own character for the first human player, reached through
                // the room. Movement and damage are read and dealt there, not on the client's
                // copy.
                var target = (CharacterEntity)room.GameInstance.Players.First(p => p.IsHuman).ControlledEntity;
                float x = target.Position.X;
                Input.SetKey(KeyCode.D, true);
                // The wait passes once the server's character is more than one unit right of where
                // it started.
                Assert.True(host.Run(() => target.Position.X > x + 1), "the D key did not move the character");
                Input.SetKey(KeyCode.D, false);
                // Ammo is read on the client's weapon before button 0 is pressed, and firing must
                // lower it.
                int ammo = local.CurrentWeaponContext.AmmoRemaining;
                Input.SetMouseButton(0, true);
                Assert.True(host.Run(() => local.CurrentWeaponContext.AmmoRemaining < ammo), "the fire button did not fire the weapon");
                Input.SetMouseButton(0, false);

                // Damage, death and respawn on the server, done on the room's thread, show on the facade.
                var health = new List<int>();
                // Every health value the scene reports is kept in order, so the last entry is the
                // latest.
                ProjectContext.SceneContainer.Get<PlayerHealthChangedSignal>().Register(health.Add);
                bool died = false, respawned = false;
                local.FacadeDied += facade => died = true;
                // respawned takes the value of died, so only a spawn that comes after the death
                // sets it true.
                local.PawnSpawned += ghosted => respawned = died;
                // Actions queued here run on the room's thread, so the server's state is changed
                // there.
                var onRoomThread = (System.Collections.Concurrent.ConcurrentQueue<Action>)typeof(global::NorviRio.Server.ArmajetRoom).GetField("_roomActions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(room);
                // A bot may have killed the player meanwhile: hits wait out its spawn invincibility.
                Assert.True(host.Run(() => target.CanTakeDamage), "the character stayed invincible");
                // The first bot's hits: a damage number, and on the kill the kill log's entry and the killer's card.
                BasePlayerController bot = room.GameInstance.Players.First(p => !p.IsHuman);
                // This is a 30-point hit from the bot. The checks below expect a health below 100
                // and a damage number reading 30.
                onRoomThread.Enqueue(() => target.ReceiveMessage(new DamageMessage(30, 0f, false, bot, null, target.PrimaryWeapon, Vector2D.Zero)));
                Assert.True(host.Run(() => health.Count > 0 && health.Last() < 100), "the damage did not show");
                // Field reads a non-public field by name. The check passes on an active damage
                // number whose text is 30.
                Assert.True(host.Run(() => UnityEngine.Object.FindObjectsOfType<DamageNumber>().Any(n => n.Active && MenusLoginTests.Field<TMPro.TextMeshPro>(n, "_textMeshProObject").text == "30")), "no damage number showed");
                // The server's medal shows its award with the medal's name, its art from the scene's medals atlas.
                onRoomThread.Enqueue(() => room.GameInstance.GiveMedal(target.Owner, AwardMedalType.FirstBlood));
                Assert.True(host.Run(() => UnityEngine.Object.FindObjectsOfType<AwardMedal>().Any(m => m.Active && MenusLoginTests.Field<TMPro.TextMeshProUGUI>(m, "_title").text == "First Blood")), "the medal did not show");
                // The camera follows the pawn: in free-for-all its enemy scan passes over the pawn itself.
                Vector3 view = UnityEngine.Object.FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>().transform.position;
                // Both positions are taken as Vector2, so depth is ignored in the distance.
                Assert.True(Vector2.Distance(view, local.transform.position) < 10f, $"the camera is at {view}");
                // A pickup off the screen shows its edge indicator.
                var indicators = MenusLoginTests.Field<Dictionary<Neon.Core.Entities.INetworkedEntity, EdgeIndicator>>(ProjectContext.SceneContainer.Get<IEdgeIndicatorController>(), "_indicatorMap");
                // This waits for an active indicator whose entity is a pickup.
                Assert.True(host.Run(() => indicators.Any(pair => pair.Key is PickupBase && pair.Value.Active)), "no off-screen pickup showed an edge indicator");
                // The wait is repeated because the character may have died and respawned since the
                // first hit.
                Assert.True(host.Run(() => target.CanTakeDamage), "the character stayed invincible");
                // Health plus 100 is more than whatever health is left, so this hit kills.
                onRoomThread.Enqueue(() => target.ReceiveMessage(new DamageMessage(target.Health + 100, 0f, false, bot, null, target.PrimaryWeapon, Vector2D.Zero)));
                Assert.True(host.Run(() => died && !local.IsAlive), "the death did not show");
                // Both names must match: the bot as the shooter and the local player as the
                // victim.
                Assert.True(host.Run(() => UnityEngine.Object.FindObjectsOfType<KillLogEntry>().Any(e => MenusLoginTests.Field<TMPro.TextMeshProUGUI>(e, "_shooterName").text == bot.Name
                    && MenusLoginTests.Field<TMPro.TextMeshProUGUI>(e, "_victimName").text == client.LocalPlayer.Name)), "the kill log did not get the kill");
                PlayerCardView card = UnityEngine.Object.FindObjectOfType<PlayerCardView>();
                // The card is checked right after the kill log entry, without another wait.
                Assert.True(card.Visible && MenusLoginTests.Field<TMPro.TextMeshProUGUI>(card, "_name").text == bot.Name, "the killer's card did not show");
                // A human respawns 15 s after death.
                Assert.True(host.Run(() => respawned), "the respawn did not show");
            }
        }

        [Fact]
        public void TabOpensTheInGameMenuOnTheScoreboardOfThePlayersAStickTakesATouchAndAGamepadThrowsNothing()
        {
            using (var host = new Host.GameHost(new Host.HostOptions { Loopback = true, MaxFrames = 4000, DataFolder = _engine.DataFolder, Port = BootTests.FreePort() }))
            {
                // From the start on: the Gameplay scene is built without errors too, its event system injected.
                List<string> exceptions = MenusArmoryTests.Exceptions();
                // Log messages of any type that mention not injected are also counted as failures.
                Application.logMessageReceived += (message, stack, type) => { if (message.Contains("not injected")) exceptions.Add(message); };
                var client = ProjectContext.ProjectContainer.Get<IArmajetClientService>();
                Assert.True(host.Run(() => client.GameInstance?.GameMode != null && (client.GameInstance.GameMode.State == GameState.Starting || client.GameInstance.GameMode.State.IsInProgress())), "the match did not start");
                ProjectContext.ProjectContainer.Get<RequestLoadoutSignal>().Fire(0);
                Assert.True(host.Run(() => client.Players.Count > 1 && UnityEngine.Object.FindObjectsOfType<PawnFacade>().Any(pawn => pawn.IsOwner)), "the player's pawn was not shown");

                // A finger on the screen goes to the touch HUD's sticks.
                Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(300f, 300f), phase = TouchPhase.Began });
                // The touch stays for at least two frames past this one and is then removed before
                // the sticks are checked.
                int touched = host.Frame;
                host.Run(() => host.Frame > touched + 1);
                Input.SetTouches();
                Assert.True(UnityEngine.Object.FindObjectsOfType<Source.Game.InputDevices.Joystick>().Any(stick => stick.InUse), "no stick took the touch");

                // Tab opens the in-game menu on its scoreboard, a row per player with its score.
                Input.SetKey(KeyCode.Tab, true);
                IContainer scene = ProjectContext.SceneContainer;
                // Tab must show the in-game menu's navigation bar.
                Assert.True(host.Run(() => scene.Get<Source.Game.UI.Navigation.INavigationBar>().Visible), "Tab did not open the in-game menu");
                Assert.True(scene.Get<Source.Game.UI.Scoreboard.ScoreboardView>().gameObject.activeSelf, "the scoreboard tab is not shown");
                var rows = scene.Get<Source.Game.UI.Scoreboard.ScoreboardController>().Entries;
                // Each player's (ID, score) pair is compared with the scoreboard row under that
                // ID, in the players' order.
                Assert.Equal(client.Players.Select(player => (player.PlayerID, player.Score)), client.Players.Select(player => (player.PlayerID, rows[player.PlayerID].Score)));
                Input.SetKey(KeyCode.Tab, false);

                // A gamepad connected and disconnected switches the event system's input modules; it is polled every
                // frame at the engine's default frame rate (-1), and once a second at the frame rate that the settings
                // menu sets.
                var gamepad = scene.Get<Source.Game.InputDevices.GamepadInput>();
                // Giving a joystick name connects a gamepad, and an empty list disconnects it.
                Input.SetJoystickNames("Gamepad");
                Assert.True(host.Run(() => gamepad.IsConnected), "the gamepad was not found at the default frame rate");
                Input.SetJoystickNames();
                Assert.True(host.Run(() => !gamepad.IsConnected), "the gamepad stayed connected");
                // At 60 the gamepad is polled once a second, so the waits below span more frames.
                Application.targetFrameRate = 60;
                Input.SetJoystickNames("Gamepad");
                Assert.True(host.Run(() => gamepad.IsConnected), "the gamepad was not found");
                Input.SetJoystickNames();
                Assert.True(host.Run(() => !gamepad.IsConnected), "the gamepad stayed connected");
                // The list holds both the engine exceptions and the not-injected messages.
                Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
            }
        }
    }
}
