/*
 * Mirrors the game instance's players into ScoreboardView rows, held in a map from player ID to
 * row so each player keeps one row across updates. Initialize subscribes to the match signals and
 * refreshes once. Joins, leaves, kills, team score and mode changes each run a full Refresh, as
 * does showing the board. A Refresh sorts the players, then reuses, moves or adds their rows, then
 * removes the rows of players who are gone. Every use of an injected member checks it for null
 * first. Dispose unsubscribes the same handlers that Initialize registered.
 */
using System;
using System.Collections.Generic;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.Util;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Gameplay;
using Source.Game.Objects.Players.Client;
using SYBEVAN.DependencyInjection;

namespace Source.Game.UI.Scoreboard
{
    /// <summary>
    /// Keeps the in-match scoreboard in step with the match: a row per player of the game
    /// instance, in its team's list and ordered by score, the team titles and scores, and the
    /// header. Players joining or leaving, kills, score changes and the scoreboard being shown
    /// refresh it; at game over the board is copied into the match stats and moved to its
    /// round-over place.
    /// </summary>
    public sealed class ScoreboardController : IInitialize, IDisposable
    {
        /// <summary>
        /// Fixed list titles: the two team lists in team modes, or the single list otherwise.
        /// </summary>
        private const string Team1Title = "ALPHA";
        private const string Team2Title = "BRAVO";
        private const string FreeForAllTitle = "PLAYERS";

        private readonly ScoreboardView _view;
        /// <summary>
        /// Only rows the view actually created are stored here, keyed by the player ID each row
        /// also carries.
        /// </summary>
        private readonly Dictionary<int, ScoreboardEntryView> _entries = new Dictionary<int, ScoreboardEntryView>();

        [Inject] private IArmajetClientService ClientService { get; set; }
        [Inject] private PlayerCreatedSignal PlayerCreatedSignal { get; set; }
        [Inject] private PlayerDestroyedSignal PlayerDestroyedSignal { get; set; }
        [Inject] private PawnKilledSignal PawnKilledSignal { get; set; }
        [Inject] private TeamScoreChangedSignal TeamScoreChangedSignal { get; set; }
        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private GameModeChangedSignal GameModeChangedSignal { get; set; }
        [Inject] private ActivateScoreboardSignal ActivateScoreboardSignal { get; set; }
        [Inject] private ScoreboardHeaderView Header { get; set; }
        [Inject] private CustomColors CustomColors { get; set; }
        [Inject] private IDataService DataService { get; set; }
        [Inject] private MatchStats MatchStats { get; set; }

        public ScoreboardController(ScoreboardView view)
        {
            _view = view;
        }

        /// <summary>
        /// The rows shown, by player ID.
        /// </summary>
        public IReadOnlyDictionary<int, ScoreboardEntryView> Entries => _entries;

        public void Initialize()
        {
            // A signal the container did not inject is skipped, so its event never refreshes the
            // board.
            PlayerCreatedSignal?.Register(OnPlayerChanged);
            PlayerDestroyedSignal?.Register(OnPlayerChanged);
            PawnKilledSignal?.Register(OnPawnKilled);
            TeamScoreChangedSignal?.Register(OnTeamScoreChanged);
            GameStateChangedSignal?.Register(OnGameStateChanged);
            GameModeChangedSignal?.Register(OnGameModeChanged);
            ActivateScoreboardSignal?.Register(OnScoreboardActivated);

            // The first build; it does nothing until a game instance exists, and later signals
            // fill the board then.
            Refresh();
        }

        public void Dispose()
        {
            PlayerCreatedSignal?.UnRegister(OnPlayerChanged);
            PlayerDestroyedSignal?.UnRegister(OnPlayerChanged);
            PawnKilledSignal?.UnRegister(OnPawnKilled);
            TeamScoreChangedSignal?.UnRegister(OnTeamScoreChanged);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            GameModeChangedSignal?.UnRegister(OnGameModeChanged);
            ActivateScoreboardSignal?.UnRegister(OnScoreboardActivated);

            // Unsubscribing first means no handler can refresh the board after the map is cleared.
            _entries.Clear();
        }

