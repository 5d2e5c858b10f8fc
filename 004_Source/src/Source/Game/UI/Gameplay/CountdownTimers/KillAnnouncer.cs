/*
 * Plays announcer audio when a team's score changes. The injected score signal calls
 * OnTeamScoreChanged, which does nothing while the FTUE service is active and otherwise picks a
 * TDM or Fuel Frenzy handler from the current game mode's type. Both handlers share _highestScore,
 * so a countdown line plays only when the match's best score first climbs to three, two or one
 * short of the goal limit. The TDM handler also keeps the last leading team in _previousWinner and
 * tells the local player when their team takes, ties or loses the lead. Initialize registers the
 * handler after injection, and OnDestroy removes it.
 */
using Source.Core.Audio;
using Source.Core.FTUE;
using Source.Core.Scenes;
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using SYBEVAN.Logging;
using UnityEngine;
using Source.Core.ArmajetClientService;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
    public sealed class KillAnnouncer : SYBEVANBehaviour, IInitialize
    {
        /// <summary>
        /// Countdown lines for TDM, chosen by how far the new best score is from the goal limit; a
        /// null event skips that line.
        /// </summary>
        [SerializeField] private AudioEvent _oneKillRemainingAudio;
        [SerializeField] private AudioEvent _twoKillsRemainingAudio;
        [SerializeField] private AudioEvent _threeKillsRemainingAudio;

        /// <summary>
        /// The same countdown for Fuel Frenzy, counted in cells.
        /// </summary>
        [SerializeField] private AudioEvent _oneCellRemainingAudio;
        [SerializeField] private AudioEvent _twoCellsRemainingAudio;
        [SerializeField] private AudioEvent _threeCellsRemainingAudio;

        /// <summary>
        /// Lead-change lines, used only by the TDM handler.
        /// </summary>
        [SerializeField] private AudioEvent _leadTakenAudio;
        [SerializeField] private AudioEvent _leadTiedAudio;
        [SerializeField] private AudioEvent _leadLostAudio;

        /// <summary>
        /// A tie is announced only when the goal limit is at most this value: a limit of 10
        /// announces ties and a limit of 25 does not.
        /// </summary>
        private const int GoalLimitToAnnounceTies = 10;

        private IAudioService _audioService;
        private IArmajetClientService _clientService;
        private TeamScoreChangedSignal _teamScoreChangedSignal;
        /// <summary>
        /// Best score seen from either team so far; a countdown line needs a score above it, so a
        /// second team reaching the same score stays silent.
        /// </summary>
        private int _highestScore;
        /// <summary>
        /// Team that led after the last non-tied score change; ties and 0-0 leave it unchanged.
        /// </summary>
        private GameTeam _previousWinner;


        [Inject]
        public IArmajetClientService ArmajetClientService
        {
            set => _clientService = value;
        }

        [Inject]
        public IAudioService AudioService
        {
            set => _audioService = value;
        }

        [Inject]
        public TeamScoreChangedSignal TeamScoreChangedSignal
        {
            set => _teamScoreChangedSignal = value;
        }
   
        [Inject] private FTUEService FTUEService { get; set; }

        /// <summary>
        /// Missing services are only logged, and the score handler is registered only if the signal
        /// was injected.
        /// </summary>
        public void Initialize()
        {
            if (_audioService == null)
            {
                LogError($"{nameof(_audioService)} is null!");
            }

            if (_clientService == null)
            {
                LogError($"{nameof(_clientService)} is null!");
            }

            if (_teamScoreChangedSignal != null)
            {
                _teamScoreChangedSignal.Register(OnTeamScoreChanged);
            }
            else
            {
                LogError($"{nameof(_teamScoreChangedSignal)} is null!");
            }
        }

        protected override void OnDestroy()
        {
            if (_teamScoreChangedSignal != null)
            {
                _teamScoreChangedSignal.UnRegister(OnTeamScoreChanged);
            }

            _audioService = null;
            _clientService = null;
        }

        /// <summary>
        /// Any game mode other than TDM or Fuel Frenzy gets a warning and no audio.
        /// </summary>
        private void OnTeamScoreChanged(GameTeam team, int score)
        {
            if (FTUEService?.IsActive == true)
            {
                return;
            }

            switch (_clientService.GameInstance.GameMode)
            {
                case GameModeTDM tdm:
                    OnTeamScoreChangedTDM(team, score);
                    break;
                case GameModeFuelFrenzy ff:
                    OnTeamScoreChangedFF(team, score);
                    break;
                default:
                    _logger.LogWarning($"{nameof(OnTeamScoreChanged)} called with unsupported gameMode: {_clientService.GameInstance.GameMode.GetType()}! Make sure to implement {nameof(KillAnnouncer)}.{nameof(OnTeamScoreChanged)} for this mode!");
                    break;
            }
        }

        private void OnTeamScoreChangedTDM(GameTeam team, int score)
        {
            if (_clientService != null)
            {
                int goalLimit = _clientService.GameInstance.GameMode.ModeInfo.GoalLimit;

                // Example with goal limit 25: the first score of 22 plays three-remaining, 23
                // plays two-remaining and 24 plays one-remaining; any other new best only updates
                // _highestScore.
                if (score > _highestScore)
                {
                    _highestScore = score;

                    if (_threeKillsRemainingAudio != null && score == goalLimit - 3)
                    {
                        _audioService.Play(_threeKillsRemainingAudio);
                    }
                    else if (_twoKillsRemainingAudio != null && score == goalLimit - 2)
                    {
                        _audioService.Play(_twoKillsRemainingAudio);
                    }
                    else if (_oneKillRemainingAudio != null && score == goalLimit - 1)
                    {
                        _audioService.Play(_oneKillRemainingAudio);
                    }
                }

                // Lead lines need a local player to choose between taken and lost; the countdown
                // above plays even without one.
                if (_clientService.LocalPlayer != null)
                {
                    var team1Score = _clientService.GameInstance.GameMode.Team1Score;
                    var team2Score = _clientService.GameInstance.GameMode.Team2Score;

                    if (team1Score == 0 && team2Score == 0)
                    {
                        return;
                    }

                    // Returning here leaves _previousWinner unchanged. If Team1 leads 3-2, Team2
                    // ties 3-3 and Team1 then goes 4-3, no lead line plays, because the winner
                    // matches the stored one.
                    if (team1Score == team2Score)
                    {
                        if (goalLimit <= GoalLimitToAnnounceTies)
                        {
                            _audioService.Play(_leadTiedAudio);               
                        }

                        return;
                    }

                    var winner = team1Score > team2Score ? GameTeam.Team1 : GameTeam.Team2;

                    // Lines play only when the leading team differs from the stored one, so
                    // extending an existing lead is silent.
                    if (winner != _previousWinner)
                    {
                        if (_clientService.LocalPlayer.CompareTeam(winner))
                        {
                            _audioService.Play(_leadTakenAudio);
                        }
                        else
                        {
                            _audioService.Play(_leadLostAudio);
                        }
                    }

                    _previousWinner = winner;
                }
            }
        }

        /// <summary>
        /// Fuel Frenzy only announces the countdown to the goal limit and does no lead tracking.
        /// </summary>
        private void OnTeamScoreChangedFF(GameTeam team, int score)
        {
            if (_clientService != null)
            {
                int goalLimit = _clientService.GameInstance.GameMode.ModeInfo.GoalLimit;

                if (score > _highestScore)
                {
                    _highestScore = score;

                    if (_threeCellsRemainingAudio != null && score == goalLimit - 3)
                    {
                        _audioService.Play(_threeCellsRemainingAudio);
                    }
                    else if (_twoCellsRemainingAudio != null && score == goalLimit - 2)
                    {
                        _audioService.Play(_twoCellsRemainingAudio);
                    }
                    else if (_oneCellRemainingAudio != null && score == goalLimit - 1)
                    {
                        _audioService.Play(_oneCellRemainingAudio);
                    }
                }
            }
        }
    }
}
