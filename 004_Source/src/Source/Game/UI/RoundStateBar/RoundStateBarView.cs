/*
 * Shows the round clock and the friendly and enemy score labels, and shows or hides itself by game
 * state and tutorial visibility rules. Team score signals reach the friendly or enemy label
 * through the local player's team, while SetScoreDisplaySignal writes both labels directly. Scores
 * reset to zero in Idle and Skirmish, and the view turns off at game over. While the tutorial
 * service is active, the RoundStateBar visibility flag decides whether the bar may show, and the
 * clock shows an infinity sprite instead of the time.
 */
using System;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Signals;
using Source.Game.Objects.GameMode;
using Source.Game.Objects.Players.Client;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Utility;
using TMPro;
using UnityEngine;

namespace Source.Game.UI.RoundStateBar
{
    public sealed class RoundStateBarView : SYBEVANBehaviour, IInitialize, IDisposable
    {
        private static readonly int VisibleParam = Animator.StringToHash("Visible");
        /// <summary>
        /// Whole seconds last written to the clock. The starting value of -1 makes the first tick
        /// with an ordinary remaining time differ from it, so that tick writes the text.
        /// </summary>
        private int _prevTime = -1;

        [SerializeField] private TextMeshProUGUI _clockText;
        [SerializeField] private TextMeshProUGUI _friendlyScore;
        [SerializeField] private TextMeshProUGUI _enemyScore;
        [SerializeField] private Animator _animator;
        [Inject] private SetScoreDisplaySignal SetScoreDisplaySignal {get;set;}
        [Inject] private GameStateChangedSignal GameStateChangedSignal {get;set;}
        [Inject] private TeamScoreChangedSignal TeamScoreChangedSignal {get;set;}
        [Inject] private IArmajetClientService ClientService {get;set;}
        [Inject] private GameModeFacade GameModeFacade {get;set;}
        [Inject] private PlayerCreatedSignal PlayerCreatedSignal {get;set;}
        [Inject] private GameplayUIStateChangeSignal GameplayUIStateChangeSignal {get;set;}
        [Inject] private FTUEService FTUEService {get;set;}
        [Inject] private FTUEStepChangedSignal FTUEStepChangedSignal {get;set;}
        [Inject] private GameTimerChangedSignal GameTimerChangedSignal {get;set;}
        [Inject] private CozyBarActiveSignal CozyBarActiveSignal {get;set;}
        
        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            SetScoreDisplaySignal.Register(OnSetScoreDisplaySignal);
            GameStateChangedSignal.Register(OnGameStateChanged);
            TeamScoreChangedSignal.Register(OnScoreChanged);
            GameplayUIStateChangeSignal.Register(OnGameplayUIStateChanged);
            FTUEStepChangedSignal.Register(OnFTUEStepChanged);
            PlayerCreatedSignal.Register(OnPlayerCreated);
            GameTimerChangedSignal.Register(OnTimerChanged);
            CozyBarActiveSignal.Register(OnCozyBarActive);

            // Current scores are pushed right after registering. A running tutorial also forces a
            // Display call so its visibility flag applies from the start.
            OnScoreChanged(GameTeam.Team1, GameModeFacade.TeamOneScore);
            OnScoreChanged(GameTeam.Team2, GameModeFacade.TeamTwoScore);

            if (FTUEService?.IsActive == true)
            {
                Display(true);
            }
        }

        public void Dispose()
        {
            SetScoreDisplaySignal?.UnRegister(OnSetScoreDisplaySignal);
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            TeamScoreChangedSignal?.UnRegister(OnScoreChanged);
            GameplayUIStateChangeSignal?.UnRegister(OnGameplayUIStateChanged);
            FTUEStepChangedSignal?.UnRegister(OnFTUEStepChanged);
            PlayerCreatedSignal?.UnRegister(OnPlayerCreated);
            GameTimerChangedSignal?.UnRegister(OnTimerChanged);
            CozyBarActiveSignal?.UnRegister(OnCozyBarActive);
        }

        public void Display(bool show = true)
        {
            // During the tutorial, a request to show is overridden by the RoundStateBar flag,
            // while a request to hide is always obeyed.
            if (show && FTUEService.IsActive)
            {
                show = FTUEService.HasUIVisibilityFlag(FTUEUIVisibility.RoundStateBar);
            }

            gameObject.SetActive(show);

            // The animator is set visible only when the bar ends up shown. ReferenceEquals tests
            // for a plain null reference, not the engine's overloaded equality.
            if (show && !ReferenceEquals(_animator, null))
            {
                _animator.SetBool(VisibleParam, show);
            }
        }