        /// <summary>
        /// Rebuilds the board from the game instance's players and scores.
        /// </summary>
        public void Refresh()
        {
            NorviRioCore game = ClientService?.GameInstance;
            // Without a view or a game instance nothing changes, and rows of players who left stay
            // until a later refresh.
            if (_view == null || game == null)
            {
                return;
            }

            IGameMode mode = game.GameMode;
            // A missing game mode counts as free-for-all.
            bool isTeamBased = mode != null && mode.IsTeamBased;
            _view.SetLayout(isTeamBased ? ScoreboardViewLayout.TwoTeam : ScoreboardViewLayout.FreeForAll);

            RefreshTeams(mode, isTeamBased);
            RefreshHeader(mode);

            // The players are copied so that sorting never reorders the game's own list. A null
            // list sorts as empty, which removes every row below.
            List<BasePlayerController> players = new List<BasePlayerController>(game.Players ?? new List<BasePlayerController>());
            // Players are sorted by score, highest first, with ties broken by lower player ID. For
            // example, IDs 7 and 3 on 10 points and ID 5 on 20 points sort as 5, 3, 7.
            players.Sort((a, b) => b.Score != a.Score ? b.Score.CompareTo(a.Score) : a.PlayerID.CompareTo(b.PlayerID));

            var present = new HashSet<int>();
            // The next free position in each list: 0 for Team 1 or free-for-all, 1 for Team 2.
            var orderInList = new int[2];

            for (int i = 0; i < players.Count; i++)
            {
                BasePlayerController player = players[i];
                if (player == null)
                {
                    continue;
                }

                int playerID = player.PlayerID;
                // Only Team 2 players in a team mode go to list 1; Team 1, None and every
                // free-for-all player go to list 0.
                int listIndex = isTeamBased && player.Team == GameTeam.Team2 ? 1 : 0;
                present.Add(playerID);

                // A null row stored under the ID counts as missing and gets replaced.
                if (!_entries.TryGetValue(playerID, out ScoreboardEntryView entry) || entry == null)
                {
                    entry = _view.AddElement(listIndex);
                    if (entry == null)
                    {
                        // If the view cannot add a row, the player is left off the board this
                        // time, but is still marked present so nothing is removed on their
                        // account.
                        continue;
                    }

                    entry.PlayerID = playerID;
                    _entries[playerID] = entry;
                }
                else
                {
                    // An existing row is moved every time, so a player who changes team lands in
                    // the other list.
                    _view.MoveElement(entry, listIndex);
                }

                Populate(entry, player, game.LocalPlayer);
                // Positions follow the sort order within each list. For example, the first Team 2
                // player gets position 0 and the next gets 1, whatever their overall rank.
                ScoreboardView.SetElementIndex(entry, orderInList[listIndex]++);
            }

            // Removals are gathered first and applied afterwards, because the map cannot change
            // while it is being enumerated.
            var gone = new List<int>();
            foreach (KeyValuePair<int, ScoreboardEntryView> pair in _entries)
            {
                if (!present.Contains(pair.Key))
                {
                    gone.Add(pair.Key);
                }
            }

            for (int i = 0; i < gone.Count; i++)
            {
                _view.RemoveElement(_entries[gone[i]]);
                _entries.Remove(gone[i]);
            }

            BasePlayerController local = game.LocalPlayer;
            // A missing local player, or one on no team, counts as spectating.
            bool isSpectating = local == null || local.Team == GameTeam.None;
            // Spectators get the join buttons, and the second flag is set only in team modes.
            // Players get the spectate button instead.
            _view.SetJoinButtonsActive(isSpectating, isSpectating && isTeamBased);
            _view.SetSpectateButtonActive(!isSpectating);
        }

