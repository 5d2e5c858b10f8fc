/*
 * Drives the animated score bar for two teams. Each side has a score label, animators for its
 * score, bar and fuel cell, and a row of per-point bar animators. Score signals go through a team
 * overload that decides which side is friendly from the local player's team. It then plays an Add
 * or Subtract trigger on that side, shows one bar segment per point, and sets each side's IsFull
 * flag from both remembered scores and the mode's goal limit. The bar re-reads both team scores on
 * initialization, when the owning player is created and when spectating starts. It hides its whole
 * object at game over and sets its Visible flag off while the cozy bar is active.
 */
using System;
using Source.Core.ArmajetClientService;
using Source.Game.UI.CozyBar;
using Source.Game.UI.Gameplay;
using Source.Game.Objects.GameMode;
using Source.Game.Objects.Players.Client;
using UnityEngine;
using TMPro;
using NorviRio.Core;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Utility;

namespace Source.Game.UI.RoundStateBar
{
    public sealed class FFRoundStateBar : SYBEVANBehaviour, IInitialize, IDisposable
    {
        /// <summary>
        /// Animator parameter names are hashed once and shared by every instance, so the SetTrigger
        /// and SetBool calls avoid string lookups.
        /// </summary>
        private static readonly int IsFullParam = Animator.StringToHash("IsFull");
        private static readonly int AddParam = Animator.StringToHash("Add");
        private static readonly int SubtractParam = Animator.StringToHash("Subtract");
        private static readonly int VisibleParam = Animator.StringToHash("Visible");
        /// <summary>
        /// Last score shown for each side. These supply the previous value for the Add/Subtract
        /// choice and the pair compared in the IsFull check.
        /// </summary>
        private int _lastFriendlyScore;
        private int _lastEnemyScore;

        [SerializeField] private Animator _animator;
        [SerializeField] private TextMeshProUGUI _friendlyScore;
        [SerializeField] private Animator _friendlyScoreAnimator;
        [SerializeField] private Animator _friendlyBarAnimator;
        [SerializeField] private Animator _friendlyFuelCellAnimator;
        [SerializeField] private Animator[] _friendlyBars;
        [SerializeField] private TextMeshProUGUI _enemyScore;
        [SerializeField] private Animator _enemyScoreAnimator;
        [SerializeField] private Animator _enemyBarAnimator;
        [SerializeField] private Animator _enemyFuelCellAnimator;
        [SerializeField] private Animator[] _enemyBars;

        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private TeamScoreChangedSignal TeamScoreChangedSignal { get; set; }
        [Inject] private IArmajetClientService ClientService { get; set; }
        [Inject] private GameModeFacade GameModeFacade { get; set; }
        [Inject] private PlayerCreatedSignal PlayerCreatedSignal { get; set; }
        [Inject] private GameplayUIStateChangeSignal GameplayUIStateChangeSignal { get; set; }
        [Inject] private CozyBarActiveSignal CozyBarActiveSignal { get; set; }

        protected override void Awake()
        {
            base.Awake();
        }

        public void Initialize()
        {
            // Signals are registered before the current scores are pushed, so scores set before
            // the bar existed are shown at once.
            GameStateChangedSignal.Register(OnGameStateChanged);
            TeamScoreChangedSignal.Register(OnScoreChanged);
            GameplayUIStateChangeSignal.Register(OnGameplayUIStateChanged);
            PlayerCreatedSignal.Register(OnPlayerCreated);
            CozyBarActiveSignal.Register(OnCozyBarActive);

            OnScoreChanged(GameTeam.Team1, GameModeFacade.TeamOneScore);
            OnScoreChanged(GameTeam.Team2, GameModeFacade.TeamTwoScore);
        }

        public void Dispose()
        {
            // The null-conditional calls let Dispose run even when injection left a signal unset.
            GameStateChangedSignal?.UnRegister(OnGameStateChanged);
            TeamScoreChangedSignal?.UnRegister(OnScoreChanged);
            GameplayUIStateChangeSignal?.UnRegister(OnGameplayUIStateChanged);
            PlayerCreatedSignal?.UnRegister(OnPlayerCreated);
            CozyBarActiveSignal?.UnRegister(OnCozyBarActive);
        }

        public void Display(bool show = true)
        {
            gameObject.SetActive(show);
        }