        private void ClearScores()
        {
            // Both labels go back to the text for 0 when the game enters Idle or Skirmish.
            _friendlyScore.text = LUTUtility.GetIntStringFromLUT(0);
            _enemyScore.text = LUTUtility.GetIntStringFromLUT(0);
        }

        private void OnSetScoreDisplaySignal(int friendlyScore, int enemyScore)
        {
            // This path writes both labels exactly as given, without consulting team membership.
            if (_friendlyScore != null)
            {
                _friendlyScore.text = LUTUtility.GetIntStringFromLUT(friendlyScore);
            }
            if (_enemyScore != null)
            {
                _enemyScore.text = LUTUtility.GetIntStringFromLUT(enemyScore);
            }
        }

        private void OnTimerChanged(double time)
        {
            if (FTUEService.IsActive)
            {
                // In the tutorial the clock shows the EmojiInfinity sprite tag instead of a
                // countdown, rewritten on every tick.
                _clockText.text = string.Format("<sprite name=\"{0}\" tint=1>", "EmojiInfinity");
            }
            else
            {
                // Remaining time is rounded up, so 59.2 s shows as 60 and 0.4 s as 1. The text is
                // rebuilt only when that whole-second value changes, not on every tick.
                int timeInSeconds = Mathf.CeilToInt((float)time);
                if(_prevTime != timeInSeconds)
                {
                    _prevTime = timeInSeconds;
                    _clockText.text = LUTUtility.GetMinuteAndSecondsString(timeInSeconds);
                }
            }
        }
        
        private void OnScoreChanged(GameTeam localPlayerTeam, GameTeam state, int score)
        {
            if (ClientService != null && ClientService.GameInstance != null)
            {
                // A side is friendly when the local team and scoring team flags overlap, so the
                // same score lands on a different label depending on the viewer's team.
                var isFriendly = (localPlayerTeam & state) != 0;
                
                if (isFriendly)
                {
                    _friendlyScore.text = LUTUtility.GetIntStringFromLUT(score);
                }
                else
                {
                    _enemyScore.text = LUTUtility.GetIntStringFromLUT(score);
                }
            }
        }

        private void OnScoreChanged(GameTeam state, int score)
        {
            // With no client, game instance or local player, the viewer is taken as Team1 until
            // OnPlayerCreated replays the scores with the owner's team.
            var localTeam = ClientService != null && ClientService.GameInstance != null && ClientService.GameInstance.LocalPlayer != null
                ? ClientService.GameInstance.LocalPlayer.Team
                : GameTeam.Team1;

            OnScoreChanged(localTeam, state, score);
        }

        private void OnGameStateChanged(GameState state)
        {
            switch (state)
            {
                // Idle and Skirmish clear both labels to 0, GameOver hides the bar through
                // Display, and other states change nothing.
                case GameState.Idle:
                case GameState.Skirmish:
                    ClearScores();
                    break;
                
                case GameState.GameOver:
                    Display(false);
                    break;
            }
        }

        private void OnPlayerCreated(PlayerFacade player)
        {
            if (player.IsOwner)
            {
                OnScoreChanged(player.Team, GameTeam.Team1, GameModeFacade.TeamOneScore);
                OnScoreChanged(player.Team, GameTeam.Team2, GameModeFacade.TeamTwoScore);
            }
        }

        private void OnGameplayUIStateChanged(GameplayUIState uiState)
        {
            switch (uiState)
            {
                case GameplayUIState.Spectating:
                    OnScoreChanged(GameTeam.Team1, GameModeFacade.TeamOneScore);
                    OnScoreChanged(GameTeam.Team2, GameModeFacade.TeamTwoScore);
                    break;
            }
        }

        private void OnFTUEStepChanged(FTUEStep newStep, bool isCompleted)
        {
            // Each tutorial step re-applies the RoundStateBar flag, so a step can reveal or hide
            // the bar.
            Display(FTUEService.HasUIVisibilityFlag(FTUEUIVisibility.RoundStateBar));
        }
        
        private void OnCozyBarActive(bool active)
        {
            if (_animator != null)
            {
                // The bar is visible only while the cozy bar is inactive and, during the tutorial,
                // only if the RoundStateBar flag allows it. Outside the tutorial the flag is
                // ignored.
                _animator.SetBool(VisibleParam, !active && (!FTUEService.IsActive || FTUEService.HasUIVisibilityFlag(FTUEUIVisibility.RoundStateBar)));
            }
        }
    }
}
