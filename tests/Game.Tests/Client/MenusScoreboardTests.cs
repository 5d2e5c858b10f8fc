/*
 * Tests that drive the in-match scoreboard and the round state bar through their signals, over a
 * MatchHarness match. Board and RowPrefab build the views by setting their private fields by name.
 * ScoreboardScene binds services, signals, a row factory and an eagerly built ScoreboardController
 * into a fresh Container, and only then injects the board. RoundStateBar joins a GameModeFacade to
 * the match's mode and sets the bar's non-public properties from a name-to-value map. Each test
 * changes the match or fires a signal taken from that container, then reads rows, texts or the
 * kept MatchStats.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.Foundation;
using Game.Tests.NorviRio;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Settings;
using Source.Core.FTUE;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Game.Atlases;
using Source.Game.Gameplay;
using Source.Game.Objects.GameMode;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Gameplay;
using Source.Game.UI.RoundStateBar;
using Source.Game.UI.Signals;
using Source.Game.UI.Scoreboard;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The in-match scoreboard over a team match of the game's own rules, bound as the in-game
    /// menu installer binds it.
    /// </summary>
    [Collection("Engine")]
    public sealed class MenusScoreboardTests : IDisposable
    {
        /// <summary>
        /// Game mode IDs handed to MatchHarness; the team tests use TeamDeathmatchID and the lobby
        /// header test uses FreeForAllID.
        /// </summary>
        private const int FreeForAllID = 1;
        private const int TeamDeathmatchID = 2;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own EngineState and
        /// disposes it through Dispose; the "Engine" collection keeps these tests from running in
        /// parallel with others in it.
        /// </summary>
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        /// <summary>
        /// Makes a named child GameObject under parent and returns a new T on it; this is how the
        /// views' text and button fields are filled.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// The row is built inside FrameLoop.PrefabScope and given to ScoreboardEntryFactory as the
        /// template for every row the controller creates.
        /// </summary>
        private static ScoreboardEntryView RowPrefab()
        {
            using (FrameLoop.PrefabScope())
            {
                var row = new GameObject("Scoreboard Row");
                ScoreboardEntryView view = row.AddComponent<ScoreboardEntryView>();
                EngineState.SetField(view, "_titleText", Child<TextMeshProUGUI>(row, "Name"));
                EngineState.SetField(view, "_scoreText", Child<TextMeshProUGUI>(row, "Score"));
                EngineState.SetField(view, "_killsText", Child<TextMeshProUGUI>(row, "Kills"));
                return view;
            }
        }

        /// <summary>
        /// The two team content transforms are standalone GameObjects, not children of root; the
        /// first test uses Assert.Same against these exact transforms to tell which team a row was
        /// placed under.
        /// </summary>
        private static ScoreboardView Board()
        {
            var root = new GameObject("Scoreboard");
            ScoreboardView board = root.AddComponent<ScoreboardView>();
            EngineState.SetField(board, "_contentTeamA", new GameObject("Team A").transform);
            EngineState.SetField(board, "_contentTeamB", new GameObject("Team B").transform);
            EngineState.SetField(board, "_scoreTeamA", Child<TextMeshProUGUI>(root, "Score A"));
            EngineState.SetField(board, "_scoreTeamB", Child<TextMeshProUGUI>(root, "Score B"));
            EngineState.SetField(board, "_titleTeamA", Child<TextMeshProUGUI>(root, "Title A"));
            EngineState.SetField(board, "_titleTeamB", Child<TextMeshProUGUI>(root, "Title B"));
            EngineState.SetField(board, "_layoutTeamB", new GameObject("Layout B"));
            EngineState.SetField(board, "_gameOverLocation", new GameObject("Game Over").transform);
            EngineState.SetField(board, "_joinButtonTeamA", Child<Button>(root, "Join A"));
            EngineState.SetField(board, "_joinButtonTeamB", Child<Button>(root, "Join B"));
            EngineState.SetField(board, "_joinButtonSpectator", Child<Button>(root, "Spectate"));
            return board;
        }

        /// <summary>The scoreboard's bindings as the in-game menu installer makes them, over a match.</summary>
        private static Container ScoreboardScene(MatchHarness match, ScoreboardView board)
        {
            var container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(new RecordingLog());
            // The fake client service gets a map from member name to value, so its GameInstance
            // returns this match's game.
            container.Bind<IArmajetClientService>().AsSingle(FakeService<IArmajetClientService>.Create(new Dictionary<string, object> { { nameof(IArmajetClientService.GameInstance), match.Game } }));
            container.Bind<IDataService>().AsSingle<IDataService>(match.Data);
            container.Bind<ICoroutine>().AsSingle(FakeService<ICoroutine>.Create(new Dictionary<string, object>()));
            container.Bind<CustomColors>().AsSingle(ScriptableObject.CreateInstance<CustomColors>());
            container.Bind<BuildSettings>().AsSingle(new BuildSettings(null, null, null, new FeatureSettings(), null, null, null));
            container.Bind<MatchStats>().AsSingle(new MatchStats());
            container.Bind<IBadgeAtlas>().AsSingle<IBadgeAtlas>(new BadgeAtlas(new SpriteAtlas()));
            container.Bind<IRankAtlas>().AsSingle<IRankAtlas>(new RankAtlas(new SpriteAtlas()));
            container.Bind<ClanAtlas>().AsSingle(new ClanAtlas(new SpriteAtlas()));
            // BindSelf is generic, so each signal type is bound by building the method for that
            // Type through reflection; the tests later fire signals fetched from this same
            // container.
            foreach (Type signal in new[] { typeof(PlayerCreatedSignal), typeof(PlayerDestroyedSignal), typeof(PawnKilledSignal), typeof(TeamScoreChangedSignal), typeof(GameStateChangedSignal), typeof(GameModeChangedSignal), typeof(ActivateScoreboardSignal), typeof(RequestJoinSignal), typeof(RequestSpectateSignal) })
            {
                typeof(IContainer).GetMethod(nameof(IContainer.BindSelf)).MakeGenericMethod(signal).Invoke(container, null);
            }

            container.Bind<IFactory<ScoreboardEntryView>>().AsSingle(new ScoreboardEntryFactory(RowPrefab(), 0));
            container.Bind<ScoreboardHeaderView>().AsSingle(new GameObject("Header").AddComponent<ScoreboardHeaderView>());
            container.Bind<ScoreboardView>().AsSingle(board);
            // The controller gets the board as its argument and is marked non-lazy, so
            // CreateNoNLazyObjects builds it at once and it is listening before any test fires a
            // signal.
            container.Bind<ScoreboardController>().AsSingle().WithArguments(board).NonLazy();
            container.CreateNoNLazyObjects();
            // The board is injected only after every binding, the controller included, exists.
            container.Inject(board);
            return container;
        }

        [Fact]
        public void TheScoreboardFollowsThePlayersTeamsAndScoresOfTheMatch()
        {
            var match = new MatchHarness(TeamDeathmatchID);
            BotPlayerController first = match.AddBot(GameTeam.Team1);
            BotPlayerController second = match.AddBot(GameTeam.Team2);
            // The mode may balance the teams its own way; one player ends on each side.
            BotPlayerController alpha = first.Team == GameTeam.Team2 ? second : first;
            // If first landed on Team2 the roles swap; the assertion below then holds only if the
            // mode split the two bots across the teams.
            BotPlayerController bravo = alpha == first ? second : first;
            Assert.Equal(GameTeam.Team2, bravo.Team);

            ScoreboardView board = Board();
            Container container = ScoreboardScene(match, board);
            var controller = container.Get<ScoreboardController>();

            // The players of the match show once the scoreboard is opened.
            container.Get<ActivateScoreboardSignal>().Fire(true);

            // Opening the board yields one row per player, keyed by PlayerID.
            Assert.Equal(2, controller.Entries.Count);
            ScoreboardEntryView alphaRow = controller.Entries[alpha.PlayerID];
            ScoreboardEntryView bravoRow = controller.Entries[bravo.PlayerID];
            Assert.Equal(alpha.Name, alphaRow.Title);
            // Field reads the board's private transform, so the check is on which container the
            // row was parented under, not on its name.
            Assert.Same(MenusLoginTests.Field<Transform>(board, "_contentTeamA"), alphaRow.transform.parent);
            Assert.Same(MenusLoginTests.Field<Transform>(board, "_contentTeamB"), bravoRow.transform.parent);

            // A point for Bravo as the match reports it.
            bravo.Score = 3;
            // Both the player score and the mode score are changed before the signal fires, so the
            // values read when it is handled are already the new ones; the signal carries the same
            // 1.
            match.Mode.Team2Score = 1;
            container.Get<TeamScoreChangedSignal>().Fire(GameTeam.Team2, 1);

            Assert.Equal(3, bravoRow.Score);
            Assert.Equal("1", MenusLoginTests.Field<TMP_Text>(board, "_scoreTeamB").text);

            // At the end the board is kept for the lobby.
            container.Get<GameStateChangedSignal>().Fire(GameState.GameOver);
            // On GameOver the controller fills the bound MatchStats; Teams[1] is the second team,
            // Bravo's, holding its one player with score 3.
            MatchStats stats = container.Get<MatchStats>();
            Assert.Equal(ScoreboardViewLayout.TwoTeam, stats.Layout);
            Assert.Equal("1", stats.Teams[1].Score);
            Assert.Equal(3, Assert.Single(stats.Teams[1].Players).Score);
        }

        [Fact]
        public void AFreeForAllBoardKeptForTheLobbyKeepsItsOwnHeader()
        {
            var match = new MatchHarness(FreeForAllID);
            // A single bot, added with no team, in the free-for-all mode.
            match.AddBot();
            Container container = ScoreboardScene(match, Board());
            container.Get<ActivateScoreboardSignal>().Fire(true);
            container.Get<GameStateChangedSignal>().Fire(GameState.GameOver);

            // The lobby's board is built again from what the match kept.
            ScoreboardView lobby = Board();
            container.Inject(lobby);
            lobby.Populate(container.Get<MatchStats>());

            // The free-for-all header title, checked on the lobby's board rather than the in-match
            // one.
            Assert.Equal("PLAYERS", MenusLoginTests.Field<TMP_Text>(lobby, "_titleTeamA").text);
        }

        /// <summary>The round state bar over a match's mode, with the services its scene gives it.</summary>
        private static RoundStateBarView RoundStateBar(MatchHarness match, Dictionary<string, object> clientValues, out Container container, out GameModeFacade facade)
        {
            container = new Container();
            container.Bind<ISBMLog>().AsSingle<ISBMLog>(new RecordingLog());
            // clientValues is passed as is; the last test adds GameInstance to this same
            // dictionary after Initialize and expects the bar to see it afterwards.
            IArmajetClientService client = FakeService<IArmajetClientService>.Create(clientValues);
            foreach (Type signal in new[] { typeof(GameStateChangedSignal), typeof(RoundChangedSignal), typeof(TeamScoreChangedSignal), typeof(GameTimerChangedSignal), typeof(GameModeChangedSignal), typeof(MapChangedSignal), typeof(CustomGameHostChangedSignal), typeof(PostGameTickSignal) })
            {
                typeof(IContainer).GetMethod(nameof(IContainer.BindSelf)).MakeGenericMethod(signal).Invoke(container, null);
            }

            // The mode's facade, as the match's entity spawns it.
            facade = new GameModeFacade();
            // The facade is injected before SetEntity ties it to the match's mode.
            container.Inject(facade);
            facade.SetEntity((Neon.Core.Entities.INetworkedEntity)match.Mode);

            // The bar, with the services its scene gives it.
            var root = new GameObject("Round State Bar");
            RoundStateBarView bar = root.AddComponent<RoundStateBarView>();
            EngineState.SetField(bar, "_friendlyScore", Child<TextMeshProUGUI>(root, "Friendly"));
            EngineState.SetField(bar, "_enemyScore", Child<TextMeshProUGUI>(root, "Enemy"));
            EngineState.SetField(bar, "_clockText", Child<TextMeshProUGUI>(root, "Clock"));
            // Signals the tests fire come from the container; the others are new instances that
            // nothing fires.
            var properties = new Dictionary<string, object>
            {
                { "SetScoreDisplaySignal", new SetScoreDisplaySignal() },
                { "GameStateChangedSignal", container.Get<GameStateChangedSignal>() },
                { "TeamScoreChangedSignal", container.Get<TeamScoreChangedSignal>() },
                { "ClientService", client },
                { "GameModeFacade", facade },
                { "PlayerCreatedSignal", new PlayerCreatedSignal() },
                { "GameplayUIStateChangeSignal", new GameplayUIStateChangeSignal() },
                { "FTUEService", new FTUEService() },
                { "FTUEStepChangedSignal", new FTUEStepChangedSignal() },
                { "GameTimerChangedSignal", container.Get<GameTimerChangedSignal>() },
                { "CozyBarActiveSignal", new CozyBarActiveSignal() }
            };
            foreach (KeyValuePair<string, object> property in properties)
            {
                // The bar's dependencies are non-public instance properties, set by name in place
                // of an injection.
                typeof(RoundStateBarView).GetProperty(property.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bar, property.Value);
            }
            return bar;
        }

        [Fact]
        public void TheRoundStateBarShowsTheTeamScoresTheModeReports()
        {
            var match = new MatchHarness(TeamDeathmatchID);
            // Team1 holds 2 and Team2 holds 4 before the bar starts, so Initialize must read them
            // from the mode.
            match.Mode.Team1Score = 2;
            match.Mode.Team2Score = 4;

            RoundStateBarView bar = RoundStateBar(match, new Dictionary<string, object> { { nameof(IArmajetClientService.GameInstance), match.Game } }, out Container container, out GameModeFacade facade);
            TMP_Text friendly = MenusLoginTests.Field<TextMeshProUGUI>(bar, "_friendlyScore");
            TMP_Text enemy = MenusLoginTests.Field<TextMeshProUGUI>(bar, "_enemyScore");
            // The texts are read after the setup but before Initialize, which fills them.
            bar.Initialize();

            // With this client, Team1 is shown as the friendly side and Team2 as the enemy.
            Assert.Equal("2", friendly.text);
            Assert.Equal("4", enemy.text);

            // A goal for the local side arrives as the mode's spawn or snapshot reports it.
            match.Mode.Team1Score = 3;
            // No score signal is fired here; the new Team1 score of 3 reaches the bar through the
            // facade's spawn handling.
            facade.OnEntitySpawned();
            Assert.Equal("3", friendly.text);

            // The clock counts down whole seconds from the mode's timer.
            container.Get<GameTimerChangedSignal>().Fire(61.2);
            // The 61.2 seconds are expected to show as 62 whole seconds, which is 1 minute and 2
            // seconds, "1:02".
            Assert.Equal("1:02", MenusLoginTests.Field<TextMeshProUGUI>(bar, "_clockText").text);
        }

        [Fact]
        public void TheRoundStateBarSetUpBeforeTheMatchIsJoinedShowsTheScoresThatFollow()
        {
            var match = new MatchHarness(TeamDeathmatchID);
            // An empty map, so at Initialize the client has no game instance yet.
            var client = new Dictionary<string, object>();
            RoundStateBarView bar = RoundStateBar(match, client, out Container container, out _);
            bar.Initialize();

            // The game instance appears only after Initialize, as it would once the match is
            // joined.
            client[nameof(IArmajetClientService.GameInstance)] = match.Game;
            // Team1's score of 3 arrives by signal alone, with the mode's own score left
            // untouched.
            container.Get<TeamScoreChangedSignal>().Fire(GameTeam.Team1, 3);

            Assert.Equal("3", MenusLoginTests.Field<TMP_Text>(bar, "_friendlyScore").text);
        }
    }
}