        /// <summary>
        /// Copies the player's stats and clan into the row; its setters also show them. A null clan
        /// tag is passed as an empty string.
        /// </summary>
        private void Populate(ScoreboardEntryView entry, BasePlayerController player, BasePlayerController localPlayer)
        {
            entry.BadgeID = player.BadgeID;
            entry.Rank = player.LevelID;
            entry.Title = player.Name;
            entry.Score = player.Score;
            entry.Kills = player.Kills;
            entry.Deaths = player.Deaths;
            entry.Assists = player.Assists;
            entry.SetClan(player.ClanTag ?? string.Empty, player.ClanSymbol, player.ClanColor1, player.ClanColor2);

            // Colours are left unchanged when no palette was injected.
            if (CustomColors != null)
            {
                // The local player is found by matching player ID, not by object reference.
                bool isLocal = localPlayer != null && localPlayer.PlayerID == player.PlayerID;
                entry.TextColor = isLocal ? CustomColors.LocalPlayerAlias.Text : CustomColors.White;
                entry.BackgroundColor = isLocal ? CustomColors.LocalPlayerAlias.Background : TeamColor(player.Team);
            }
        }

        /// <summary>
        /// Sets the titles and scores of the lists. Free-for-all shows one title and an empty
        /// score.
        /// </summary>
        private void RefreshTeams(IGameMode mode, bool isTeamBased)
        {
            if (isTeamBased)
            {
                _view.SetTitle(Team1Title, 0);
                _view.SetTitle(Team2Title, 1);
                _view.SetScore((mode?.Team1Score ?? 0).ToString(), 0);
                _view.SetScore((mode?.Team2Score ?? 0).ToString(), 1);

                if (CustomColors != null)
                {
                    _view.SetTitleScoreColor(CustomColors.ScoreboardTeam1, 0);
                    _view.SetTitleScoreColor(CustomColors.ScoreboardTeam2, 1);
                }
            }
            else
            {
                _view.SetTitle(FreeForAllTitle, 0);
                _view.SetScore(string.Empty, 0);
            }
        }

        /// <summary>
        /// Puts the mode name and map name in the header. A missing mode info or map shows as empty
        /// text, and nothing happens without a header or mode.
        /// </summary>
        private void RefreshHeader(IGameMode mode)
        {
            if (Header == null || mode == null)
            {
                return;
            }

            Map map = DataService != null ? DataService.GetMap(mode.MapID) : null;
            Header.SetHeader(mode.ModeInfo != null ? mode.ModeInfo.Name : string.Empty, map != null ? map.Name : string.Empty);
        }

        /// <summary>
        /// Only called with CustomColors present. Team 1 and Team 2 get their scoreboard colours;
        /// any other team gets black.
        /// </summary>
        private UnityEngine.Color TeamColor(GameTeam team)
        {
            switch (team)
            {
                case GameTeam.Team1:
                    return CustomColors.ScoreboardTeam1;
                case GameTeam.Team2:
                    return CustomColors.ScoreboardTeam2;
                default:
                    return CustomColors.Black;
            }
        }

        #region Event Handlers

        /// <summary>
        /// The handlers ignore their arguments and rebuild the whole board.
        /// </summary>
        private void OnPlayerChanged(PlayerFacade player)
        {
            Refresh();
        }

        private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator, KillInfo info)
        {
            Refresh();
        }

        private void OnTeamScoreChanged(GameTeam team, int score)
        {
            Refresh();
        }

        private void OnGameModeChanged(int modeID)
        {
            Refresh();
        }

        /// <summary>
        /// Hiding the board does not refresh it.
        /// </summary>
        private void OnScoreboardActivated(bool active)
        {
            if (active)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Only GameOver matters. The board is refreshed first so the stats copied from it are
        /// final, and the stats are cleared before the copy. The round-over place is shown even
        /// when no MatchStats was injected.
        /// </summary>
        private void OnGameStateChanged(GameState state)
        {
            if (state != GameState.GameOver)
            {
                return;
            }

            Refresh();

            if (MatchStats != null)
            {
                MatchStats.Clear();
                _view.Extract(MatchStats);
            }

            _view.ShowRoundOver(true);
        }

        #endregion
    }
}
