/*
 * Builds the post-match lobby screen from the last round's results. Initialize logs an error for
 * each missing dependency, then stops unless the client service exists and reports a connection.
 * It then reads the mode name, map name and mode icon from the current game instance and fills the
 * scoreboard view from the match stats. Finally it assembles a LobbySummaryData that sets, for
 * each stat, the round's own figure, the career average from before the round, the profile's
 * current average and a new-best flag.
 */
using System;
using Source.Core.Caches;
using Source.Core.FTUE;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.Gameplay;
using Source.Game.Objects.Players;
using Source.Game.UI.Scoreboard;
using UnityEngine;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;

namespace Source.Game.UI.Menus.Lobby
{
    public class LobbyController : IInitialize
    {
        /// <summary>
        /// Result labels for a won, tied or lost round; any other RoundResult value maps to an
        /// empty string.
        /// </summary>
        private const string Victory = "VICTORY";
        private const string Defeat = "DEFEAT";
        private const string Draw = "DRAW";
        
        private ISBMLog _logger;
        private ScoreboardView _scoreboardView;
        private LobbyCareerSummaryView _lobbyCareerSummaryView;
        private MatchStats _matchStats;
        private RoundEndStats _roundStats;
        private IArmajetClientService _clientService;
        private IGameModeSpriteAtlas _gameModeAtlas;
        private IPlayerCache _playerCache;

        public LobbyController(ISBMLog logger, ScoreboardView scoreboardView, LobbyCareerSummaryView lobbyCareerSummaryView, MatchStats matchData, RoundEndStats roundStats, IArmajetClientService clientService, IGameModeSpriteAtlas gameModeAtlas, IPlayerCache playerCache)
        {
            _logger = logger;
            _scoreboardView = scoreboardView;
            _lobbyCareerSummaryView = lobbyCareerSummaryView;
            _matchStats = matchData;
            _roundStats = roundStats;
            _clientService = clientService;
            _gameModeAtlas = gameModeAtlas;
            _playerCache = playerCache;
        }
        
        public void Initialize()
        {
            // Missing dependencies are only logged, not thrown, so Initialize carries on past
            // them.
            if (_scoreboardView == null)
            {
                _logger.LogError("_scoreboardView is null!");
            }
            
            if (_lobbyCareerSummaryView == null)
            {
                _logger.LogError("_lobbyCareerSummaryView is null!");
            }
            
            if (_matchStats == null)
            {
                _logger.LogError("_matchStats is null!");
            }
            
            if (_roundStats == null)
            {
                _logger.LogError("_roundStats is null!");
            }
            
            if (_clientService == null)
            {
                _logger.LogError("_clientService is null!");
            }
            
            if (_gameModeAtlas == null)
            {
                _logger.LogError("_gameModeAtlas is null!");
            }
            
            if (_playerCache == null)
            {
                _logger.LogError("_playerCache is null!");
            }

            // Without a connected client there is no current game to describe, so nothing is
            // populated.
            if(_clientService == null || !_clientService.Connected)
            {
                return;
            }

            Sprite modeIcon = null;
            string gameModeName = null;
            string mapName = null;
            // Mode name, map name and icon stay null unless the game instance, its mode and its
            // map are all present; the summary is then built with nulls in those fields.
            if(_clientService != null && _clientService.GameInstance != null && _clientService.GameInstance.GameMode != null && _clientService.GameInstance.Map is not null)
            {
                var gameMode = _clientService.GameInstance.GameMode;
                // The mode name is upper-cased for display, so "deathmatch" becomes "DEATHMATCH".
                gameModeName = gameMode.ModeInfo.Name.ToUpper();
                mapName = _clientService.GameInstance.Map.Name;
                modeIcon = _gameModeAtlas.GetGameModeSprite(gameMode.ModeInfo.Asset);
            }

            if (_scoreboardView != null && _matchStats != null)
            {
                _scoreboardView.Populate(_matchStats);
            }
            
            if (_lobbyCareerSummaryView != null && _playerCache != null)
            {
                // The profile is read as the state after the round. Its gold minus the gold
                // recorded before the round gives the round's earnings, for example 1200 - 1000 =
                // 200. Its averages fill the Career column.
                ProfileData profileData = _playerCache.UserData.Profile;
                var data = new LobbySummaryData
                {
                    MatchResult = _roundStats.RoundResult switch
                    {
                        RoundResult.Won => Victory,
                        RoundResult.Tied => Draw,
                        RoundResult.Lost => Defeat,
                        _ => string.Empty,
                    },
                    ModeIcon = modeIcon,
                    GameMode = gameModeName,
                    MapName = mapName,
                    Gold = profileData.Gold - _roundStats.PreviousGold,
                    Assists = _roundStats.Assists,
                    Deaths = _roundStats.Deaths,
                    Accuracy = _roundStats.Accuracy
                };
                
                // Kills per death, falling back to the raw kill count when there are no deaths so
                // nothing is divided by zero. For example, 6 kills and 4 deaths give 1.5, while 5
                // kills and 0 deaths give 5. The float cast keeps the fraction that integer
                // division would drop.
                var killDeathRatio = _roundStats.Deaths == 0 ? _roundStats.Kills : (float)_roundStats.Kills / _roundStats.Deaths;

                // Set Round values
                data.Score.Round = _roundStats.Score;
                data.Kills.Round = _roundStats.Kills;
                data.KillDeathRatio.Round = killDeathRatio;
                data.Streak.Round = _roundStats.BestKillStreak;
                data.Medals.Round = _roundStats.Medals;

                // Previous Career values
                data.Score.PreviousCareer = _roundStats.PreviousAverageScore;
                data.Kills.PreviousCareer = _roundStats.PreviousAverageKills;
                data.KillDeathRatio.PreviousCareer = _roundStats.PreviousAverageKillDeathRatio;
                data.Streak.PreviousCareer = _roundStats.PreviousAverageKillStreak;
                data.Medals.PreviousCareer = _roundStats.PreviousAverageMedals;

                //Current Career Values
                data.Score.Career = profileData.AverageScore;
                data.Kills.Career = profileData.AverageKills;
                data.KillDeathRatio.Career = profileData.AverageKDRatio;
                data.Streak.Career = profileData.AverageKillStreak;
                data.Medals.Career = profileData.AverageMedals;

                // Determine all if any is new best
                data.Score.NewBest = _roundStats.Score > _roundStats.PreviousBestScore;
                // Each NewBest flag needs the round to beat the earlier best strictly, so
                // equalling a record, for example 10 kills against a best of 10, is not flagged.
                data.Kills.NewBest = _roundStats.Kills > _roundStats.PreviousBestKills;
                data.KillDeathRatio.NewBest = killDeathRatio > _roundStats.PreviousBestKillDeathRatio;
                data.Streak.NewBest = _roundStats.BestKillStreak > _roundStats.PreviousBestKillStreak;
                data.Medals.NewBest = _roundStats.Medals > _roundStats.PreviousBestMedals;

                // The round, previous-career and career values and the new-best flag of every stat
                // are set before the view receives the object.
                _lobbyCareerSummaryView.Populate(data);
            }
        }
    }
}