        private void OnScoreChanged(GameTeam localPlayerTeam, GameTeam state, int score)
        {
            if (ClientService != null && ClientService.GameInstance != null)
            {
                // GameTeam is tested as flags: a side is friendly when the local team and the
                // scoring team share a bit, as Team1 against Team1 does.
                var isFriendly = (localPlayerTeam & state) != 0;

                if (isFriendly)
                {
                    var isWinning = score > _lastEnemyScore;
                    // The animations run before the stored score changes, so lastScore still holds
                    // the previous value and the trigger direction is correct.
                    UpdateTeamAnimations(score, _lastFriendlyScore, isWinning,
                        _friendlyScoreAnimator, _friendlyBarAnimator, _friendlyFuelCellAnimator, _friendlyBars);

                    if (_friendlyScore != null)
                    {
                        _friendlyScore.text = LUTUtility.GetIntStringFromLUT(score);
                    }
                    _lastFriendlyScore = score;
                }
                else
                {
                    var isWinning = score > _lastFriendlyScore;
                    UpdateTeamAnimations(score, _lastEnemyScore, isWinning,
                        _enemyScoreAnimator, _enemyBarAnimator, _enemyFuelCellAnimator, _enemyBars);

                    if (_enemyScore != null)
                    {
                        _enemyScore.text = LUTUtility.GetIntStringFromLUT(score);
                    }
                    _lastEnemyScore = score;
                }

                // A missing mode or mode info gives a goal of 0, and then any side that is
                // strictly ahead counts as full.
                var countdownFuelCells = ClientService.GameInstance.GameMode?.ModeInfo?.GoalLimit ?? 0;
                UpdateFullAnimations(_lastFriendlyScore, _lastEnemyScore, countdownFuelCells);
            }
        }

        private void UpdateFullAnimations(int friendlyScore, int enemyScore, int countdownFuelCells)
        {
            if (_friendlyBarAnimator != null)
            {
                // Full means the side has reached the goal and is leading. With a goal of 5, a
                // score of 5 to 3 fills the friendly bar only, and a 5 to 5 tie fills neither.
                var isFriendlyFull = friendlyScore >= countdownFuelCells && friendlyScore > enemyScore;
                _friendlyBarAnimator.SetBool(IsFullParam, isFriendlyFull);
            }

            if (_enemyBarAnimator != null)
            {
                var isEnemyFull = enemyScore >= countdownFuelCells && enemyScore > friendlyScore;
                _enemyBarAnimator.SetBool(IsFullParam, isEnemyFull);
            }
        }

        private void UpdateTeamAnimations(int score, int lastScore, bool isWinning, Animator scoreAnimator, Animator barAnimator, Animator fuelCellAnimator, Animator[] barAnimators)
        {
            // Nothing plays when an animator reference is missing or the score has not moved, so
            // refreshes with unchanged values cause no animation.
            if (scoreAnimator == null || fuelCellAnimator == null || barAnimators == null || barAnimator == null || score == lastScore)
                return;

            var hasScored = lastScore < score;
            var param = hasScored ? AddParam : SubtractParam;

            scoreAnimator.SetTrigger(param);
            barAnimator.SetTrigger(param);
            fuelCellAnimator.SetTrigger(param);

            // Segment i is visible while i is below the score. A score of 3 shows segments 0, 1
            // and 2 and hides the rest, and a score beyond the array length shows every segment.
            for (var i = 0; i < barAnimators.Length; i++)
            {
                barAnimators[i].SetBool(VisibleParam, i < score);
            }
        }

        private void OnScoreChanged(GameTeam state, int score)
        {
            // Until a local player exists, the viewer is treated as Team1. OnPlayerCreated later
            // replays both scores with the owner's real team.
            var localTeam = ClientService?.GameInstance?.LocalPlayer != null
                ? ClientService.GameInstance.LocalPlayer.Team
                : GameTeam.Team1;

            OnScoreChanged(localTeam, state, score);
        }

        private void OnGameStateChanged(GameState state)
        {
            switch (state)
            {
                case GameState.GameOver:
                    Display(false);
                    break;
            }
        }

        private void OnPlayerCreated(PlayerFacade player)
        {
            if (player.IsOwner)
            {
                // Only the locally owned player's creation re-maps the sides, since its team
                // decides which score counts as friendly.
                OnScoreChanged(player.Team, GameTeam.Team1, GameModeFacade.TeamOneScore);
                OnScoreChanged(player.Team, GameTeam.Team2, GameModeFacade.TeamTwoScore);
            }
        }

        private void OnGameplayUIStateChanged(GameplayUIState uiState)
        {
            switch (uiState)
            {
                // Entering spectating re-reads both team scores so the bar matches the current
                // match.
                case GameplayUIState.Spectating:
                    OnScoreChanged(GameTeam.Team1, GameModeFacade.TeamOneScore);
                    OnScoreChanged(GameTeam.Team2, GameModeFacade.TeamTwoScore);
                    break;
            }
        }

        private void OnCozyBarActive(bool active)
        {
            if (_animator != null)
            {
                // The bar's Visible flag is the inverse of the cozy bar's state, so this bar hides
                // while the cozy bar shows.
                _animator.SetBool(VisibleParam, !active);
            }
        }
    }
}
