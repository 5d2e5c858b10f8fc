using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Backend;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Context;
using SYBEVAN.DependencyInjection.Installers;
using Source.Core.Account;
using Source.Core.Boot;
using Source.Core.Caches;
using Source.Core.Connectivity;
using Source.Core.FTUE;
using Source.Core.Installers;
using Source.Core.LocalNotifications;
using Source.Core.NeonService;
using Source.Core.Overlays;
using Source.Core.Platform;
using Source.Core.Purchasing;
using Source.Core.Scenes;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.Tweens;
using Source.Core.Audio;
using Source.Core.ArmajetClientService;
using Source.Core.BitMasking;
using Source.Core.Users;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using NorviRio.Core;
using NorviRio.Server;
using Neon.Debug;
using SYBEVAN.Dispatching;
using Source.Game.Cameras;
using Source.Game.Gameplay;
using Source.Game.InputDevices;
using Source.Game.Installers;
using Source.Game.Objects.Other.Client;
using Source.Game.Objects.Pawns.Client;
using Source.Game.Objects.Players.Client;
using Source.Game.Objects.Robots.Client;
using Source.Game.UI.Chat;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.Awards;
using Source.Game.UI.Gameplay.BountyIndicator;
using Source.Game.UI.Gameplay.CountdownTimers;
using Source.Game.UI.Gameplay.DamageNumbers;
using Source.Game.UI.Gameplay.Reconnect;
using Source.Game.UI.Gameplay.Spawning;
using Source.Game.UI.Gameplay.XPCoin;
using Source.Game.UI.InGameMenu;
using Source.Game.UI.KillLog;
using Source.Game.UI.Login;
using Source.Game.UI.Menus;
using Source.Game.UI.Menus.Leaderboard;
using Source.Game.UI.Menus.Settings;
using Source.Game.UI.OtherMenus;
using Source.Game.UI.Overlay;
using Source.Game.UI.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Host
{
    /// <summary>
    /// Plays Unity's part: registers the ProjectContext prefab with the project-wide installers,
    /// builds the Boot and Gameplay scenes as the scene files would, starts the backend stand-in and
    /// runs the frame loop. The other scenes loaded later have no content here.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        private const string SettingsFileName = "UserSettings_local.dat";

        private readonly HostOptions _options;
        private readonly string _root;
        private BootView _bootView;
        private TextMeshProUGUI _description;
        private PressedButton _guestButton;
        private bool _guestPressed;
        private bool _loopbackStarted;
        private bool _matchmakingStarted;
        private bool _characterPrinted;
        private ArmajetServer _matchServer;
        private readonly CallbackDispatcher _matchDispatcher = new CallbackDispatcher();
        private bool _matchPrinted;
        private int _facadesShown;
        private bool _matchOver;
        private readonly bool _ownsBackend;
        private string _resourcesOverride;
        private string _dataFolder;
        private NotificationServer _notifications;

        public BackendServer Backend { get; }
        public string BootDescription => _description != null ? _description.text : null;
        public List<string> LoadedScenes { get; } = new List<string>();
        public int Frame { get; private set; }

        public GameHost(HostOptions options, BackendServer backend = null)
        {
            _options = options;
            _ownsBackend = backend == null;
            _root = FindRoot();

            ResetEngine();
            // The player's saved data stays out of the project tree, and from run to run.
            string dataFolder = options.DataFolder ?? Path.Combine(Path.GetTempPath(), "game-host-data");
            if (options.FirstRun)
            {
                // A new device: nothing saved, so the backend makes a new player.
                dataFolder = Path.Combine(Path.GetTempPath(), "host-first-run-" + Guid.NewGuid().ToString("N"));
            }
            FrameLoop.SetDataFolder(dataFolder);
            _dataFolder = dataFolder;
            // The installed game's content (the arena maps) in the player's folder, where StorageService reads Content.
            string content = Path.Combine(_root, "004_Source/src/NorviRio/Resources/Content");
            foreach (string file in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Application.persistentDataPath, "Content", Path.GetRelativePath(content, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            var buildSettings = JObject.Parse(File.ReadAllText(Path.Combine(_root, "004_Source/src/Resources/Settings/BuildSettings.json")));
            int port = new Uri((string)buildSettings["APISettings"]["APIURL"]).Port;
            // The notification stand-in beside the backend stand-in; a run on a port of its own takes any free port for it.
            string notificationURL = backend?.NotificationURL;
            if (_ownsBackend)
            {
                _notifications = new NotificationServer(Path.Combine(_root, "stubs/RtnServer"), options.Port.HasValue ? 0 : new Uri((string)buildSettings["APISettings"]["RTNURL"]).Port);
                notificationURL = _notifications.URL;
            }
            if (options.Port.HasValue && options.Port.Value != port)
            {
                buildSettings["APISettings"]["RTNURL"] = notificationURL;
                // Build settings of their own, as a build for another address would ship them.
                port = options.Port.Value;
                foreach (string key in new[] { "APIURL", "StoreURL", "CDNURL" })
                {
                    var address = new UriBuilder((string)buildSettings["APISettings"][key]) { Port = port };
                    buildSettings["APISettings"][key] = address.Uri.GetLeftPart(UriPartial.Path);
                }
                string resources = Path.Combine(dataFolder, "Resources");
                Directory.CreateDirectory(Path.Combine(resources, "Settings"));
                File.WriteAllText(Path.Combine(resources, "Settings", "BuildSettings.json"), buildSettings.ToString());
                FrameLoop.AddResourcesFolder(resources);
                _resourcesOverride = resources;
            }
            Backend = backend;
            if (_ownsBackend)
            {
                Backend = new BackendServer(port, Path.Combine(_root, "004_Source/src/Resources/StaticData.json"));
                Backend.ContentFolder = Path.Combine(_root, "004_Source/src/Resources/CDN");
                Backend.NotificationURL = notificationURL;
                Backend.Start();
                Print("backend stand-in on " + Backend.URL);
                StartMatchServer(buildSettings["APISettings"].ToObject<APISettings>());
            }

            // A returning player has done the tutorial; the first run of a new player gets it.
            FTUEService.SkipFTUE = !options.FirstRun;

            if (options.Offline)
            {
                SetOfflineMode();
            }

            RegisterProjectContext();
            RegisterPlaceholders();
            FrameLoop.RegisterScene("Boot", BuildBootScene);
            // The Menus scene holds only its SceneContext (no installers here): objects made
            // later, such as the entity facades, are injected from it, not from Boot's old one.
            FrameLoop.RegisterScene("Menus", _ =>
            {
                var contextObject = new GameObject("SceneContext");
                contextObject.SetActive(false);
                var sceneContext = contextObject.AddComponent<SceneContext>();
                Set(sceneContext, "_installers", new List<MonoInstaller>());
                Set(sceneContext, "_components", new List<MonoBehaviour>());
                contextObject.SetActive(true);
            });
            FrameLoop.RegisterScene("Gameplay", BuildGameplayScene);
            foreach (string scene in new[] { "Tutorial", "Transition" })
            {
                FrameLoop.RegisterScene(scene, _ => { });
            }
            SceneManager.sceneLoaded += OnSceneLoaded;
            BuildBootScene(SceneManager.GetActiveScene());
        }

        public static void Print(string message)
        {
            Console.WriteLine("[host] " + message);
        }

        /// <summary>
        /// Runs frames until the program quits, the frame limit, or the condition holds.
        /// </summary>
        public bool Run(Func<bool> until = null)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            int first = Frame;
            for (; Frame < _options.MaxFrames; Frame++)
            {
                if (FrameLoop.QuitRequested || _matchOver || (until != null && until()))
                {
                    return until == null || until();
                }

                FrameLoop.RunFrame();
                _matchDispatcher.Update();
                PlayAsThePlayer();
                // Frames keep to the clock, as the engine's do: the backend's answers and the
                // match server come in real time.
                Thread.Sleep(Math.Max(1, (int)((Frame + 1 - first) * FrameLoop.DefaultDeltaTime * 1000 - clock.ElapsedMilliseconds)));
            }
            return until == null;
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            ResetEngine();
            if (_ownsBackend)
            {
                _matchServer.Stop();
                Backend.Dispose();
                _notifications.Dispose();
            }
            if (_options.FirstRun)
            {
                Directory.Delete(_dataFolder, true);
            }
        }

        /// <summary>
        /// What the player does: the guest button once the login panel shows, and the Play
        /// button's loopback match once the menus are up.
        /// </summary>
        private void PlayAsThePlayer()
        {
            if (!_matchPrinted && ProjectContext.Ready)
            {
                // What the match does, as it happens.
                _matchPrinted = true;
                IContainer container = ProjectContext.ProjectContainer;
                container.Get<ConnectingToGameSignal>().Register((mode, map) => Print($"connecting to a match: game mode {mode}, map {map}"));
                container.Get<JoinedRoomSignal>().Register((state, reader) =>
                {
                    var clientService = container.Get<IArmajetClientService>();
                    Print($"joined the match room {clientService.RoomID} (room code {clientService.RoomCode})");
                    // The lobby's join button; the tutorial joins by itself.
                    if (!_options.FirstRun)
                    {
                        container.Get<RequestJoinSignal>().Fire(GameTeam.None);
                    }
                });
                // What the Gameplay scene does once the arena is up: the entities get their facades.
                container.Get<ArenaLoadedSignal>().Register(() => container.Get<INeonService>().SpawnFacades = true);
                container.Get<PostFacadeSpawnedSignal>().Register(facade => _facadesShown++);
                container.Get<GameStateChangedSignal>().Register(state =>
                {
                    Print($"match state: {state} in {container.Get<IArmajetClientService>().GameInstance?.GameMode?.GetType().Name} at frame {Frame} ({_facadesShown} entity facades shown so far)");
                    // The Play panel's view: every state but GameOver loads the Gameplay scene over the menus.
                    if ((_options.Loopback || _options.Matchmaking) && state != GameState.GameOver)
                    {
                        container.Get<ISceneLoader>().LoadScene(SceneNames.Gameplay, LoadSceneMode.Additive);
                    }
                    if (state == GameState.GameOver)
                    {
                        _matchOver = true;
                        foreach (BasePlayerController player in container.Get<IArmajetClientService>().Players)
                        {
                            Print($"  {player.Name}: score {player.Score}, kills {player.Kills}, deaths {player.Deaths}");
                        }
                    }
                });
                container.Get<RoundStatsReceivedSignal>().Register(stats => Print($"round {stats.RoundResult}: score {stats.Score}, kills {stats.Kills}, deaths {stats.Deaths}"));
                container.Get<LeftRoomSignal>().Register(() => Print("left the match room"));
                container.Get<LoopbackServerShutdownSignal>().Register(_ => Print("loopback server shut down"));
                // The player's inbox as the menus keep it: live messages come through the notification stand-in.
                container.Get<RemoteCache>().InboxMessageAdded += message => Print($"inbox: {message.Type} from {message.Profile?.Alias}");
            }

            if (!_characterPrinted && ProjectContext.Ready && ProjectContext.ProjectContainer.Get<IArmajetClientService>().LocalPlayer?.ControlledEntity != null)
            {
                _characterPrinted = true;
                Print($"the local player's character spawned at frame {Frame}");
            }

            if (_options.Guest && !_guestPressed && _guestButton != null && _guestButton.gameObject.activeInHierarchy)
            {
                _guestPressed = true;
                Print("pressing the guest login button");
                _guestButton.onClick.Invoke();
            }

            if (_options.Loopback && !_loopbackStarted && LoadedScenes.Contains("Menus"))
            {
                _loopbackStarted = true;
                Print("starting a loopback match");
                ProjectContext.ProjectContainer.Get<INeonService>().ConnectToLoopback();
            }

            if (_options.Matchmaking && !_matchmakingStarted && LoadedScenes.Contains("Menus"))
            {
                _matchmakingStarted = true;
                Print("searching a match (matchmaking)");
                ProjectContext.ProjectContainer.Get<INeonService>().ConnectViaMatchmaking(ProjectContext.ProjectContainer.Get<IPlayerCache>().UserData.Profile.Region);
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            LoadedScenes.Add(scene.name);
            Print($"scene loaded: {scene.name} (frame {Frame})");
            if (scene.name == "Menus")
            {
                var playerCache = ProjectContext.ProjectContainer.Get<IPlayerCache>();
                var profile = playerCache?.UserData?.Profile;
                if (profile != null)
                {
                    Print($"player {profile.UserID} \"{profile.Alias}\": level {profile.LevelID}, gold {profile.Gold}, games {profile.TotalGames}, loadouts {playerCache.UserData.Loadouts?.Length ?? 0}, weapons {playerCache.UserData.Weapons?.Length ?? 0}");
                }
            }
        }

        /// <summary>
        /// The match server that online play joins: the program's own, on 127.0.0.1, logging in to
        /// the backend stand-in as a server and checking each player's token there; the stand-in
        /// sends game requests to it once it listens.
        /// </summary>
        private void StartMatchServer(APISettings apiSettings)
        {
            var log = new ConsoleLogger();
            var data = new DataService(log);
            data.Configure(JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(Path.Combine(_root, "004_Source/src/Resources/StaticData.json"))));
            var storage = new StorageService(Application.persistentDataPath, Application.dataPath);
            ulong protocolID = Resources.Load<NeonSettings>("Settings/NeonSettings").ProtocolID;
            byte[] key = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
            _matchServer = new ArmajetServer(16, 30, new APIService(log, storage, new GameCache(), data, apiSettings, _matchDispatcher), data, false, "NA", apiSettings.GameVersion,
                Resources.Load<TextAsset>("Neon/EntityManifest").text, protocolID, key, "127.0.0.1", string.Empty, 0, 0, null, null, 0, storage, _matchDispatcher, log, null, null);
            _matchServer.Start(1, true, false, false);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (_matchServer.Server.Port <= 0 && clock.ElapsedMilliseconds < 5000)
            {
                _matchDispatcher.Update();
                Thread.Sleep(5);
            }
            Backend.SetGameServer(new IPEndPoint(IPAddress.Loopback, _matchServer.Server.Port), protocolID, key);
            Print($"match server on 127.0.0.1:{_matchServer.Server.Port} ({(_matchServer.Authenticated ? "authenticated as server " + _matchServer.ServerID : "not authenticated")})");
        }

        /// <summary>
        /// Offline play runs on what an online session saved: the player's settings get offline
        /// mode as the settings menu sets it. Without a saved session a guest session is run first.
        /// </summary>
        private void SetOfflineMode()
        {
            var storage = new StorageService(Application.persistentDataPath, Application.dataPath);
            StorageResponse response = storage.Read<UserSettingsData>(out UserSettingsData settings, LocationDirectory.PlayerDataDirectory, SettingsFileName);
            if (response.Code != StatusCode.Success || settings?.LastLoggedUserData?.Profile == null)
            {
                Print("no saved player for offline play: running a guest session first");
                using (var guest = new GameHost(new HostOptions { Guest = true, MaxFrames = _options.MaxFrames, DataFolder = _dataFolder, Port = _options.Port }, Backend))
                {
                    guest.Run(() => guest.LoadedScenes.Contains("Menus"));
                }
                FrameLoop.SetDataFolder(_dataFolder);
                if (_resourcesOverride != null)
                {
                    FrameLoop.AddResourcesFolder(_resourcesOverride);
                }
                storage.Read<UserSettingsData>(out settings, LocationDirectory.PlayerDataDirectory, SettingsFileName);
            }

            settings.OfflineMode = true;
            storage.Write(settings, LocationDirectory.PlayerDataDirectory, SettingsFileName);
            Print("offline mode on");
        }

        /// <summary>
        /// The Context/ProjectContext prefab: one GameObject with the project-wide installers, in
        /// the order their bindings depend on each other.
        /// </summary>
        private void RegisterProjectContext()
        {
            using (FrameLoop.PrefabScope())
            {
                var root = new GameObject("ProjectContext");
                var context = root.AddComponent<ProjectContext>();
                var installers = new List<MonoInstaller>
                {
                    root.AddComponent<LoggerInstaller>(),
                    Set(root.AddComponent<CoroutineInstaller>(), "_starter", root.AddComponent<CoroutineStarter>()),
                    root.AddComponent<StorageInstaller>(),
                    root.AddComponent<SettingsInstaller>(),
                    // The scene loader comes first of the services that are built at once: building it
                    // builds the services it leads to, and those need it back.
                    root.AddComponent<SceneLoaderInstaller>(),
                    root.AddComponent<ResourceInstaller>(),
                    root.AddComponent<SignalsInstaller>(),
                    root.AddComponent<ApplicationStateInstaller>(),
                    root.AddComponent<PlatformInstaller>(),
                    root.AddComponent<AccountInstaller>(),
                    root.AddComponent<UserControllerInstaller>(),
                    Set(root.AddComponent<NeonServiceInstaller>(), "_neonSettings", LoadNeonSettings()),
                    root.AddComponent<ArmajetServiceInstaller>(),
                    // The visuals of scheduled pickups, on the client service's schedule signal.
                    root.AddComponent<PickupVisualServiceInstaller>(),
                    // The mixer volume rises steeply at low settings and levels off towards full.
                    Set(root.AddComponent<AudioServiceInstaller>(), "_attenuationCurve", new AnimationCurve(new Keyframe(0, 0, 0, 2), new Keyframe(1, 1, 0, 0))),
                    // The visual effect pool outlives the Gameplay scene: it recycles its effects on leaving it.
                    root.AddComponent<Source.Game.VisualEffects.VisualEffectInstaller>(),
                    root.AddComponent<TweenInstaller>(),
                    root.AddComponent<BitMaskInstaller>(),
                    root.AddComponent<MessageBoxInstaller>(),
                    root.AddComponent<DebugMenuInstaller>(),
                    root.AddComponent<FTUEInstaller>(),
                    root.AddComponent<LocalNotificationsInstaller>(),
                    root.AddComponent<PurchasingServiceInstaller>(),
                    root.AddComponent<CurrencyInstaller>(),
                    root.AddComponent<CustomColorInstaller>(),
                    root.AddComponent<MenuGameplayContextInstaller>(),
                    root.AddComponent<MenuContextInstaller>(),
                    root.AddComponent<SBIDLoginControllerInstaller>(),
                };
                // The prefabs that the installers bind stand apart from the context, as project
                // assets do; only the verifier and the atlas loader are objects of the context itself.
                var assets = new GameObject("Prefabs");
                foreach (MonoInstaller installer in installers)
                {
                    FillReferences(installer is ApplicationStateInstaller || installer is ResourceInstaller ? root : assets, installer);
                }
                // The popups of the ID login flow, which the boot and the menus open over every scene.
                var messageBoxes = installers.Find(installer => installer is MessageBoxInstaller);
                var otherMenus = Get<OtherMenuSystem>(messageBoxes, "_otherMenuSystemPrefab");
                Set(otherMenus, "_menus", new OtherMenu[]
                {
                    Popup<SBIDUpsell>(assets), Popup<SBIDVerification>(assets), Popup<SBIDLoginSelect>(assets), Popup<SBIDMenu>(assets), Popup<SBIDLoginReminder>(assets)
                });
                // The tutorial overlay's anchors for its text box, which the in-match steps name.
                var overlay = Get<FTUEOverlay>(installers.Find(installer => installer is FTUEInstaller), "_ftueOverlayPrefab");
                foreach (string anchor in new[] { "TextAnchor1", "TextAnchor2" }) new GameObject(anchor).transform.SetParent(overlay.transform, false);
                Set(context, "_installers", installers);
                // The prefab's own component: the watcher of pauses, reachability and server
                // signals, on the verifier that its installer binds.
                var application = root.AddComponent<ApplicationService>();
                var applicationState = installers.Find(installer => installer is ApplicationStateInstaller);
                Set(application, "_verifier", Get<object>(applicationState, "_verifier"));
                FillReferences(root, application);
                // The deep link receiver that the platform and opened push notifications call.
                var deepLinks = root.AddComponent<DeepLinkController>();
                Set(context, "_components", new List<MonoBehaviour> { application, deepLinks });
                FrameLoop.RegisterResource("Context/ProjectContext", root);
            }
        }

        /// <summary>
        /// The blank art that the data bundle's visual data point at (Data/Placeholders): a prefab
        /// per kind of view or player attachment with its component, and a sprite, sprite atlas,
        /// material and texture.
        /// </summary>
        private static void RegisterPlaceholders()
        {
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "BlankTexture" };
            var sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = "BlankSprite";
            FrameLoop.RegisterResource("Data/Placeholders/BlankTexture", texture);
            FrameLoop.RegisterResource("Data/Placeholders/BlankSprite", sprite);
            var views = new Dictionary<string, Type>
            {
                { "PawnView", typeof(Source.Game.Objects.Pawns.View.PawnView) },
                { "MenuAvatar", typeof(MenuAvatar) },
                { "MenuAvatarWeapon", typeof(MenuAvatarWeapon) },
                { "VisualWeapon", typeof(Source.Game.Objects.Weapons.VisualWeapon) },
                { "RobotView", typeof(Source.Game.Objects.Robots.View.RobotView) },
                { "Projectile", typeof(Source.Game.Objects.Projectiles.ProjectileFacade) },
                { "PickupObject", typeof(Source.Game.Objects.Pickups.ScheduledPickupObject) },
                { "JetTrail", typeof(Source.Game.VisualEffects.Player.JetpackEffect) },
                { "MenuJetTrail", null },
                { "StoreItem", null },
            };
            // The players' UI attachments (Data/UI/PlayerAttachments): a prefab of each kind.
            foreach (FieldInfo field in typeof(Source.Game.UI.Gameplay.Player.PlayerAttachements).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                views[field.FieldType.Name] = field.FieldType;
            }
            foreach (KeyValuePair<string, Type> view in views)
            {
                using (FrameLoop.PrefabScope())
                {
                    var prefab = new GameObject(view.Key);
                    if (view.Value != null)
                    {
                        var component = (MonoBehaviour)prefab.AddComponent(view.Value);
                        FillReferences(prefab, component);
                        // The avatar's and the robot's views inject themselves through a context of
                        // their own, with their view installer, once loaded; a projectile and the menu
                        // avatar (with its jet-trail attacher) through a context without installers as
                        // soon as it is made.
                        Type installerType = component is Source.Game.Objects.Pawns.View.PawnView ? typeof(Source.Game.Objects.Pawns.View.PawnViewInstaller)
                            : component is Source.Game.Objects.Robots.View.RobotView ? typeof(Source.Game.Objects.Robots.View.RobotViewInstaller) : null;
                        if (installerType != null || component is Source.Game.Objects.Projectiles.ProjectileFacade || component is Source.Game.VisualEffects.Player.JetpackEffect || component is MenuAvatar)
                        {
                            var context = prefab.AddComponent<GameObjectContext>();
                            var installers = new List<MonoInstaller>();
                            if (installerType != null)
                            {
                                installers.Add((MonoInstaller)prefab.AddComponent(installerType));
                                FillReferences(prefab, installers[0]);
                            }
                            Set(context, "_installers", installers);
                            Set(context, "_manualInjection", installerType != null);
                            var components = new List<MonoBehaviour> { component };
                            if (component is MenuAvatar avatar)
                            {
                                components.Add(avatar.JetTrailAttacher);
                            }
                            Source.Game.Objects.Ragdoll ragdoll = prefab.GetComponentInChildren<Source.Game.Objects.Ragdoll>(true);
                            if (ragdoll != null)
                            {
                                // The avatar's ragdoll, injected by its context, with its rig: a body per part under its root.
                                Transform root = ragdoll.transform.Find("_ragDollRoot");
                                Set(ragdoll, "_ragDollTransforms", Enumerable.Range(0, (int)Source.Game.Objects.RagdollPartID.GibCount).Select(part => Child(root.gameObject, ((Source.Game.Objects.RagdollPartID)part).ToString()).AddComponent<Rigidbody>().transform).ToList());
                                components.Add(ragdoll);
                            }
                            Set(context, "_components", components);
                        }
                    }
                    foreach (ParticleSystem particles in prefab.GetComponentsInChildren<ParticleSystem>(true))
                    {
                        // Unity gives every particle system its renderer.
                        particles.gameObject.AddComponent<ParticleSystemRenderer>();
                    }
                    foreach (BezierRibbon ribbon in prefab.GetComponentsInChildren<BezierRibbon>(true))
                    {
                        // The jet trail's ribbon draws its mesh through a filter and renderer of its own.
                        FillReferences(ribbon.gameObject, ribbon);
                    }
                    FrameLoop.RegisterResource("Data/Placeholders/" + view.Key, prefab);
                }
            }
            FrameLoop.RegisterResource("Data/Placeholders/BlankAtlas", new UnityEngine.U2D.SpriteAtlas(sprite) { name = "BlankAtlas" });
            var material = (Material)Activator.CreateInstance(typeof(Material), true);
            FrameLoop.RegisterResource("Data/Placeholders/BlankMaterial", material);
            // The ragdolls' gib settings: a gib prefab per body part, with its material.
            var gibs = ScriptableObject.CreateInstance<Source.Game.Objects.GibSettings>();
            using (FrameLoop.PrefabScope())
            {
                Set(gibs, "_gibPrefabs", Enumerable.Range(0, (int)Source.Game.Objects.RagdollPartID.GibCount).Select(part =>
                {
                    var gib = new GameObject("Gib").AddComponent<Source.Game.Objects.Gib3d>();
                    FillReferences(gib.gameObject, gib);
                    gib.GibRenderer.sharedMaterial = material;
                    return Set(gib, "_partId", (Source.Game.Objects.RagdollPartID)part);
                }).ToList());
            }
            FrameLoop.RegisterResource("Data/Gibs/GibSettings", gibs);
        }

        /// <summary>
        /// A popup prefab: its view with the fields its code reads (the remembered-login list one
        /// entry per profile the account service remembers), and the GameObjectContext that
        /// injects it when the other-menu system opens it.
        /// </summary>
        private static T Popup<T>(GameObject assets) where T : OtherMenu
        {
            GameObject popup = Child(assets, typeof(T).Name);
            T menu = popup.AddComponent<T>();
            if (menu is SBIDLoginSelect)
            {
                var entries = new RememberedLoginEntry[3];
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i] = Child(popup, "LoginEntry" + i).AddComponent<RememberedLoginEntry>();
                    FillReferences(entries[i].gameObject, entries[i]);
                }
                Set(menu, "_loginEntries", entries);
            }
            FillReferences(popup, menu);
            var context = popup.AddComponent<GameObjectContext>();
            Set(context, "_installers", new List<MonoInstaller>());
            Set(context, "_components", new List<MonoBehaviour> { menu });
            return menu;
        }

        /// <summary>
        /// The Boot scene: its SceneContext with BootLoaderInstaller, the boot view with its canvas,
        /// panels, texts, bar and buttons, and the intro video player.
        /// </summary>
        private void BuildBootScene(Scene scene)
        {
            var canvas = new GameObject("BootCanvas");
            GameObject loginPanel = Child(canvas, "LoginPanel");
            GameObject sliderPanel = Child(canvas, "SliderPanel");
            var title = Child(sliderPanel, "Title").AddComponent<TextMeshProUGUI>();
            var description = _description = Child(sliderPanel, "Description").AddComponent<TextMeshProUGUI>();
            var progressBar = Child(sliderPanel, "ProgressBar").AddComponent<Slider>();
            _guestButton = Child(loginPanel, "GuestLoginButton").AddComponent<PressedButton>();
            var midatorButton = Child(loginPanel, "MidatorLoginButton").AddComponent<PressedButton>();
            _guestPressed = false;

            var viewObject = new GameObject("BootView");
            viewObject.SetActive(false);
            _bootView = viewObject.AddComponent<BootView>();
            Set(_bootView, "_title", title);
            Set(_bootView, "_description", description);
            Set(_bootView, "_progressBar", progressBar);
            Set(_bootView, "_loginPanel", loginPanel);
            Set(_bootView, "_sliderPanel", sliderPanel);
            Set(_bootView, "_guestLoginButton", _guestButton);
            Set(_bootView, "_midatorLoginButton", midatorButton);
            Set(_bootView, "_canvas", canvas);
            viewObject.SetActive(true);

            var contextObject = new GameObject("SceneContext");
            contextObject.SetActive(false);
            var sceneContext = contextObject.AddComponent<SceneContext>();
            var installer = contextObject.AddComponent<BootLoaderInstaller>();
            Set(installer, "_view", _bootView);
            Set(installer, "_introVideo", contextObject.AddComponent<VideoPlayer>());
            Set(sceneContext, "_installers", new List<MonoInstaller> { installer });
            Set(sceneContext, "_components", new List<MonoBehaviour>());
            contextObject.SetActive(true);
        }

        /// <summary>
        /// The Gameplay scene: its SceneContext with the Gameplay installers (the HUD's signals and
        /// state, countdowns and respawn prompt, the cameras, the input devices, the laser sight, XP coin,
        /// bounty indicator and ragdoll blood pools, the pickups, the menus' visibility, chat, the kill log,
        /// kill and medal notices, damage numbers, edge indicators, reconnect dialog, blood squibs, killer's
        /// card and in-game menu), fields set as the scene would set them.
        /// </summary>
        private static void BuildGameplayScene(Scene scene)
        {
            var contextObject = new GameObject("SceneContext");
            contextObject.SetActive(false);
            var sceneContext = contextObject.AddComponent<SceneContext>();
            // The scene's event system object, as Unity makes it, with the installer that binds it for the input devices and chat.
            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            var installers = new List<MonoInstaller> { Set(eventSystem.AddComponent<Source.Game.UI.EventSystemInstaller>(), "_eventSystem", eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>()) };
            foreach (Type type in new[] { typeof(GameplaySceneSignalInstaller), typeof(GameplayUISignalInstaller), typeof(CountdownTimerInstaller), typeof(InGameRespawnInstaller),
                typeof(SceneCameraInstaller), typeof(CameraInstaller), typeof(InputDeviceInstaller), typeof(LaserSightInstaller), typeof(XPCoinInstaller), typeof(BountyIndicatorInstaller),
                typeof(RagdollBloodInstaller), typeof(GameplayInstaller), typeof(MenuVisibilityControllerInstaller), typeof(ChatMenuInstaller), typeof(KillLogInstaller), typeof(KillManagerInstaller),
                typeof(AwardManagerInstaller), typeof(DamageNumberInstaller), typeof(SYBEVANScreenRectInstaller), typeof(EdgeIndicatorInstaller), typeof(ReconnectInstaller), typeof(BloodSpurtInstaller),
                typeof(PlayerCardInstaller), typeof(InGameMenuInstaller) })
            {
                installers.Add((MonoInstaller)contextObject.AddComponent(type));
                if (type == typeof(AwardManagerInstaller))
                {
                    // The medals add to the kill notices' score counter.
                    Set(installers[installers.Count - 1], "_awardScore", Get<object>(installers[installers.Count - 2], "_awardScore"));
                    // The medals' art: the blank placeholder sprite under each medal's asset name of the static data the client loaded.
                    var blank = Resources.Load<Sprite>("Data/Placeholders/BlankSprite");
                    Set(installers[installers.Count - 1], "_medalsAtlas", new UnityEngine.U2D.SpriteAtlas(ProjectContext.ProjectContainer.Get<IDataService>().Medals.Select(medal =>
                    {
                        Sprite sprite = Sprite.Create(blank.texture, blank.textureRect, new Vector2(0.5f, 0.5f));
                        sprite.name = medal.Asset;
                        return sprite;
                    }).ToArray()));
                }
                else if (type == typeof(EdgeIndicatorInstaller))
                {
                    // The indicators of players, deaths, pickups and bounties; the bomb's would leave out every other pickup.
                    foreach (string flag in new[] { "_showPlayers", "_showDeath", "_showPickups", "_showBounty" }) Set(installers[installers.Count - 1], flag, true);
                }
                FillReferences(contextObject, installers[installers.Count - 1]);
            }
            // The in-game menu's navigation bar has the three tabs its code reads, each showing its panel.
            var inGameMenu = installers.Find(installer => installer is InGameMenuInstaller);
            var navigationBar = Get<Component>(inGameMenu, "_navigationBar");
            Set(navigationBar, "_tabButtons", new[] { "_scoreboardContentView", "_friendInviteList", "_gameplaySettingsView" }.Select(panel =>
            {
                var tab = Child(navigationBar.gameObject, "Tab").AddComponent<TabButton>();
                var button = tab.gameObject.AddComponent<PressedButton>();
                button.image = tab.gameObject.AddComponent<Image>();
                return Set(Set(tab, "_button", button), "_panel", Get<Component>(inGameMenu, panel).gameObject);
            }).ToArray());
            // The camera rig as the scene holds it: the controller's camera is the orthographic one that its ProCamera2D moves.
            var cameraRig = Get<CameraController>(installers.Find(installer => installer is CameraInstaller), "_cameraControllerPrefab");
            var proCamera = Get<Component>(cameraRig, "_proCamera");
            Camera rigCamera = proCamera.gameObject.AddComponent<Camera>();
            rigCamera.orthographic = true;
            Set(cameraRig, "_camera", rigCamera);
            Set(proCamera, "_gameCamera", rigCamera);
            // The UI camera is orthographic: its size is the UI's half-height.
            Get<SceneCameras>(installers.Find(installer => installer is SceneCameraInstaller), "_sceneCameras").UICamera.orthographic = true;
            // The touch HUD's sticks are scene objects that the scene context injects; their pads are UI rects.
            Joystick[] joysticks = contextObject.GetComponentsInChildren<Joystick>(true);
            foreach (Joystick joystick in joysticks)
            {
                Set(joystick, "_touchPadAreaImage", Child(joystick.gameObject, "Pad").AddComponent<RectTransform>().gameObject.AddComponent<Image>());
            }
            foreach (MonoBehaviour component in contextObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // What the scene holds below two levels: the XP coin's trail mesh, the in-game menu's lists.
                FillReferences(component.gameObject, component);
            }
            Set(sceneContext, "_installers", installers);
            // The scene objects that the scene context injects: the touch HUD's sticks, and those the installers only
            // hand on (their tweens): the score counter and the reconnect dialog.
            Set(sceneContext, "_components", new List<MonoBehaviour>(joysticks) { contextObject.GetComponentInChildren<AwardScore>(true), contextObject.GetComponentInChildren<ReconnectDialog>(true) });
            // The medal prefab's animator, which the medal takes from its own object.
            contextObject.GetComponentInChildren<AwardMedal>(true).gameObject.AddComponent<Animator>();
            contextObject.SetActive(true);
        }

        /// <summary>
        /// Gives each unset serialized reference what the scene or prefab would hold: a component
        /// on an object of its own (with its own references filled in the same way, two levels
        /// deep), a child object, or an asset from Resources.
        /// </summary>
        internal static void FillReferences(GameObject owner, object component, int depth = 0)
        {
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.GetCustomAttribute<SerializeField>() == null && !field.IsPublic) continue;
                if (field.GetValue(component) != null) continue;
                Type type = field.FieldType;
                if (type.IsAbstract && typeof(Component).IsAssignableFrom(type))
                {
                    // A field of a base type holds one of its kinds, e.g. TMP_Text a TextMeshProUGUI.
                    type = Array.Find(type.Assembly.GetTypes(), t => type.IsAssignableFrom(t) && !t.IsAbstract);
                }
                if (type == null || type.IsAbstract) continue;
                if (type.IsArray)
                {
                    // An array that the scene left empty.
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    Object asset = Resources.Load("Settings/" + type.Name, type);
                    if (asset == null)
                    {
                        asset = ScriptableObject.CreateInstance(type);
                        FillReferences(null, asset, depth + 1);
                    }
                    field.SetValue(component, asset);
                }
                else if (owner == null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                {
                    // An asset holds no scene objects.
                }
                else if (type == typeof(GameObject))
                {
                    field.SetValue(component, Child(owner, field.Name));
                }
                else if (type == typeof(Transform))
                {
                    field.SetValue(component, Child(owner, field.Name).transform);
                }
                else if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform) && depth < 2)
                {
                    GameObject child = Child(owner, type.Name);
                    if (typeof(Graphic).IsAssignableFrom(type) || (type.Namespace != null && type.Namespace.StartsWith("Source.Game.UI")))
                    {
                        // Graphics and the game's UI objects have a RectTransform, as every object of a Unity canvas has.
                        child.AddComponent<RectTransform>();
                    }
                    Component created = child.AddComponent(type);
                    field.SetValue(component, created);
                    if (created is SpriteRenderer renderer)
                    {
                        // Its art: the blank placeholder sprite.
                        renderer.sprite = Resources.Load<Sprite>("Data/Placeholders/BlankSprite");
                    }
                    FillReferences(created.gameObject, created, depth + 1);
                    if (created is MonoPoolable && Array.Exists(type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), property => property.IsDefined(typeof(InjectAttribute), true)))
                    {
                        // A pooled prefab that takes injections carries a GameObjectContext, which injects each copy.
                        var context = created.gameObject.AddComponent<GameObjectContext>();
                        Set(context, "_installers", new List<MonoInstaller>());
                        Set(context, "_components", new List<MonoBehaviour> { (MonoBehaviour)created });
                    }
                }
                else if (!typeof(Component).IsAssignableFrom(type) && (typeof(UnityEngine.Object).IsAssignableFrom(type) || ((type.Attributes & TypeAttributes.Serializable) != 0 && type.IsClass && type != typeof(string) && !type.IsArray))
                    && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    // Assets (an audio mixer) and serializable values (a curve), which Unity never
                    // leaves unset.
                    object value = Activator.CreateInstance(type, true);
                    field.SetValue(component, value);
                    if (depth < 2)
                    {
                        FillReferences(null, value, depth + 1);
                    }
                }
            }
        }

        /// <summary>
        /// The netcode settings asset: its entity manifest file is the one NorviRio ships, and the
        /// key that signs loopback connect tokens is made for this run.
        /// </summary>
        private static readonly Dictionary<string, Type> FacadeKinds = new Dictionary<string, Type>
        {
            { "BasePlayerController", typeof(PlayerFacade) },
            { "BotPlayerController", typeof(PlayerFacade) },
            { "FlameEntity", typeof(NeonFlameFacade) },
            { "BombPickup", typeof(BombPickupFacade) },
            { "BombCapturePointEntity", typeof(BombCapturePointFacade) },
            { "FuelCellSpawnerEntity", typeof(FuelCellSpawnerFacade) },
            { "SentryRobot", typeof(NeonRobotFacade) },
            { "DroneRobot", typeof(NeonRobotFacade) },
            { "CharacterEntity", typeof(PawnFacade) },
        };

        private static NeonSettings LoadNeonSettings()
        {
            NeonSettings settings = Resources.Load<NeonSettings>("Settings/NeonSettings") ?? ScriptableObject.CreateInstance<NeonSettings>();
            if (settings.EntityManifestFile == null)
            {
                Set(settings, "_entityManifestFile", Resources.Load<TextAsset>("Neon/EntityManifest"));
            }
            if (settings.EntityManifestAsset == null && settings.EntityManifestFile != null)
            {
                // One entity asset per manifest entry, by spawn ID, with its facade prefab: a plain
                // GameObject with the facade component of its kind and the GameObjectContext that
                // injects it (with the robot's or the pawn's installers). Projectiles come from
                // the projectile pool and the game mode has its bound facade, so they have no prefab.
                var manifest = ScriptableObject.CreateInstance<NeonUnityClient.EntityManifest>();
                manifest.Entities = Array.ConvertAll(JArray.Parse(settings.EntityManifestFile.text).ToObject<JObject[]>(), entry =>
                {
                    var asset = ScriptableObject.CreateInstance<NeonUnityClient.EntityAsset>();
                    asset.TypeName = entry.Value<string>("$type");
                    asset.EntityGUID = entry.Value<string>("GUID");
                    string kind = asset.TypeName.Split(',')[0].Substring("NorviRio.Core.".Length);
                    Type facade = FacadeKinds.TryGetValue(kind, out Type type) ? type : kind.EndsWith("Pickup") ? typeof(NeonPickupFacade) : null;
                    if (facade != null)
                    {
                        using (FrameLoop.PrefabScope())
                        {
                            asset.Facade = new GameObject(entry.Value<string>("Name"));
                            var component = (MonoBehaviour)asset.Facade.AddComponent(facade);
                            FillReferences(asset.Facade, component);
                            var context = asset.Facade.AddComponent<GameObjectContext>();
                            var installers = new List<MonoInstaller>();
                            if (facade == typeof(NeonRobotFacade) || facade == typeof(PawnFacade))
                            {
                                installers.Add(Set(asset.Facade.AddComponent<GameObjectContextInstaller>(), "_context", context));
                                installers.Add((MonoInstaller)asset.Facade.AddComponent(facade == typeof(PawnFacade) ? typeof(PawnFacadeInstaller) : typeof(RobotFacadeInstaller)));
                            }
                            Set(context, "_installers", installers);
                            Set(context, "_components", new List<MonoBehaviour> { component });
                        }
                    }
                    return asset;
                });
                Set(settings, "_entityManifestAsset", manifest);
            }
            if (settings.LoopbackPrivateKey == null || settings.LoopbackPrivateKey.Length == 0)
            {
                Set(settings, "_loopbackPrivateKey", Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
                settings.OnAfterDeserialize();
            }
            return settings;
        }

        /// <summary>
        /// A fresh engine: no live objects, scenes or registered assets, and no framework statics
        /// left from an earlier run in this process.
        /// </summary>
        private static void ResetEngine()
        {
            // The old ticker's finalizer would destroy the next ticker's host.
            if (Container.Ticker != null)
            {
                GC.SuppressFinalize(Container.Ticker);
            }
            FrameLoop.Reset("Boot");
            Container.Ticker = null;
            Container.Logger = null;
            ProjectContext.SceneContainer = null;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static T Set<T>(T target, string fieldName, object value)
        {
            FindField(target, fieldName).SetValue(target, value);
            return target;
        }

        private static T Get<T>(object target, string fieldName)
        {
            return (T)FindField(target, fieldName).GetValue(target);
        }

        private static FieldInfo FindField(object target, string fieldName)
        {
            FieldInfo field = null;
            for (Type type = target.GetType(); type != null && field == null; type = type.BaseType)
            {
                field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            }
            return field;
        }

        private static string FindRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return dir.FullName;
                }
            }
            throw new DirectoryNotFoundException("The project root (Game.csproj) was not found.");
        }
    }
}
