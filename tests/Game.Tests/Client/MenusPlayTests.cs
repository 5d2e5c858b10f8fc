/*
 * Exercises the Play panel and the custom game screen by building their GameObjects by hand,
 * setting their private fields and injected properties through reflection helpers, then pressing
 * buttons and reading what a recording proxy of INeonService captured. Each setup binds a new
 * proxy into a new container and stores its recorder in _neon, so assertions read the arguments of
 * the last call made under a method name. Roots are built inactive and activated only once their
 * fields are set, so that Awake and OnEnable, which Unity runs on activation, find them wired.
 * Initialize is called only after every property is injected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Tests.Foundation;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Source.Core.ArmajetClientService;
using Source.Core.Audio;
using Source.Core.Caches;
using Source.Core.NeonService;
using Source.Core.Settings;
using Source.Core.ThirdParty.Telemetry;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses.Game;
using Source.Game.Home.Play;
using Source.Game.UI;
using Source.Game.UI.InviteFriends;
using Source.Game.UI.Menus.CustomGames;
using Source.Game.UI.Menus.Settings;
using SYBEVAN.DependencyInjection.Containers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The Play panel's buttons, and the custom game screen it opens, as they hand the player's
    /// choice to the NeonService.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusPlayTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        /// <summary>
        /// One log shared by the telemetry service, the data service and, in the missing-map test,
        /// the container's static logger.
        /// </summary>
        private readonly RecordingLog _log = new RecordingLog();
        /// <summary>
        /// Replaced by each setup through Create's out parameter, so it always holds the recorder
        /// of the screen built last in the test.
        /// </summary>
        private MenusRecordingService<INeonService> _neon;

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// Presses by raising the pointer-down event directly, with event data built on the current
        /// EventSystem, instead of a full click.
        /// </summary>
        private static void Press(PressedButton button)
        {
            button.OnPointerDown(new PointerEventData(EventSystem.current));
        }

        [Fact]
        public void PlayAsksTheMatchmakerOfThePlayersRegionAndLocksTheJoinButtonsUntilItFails()
        {
            // The EU region here is what the assertion below expects to reach
            // ConnectViaMatchmaking.
            var profile = new ProfileData { UserID = 7, Region = Region.EU };
            var container = new Container();
            container.Bind<INeonService>().AsSingle(MenusRecordingService<INeonService>.Create(out _neon));
            var requesting = new RequestingGameSignal();
            var failed = new RequestingGameFailedSignal();
            // GetUninitializedObject creates the settings without running any constructor, so
            // every field holds its default value.
            var userSettings = (UserSettingsData)RuntimeHelpers.GetUninitializedObject(typeof(UserSettingsData));

            var root = new GameObject("Play Panel");
            root.SetActive(false);
            PlayView view = root.AddComponent<PlayView>();
            PressedButton play = MenusBadgesTests.Child<PressedButton>(root, "Play");
            PressedButton custom = MenusBadgesTests.Child<PressedButton>(root, "Custom Games");
            PressedButton loopback = MenusBadgesTests.Child<PressedButton>(root, "Loopback");
            // Private serialized fields are set by reflection while the root is still inactive.
            EngineState.SetField(view, "_playButton", play);
            EngineState.SetField(view, "_customGamesButton", custom);
            EngineState.SetField(view, "_loopbackButton", loopback);
            root.SetActive(true);

            MenusBadgesBackend.Inject(view, "NeonService", container.Get<INeonService>());
            // Only FeatureSettings is given a real instance; every other constructor argument is
            // null.
            MenusBadgesBackend.Inject(view, "BuildSettings", new BuildSettings(null, null, null, new FeatureSettings(), null, null, null));
            MenusBadgesBackend.Inject(view, "UserSettingsData", userSettings);
            MenusBadgesBackend.Inject(view, "AudioService", FakeService<IAudioService>.Create(new Dictionary<string, object>()));
            // The player cache answers UserData with the profile above, which carries the region
            // that the asserted call must use.
            MenusBadgesBackend.Inject(view, "PlayerCache", FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { nameof(IPlayerCache.UserData), new UserData { Profile = profile } } }));
            MenusBadgesBackend.Inject(view, "TelemetryService", new TelemetryService(_log));
            MenusBadgesBackend.Inject(view, "GameStateChangedSignal", new GameStateChangedSignal());
            MenusBadgesBackend.Inject(view, "RequestingGameSignal", requesting);
            MenusBadgesBackend.Inject(view, "RequestingGameFailedSignal", failed);
            ((SYBEVAN.DependencyInjection.IInitialize)view).Initialize();

            // Initialize, called just above, runs only after all nine properties are injected.
            Press(play);
            // Last returns the argument array of the newest ConnectViaMatchmaking call, or null if
            // none was recorded, so this checks exactly one argument, the profile's region.
            Assert.Equal(new object[] { Region.EU }, _neon.Last(nameof(INeonService.ConnectViaMatchmaking)));

            // While the game is requested no second request can start; a refusal frees them.
            requesting.Fire();
            Assert.False(play.interactable);
            Assert.False(custom.interactable);
            // The failure signal carries a message; firing it must make the join buttons
            // interactable again.
            failed.Fire("No game server is available.");
            Assert.True(play.interactable);
            Assert.True(loopback.interactable);
        }

        /// <summary>The custom game screen on the given static data; answers its create button.</summary>
        private Button CustomGameScreen(JObject staticData, out DataService data, out Dictionary<string, IteratingListView> views)
        {
            // The static data is round-tripped through a JSON string so the edited JObject is
            // deserialized into StaticData before the service is configured with it.
            data = new DataService(_log);
            data.Configure(JsonConvert.DeserializeObject<StaticData>(staticData.ToString()));
            // NA is the region that the create call's first argument must carry.
            var profile = new ProfileData { UserID = 7, Region = Region.NA };
            var container = new Container();
            container.Bind<INeonService>().AsSingle(MenusRecordingService<INeonService>.Create(out _neon));
            var context = new CustomGameContext();

            var root = new GameObject("Create Custom Game");
            root.SetActive(false);
            CreateCustomGameController controller = root.AddComponent<CreateCustomGameController>();
            views = new Dictionary<string, IteratingListView>();
            // Five list views, each with Next, Previous and a value text, are set on the
            // controller under their field names and returned under the same keys, so tests can
            // click a list's buttons.
            foreach (string field in new[] { "_regionView", "_gameTypeView", "_gameModeView", "_playerCountView", "_gameMapView" })
            {
                var option = new GameObject(field);
                option.transform.SetParent(root.transform);
                IteratingListView view = option.AddComponent<IteratingListView>();
                EngineState.SetField(view, "_nextButton", MenusBadgesTests.Child<Button>(option, "Next"));
                EngineState.SetField(view, "_previousButton", MenusBadgesTests.Child<Button>(option, "Previous"));
                EngineState.SetField(view, "_text", MenusBadgesTests.Child<TextMeshProUGUI>(option, "Value"));
                EngineState.SetField(controller, field, view);
                views[field] = view;
            }
            Button create = MenusBadgesTests.Child<Button>(root, "Create");
            EngineState.SetField(controller, "_createGameButton", create);
            EngineState.SetField(controller, "_allowSpectatorsButton", MenusBadgesTests.Child<ToggleButton>(root, "Spectators"));
            EngineState.SetField(controller, "_inviteList", MenusBadgesTests.Child<FriendInviteList>(root, "Invites"));
            root.SetActive(true);

            MenusBadgesBackend.Inject(controller, "NeonService", container.Get<INeonService>());
            MenusBadgesBackend.Inject(controller, "DataService", data);
            MenusBadgesBackend.Inject(controller, "PlayerCache", FakeService<IPlayerCache>.Create(new Dictionary<string, object> { { nameof(IPlayerCache.UserData), new UserData { Profile = profile } } }));
            MenusBadgesBackend.Inject(controller, "CustomGameContext", context);
            // Initialize runs after all four properties are injected, while the root is already
            // active.
            controller.Initialize();
            return create;
        }

        [Fact]
        public void CreatingACustomGameSendsTheChosenModeMapSizeAndPrivacy()
        {
            // The data service is returned so the expected mode can be computed from the same
            // configured data.
            Button create = CustomGameScreen(MenusBadgesTests.ShippedStaticData(), out DataService data, out Dictionary<string, IteratingListView> views);

            // The player picks a private game of the shipped data's second visible mode, for 4.
            MenusLoginTests.Click(MenusLoginTests.Field<Button>(views["_gameTypeView"], "_nextButton"));
            // One Next on the mode list moves its choice from index 0 to 1.
            MenusLoginTests.Click(MenusLoginTests.Field<Button>(views["_gameModeView"], "_nextButton"));
            MenusLoginTests.Click(MenusLoginTests.Field<Button>(views["_playerCountView"], "_nextButton"));
            MenusLoginTests.Click(create);

            // The expected mode is taken the same way as the list's choice: the visible modes in
            // order, index 1.
            GameMode mode = data.GameModes.Where(g => g.IsVisible).ToList()[1];
            object[] call = _neon.Last(nameof(INeonService.CreateCustomGame));
            Assert.Equal(Region.NA, call[0]);
            var parameters = (CustomGameParameters)call[1];
            Assert.Equal(mode.ID, parameters.GameModeID);
            // No map was picked, so the first parsed map ID of the chosen mode is expected.
            Assert.Equal(mode.ParsedMapIDs[0], parameters.MapID);
            // One Next on the player count list gives 4.
            Assert.Equal(4, parameters.MaxPlayerCount);
            Assert.True(parameters.IsPrivate);
        }

        [Fact]
        public void ACustomGameIsCreatedOnTheListedMapWhenTheModeNamesAMissingMapBeforeIt()
        {
            // The JObject is edited before it is handed to the screen builder.
            JObject staticData = MenusBadgesTests.ShippedStaticData();
            // Free For All names a map that the data does not have before Temple.
            staticData["gamemodes"][0]["map_list"] = "9,2";
            // The container's static logger is pointed at the recording log before the screen is
            // built.
            Container.Logger = _log;
            Button create = CustomGameScreen(staticData, out _, out _);

            // Create is clicked with every list left at its first choice.
            MenusLoginTests.Click(create);

            var parameters = (CustomGameParameters)_neon.Last(nameof(INeonService.CreateCustomGame))[1];
            // The expected map ID 2 is the second entry of the edited map list.
            Assert.Equal(1, parameters.GameModeID);
            Assert.Equal(2, parameters.MapID);
        }
    }
}
