/*
 * Turns game timer updates and game state changes into on-screen countdown text and voice cues,
 * and runs a local three-second countdown during one FTUEService step. OnTimerChanged and Tick
 * both feed HandleCountdown, which acts once per whole second and picks numbers and audio from the
 * stored game state. OnGameStateChanged records that state and shows FIGHT, ROUND OVER, OVERTIME
 * or a team banner on transitions. Cues are skipped while the team countdown or mode intro view is
 * playing.
 */
using System;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.Util;
using Source.Game.Objects.GameMode;
using UnityEngine;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;
using SYBEVAN.Tickers;
using SYBEVAN.Utility;

namespace Source.Game.UI.Gameplay.CountdownTimers
{
	public sealed class CountdownTimerController : IInitialize, IDisposable, ITickable
	{
		private const int DeathmatchProgressMinimumTimeLeft = 10;
		private const int FuelFrenzyProgressMinimumTimeLeft = 15;
		/// <summary>
		/// Countdown length in seconds used instead of the game mode's CountdownDuration while the
		/// state is Starting.
		/// </summary>
		private const int StartingMinimumTimeLeft = 5;

		private const string Fight = "FIGHT";
		private const string RoundOver = "ROUND OVER";
		private const string Overtime = "OVERTIME";
		private const string BlueTeamText = "BLUE TEAM";
		private const string RedTeamText = "RED TEAM";

		/// <summary>
		/// Seconds left in the local FTUE countdown: set to 3 when that step begins and reduced by
		/// frame time in Tick.
		/// </summary>
		private double _ftueCountdownTimer;
		/// <summary>
		/// Last whole-second value handled, so each second's cues fire once no matter how many
		/// updates arrive within it.
		/// </summary>
		private short _timeLeft;
		private GameState _state;

		[Inject]
		private ISBMLog Logger { get; set; }

		[Inject]
		private CountdownTimerView View { get; set; }

		[Inject]
		private GameTimerChangedSignal GameTimerChangedSignal { get; set; }

		[Inject]
		private GameStateChangedSignal GameStateChanged { get; set; }

		[Inject]
		private IArmajetClientService ArmajetClientService { get; set; }
		
		[Inject]
		private GameModeFacade GameModeFacade { get; set; }

		[Inject]
		private FTUEService FTUEService { get; set; }

		[Inject]
		private FTUEStepChangedSignal FTUEStepChangedSignal { get; set; }

		[Inject]
		private CustomColors CustomColors { get; set; }

		[Inject]
		private TeamCountdownView TeamCountdownView { get; set; }

		[Inject]
		private ModeIntroView ModeIntroView { get; set; }

		public void Initialize()
		{
			if (!ReferenceEquals(View, null))
			{
				View.Display(false);
			}

			GameTimerChangedSignal.Register(OnTimerChanged);
			GameStateChanged.Register(OnGameStateChanged);
			FTUEStepChangedSignal.Register(OnFTUEStepChanged);

			// When initialized outside Progress, the current state is replayed so its cue plays
			// now instead of at the next change.
			if(GameModeFacade.CurrentState != GameState.Progress)
			{
				OnGameStateChanged(GameModeFacade.CurrentState);
			}

			var gameInstance = ArmajetClientService?.GameInstance;
			var gameMode = gameInstance?.GameMode;
			// After that replay, _state is overwritten from the game instance's mode when one
			// exists.
			if (gameMode != null)
			{
				_state = gameMode.State;
			}
		}

		public void Dispose()
		{
			GameTimerChangedSignal?.UnRegister(OnTimerChanged);
			GameStateChanged?.UnRegister(OnGameStateChanged);
			FTUEStepChangedSignal?.UnRegister(OnFTUEStepChanged);

			GameTimerChangedSignal = null;
			GameStateChanged = null;
			GameModeFacade = null;
		}

		public void Tick()
		{
			// During this step the local timer drives the countdown, because OnTimerChanged
			// ignores timer updates while FTUEService is active.
			if (FTUEService.IsActive && FTUEService.CurrentStepIndex == FTUEStepIndex.FreePlayCountdownStep)
			{
				_ftueCountdownTimer -= Time.deltaTime;
				HandleCountdown(_ftueCountdownTimer);
			}
		}

		private void HandleCountdown(double timeLeft)
		{
			// Rounded up so any fraction counts as a whole second: 2.3 becomes 3, 0.4 becomes 1,
			// and 0 stays 0 and shows nothing.
			var compareTimeLeft = (short) Math.Ceiling(timeLeft);

			switch (_state)
			{
				case GameState.Starting:
				case GameState.Progress:
				case GameState.Overtime:
				case GameState.SuddenDeath:
				case GameState.GameOver:
					// Example with CountdownDuration 10: a time of 9.4 gives 10 and shows "10"
					// with a tick; 2.7 gives 3 and shows "3" with a tick plus the three voice
					// line.
					if (compareTimeLeft != _timeLeft)
					{
						if (!IsAnimationPlaying())
						{
							// With no game instance the duration is 0, so no numbers show outside
							// Starting, though the 3, 2 and 1 voice lines still play.
							var countdownDuration = _state == GameState.Starting
								? StartingMinimumTimeLeft
								: ArmajetClientService.GameInstance?.GameMode.CountdownDuration ?? 0;

							if (compareTimeLeft <= countdownDuration && compareTimeLeft > 0)
							{
								View.ShowCountdown(LUTUtility.GetIntStringFromLUT(compareTimeLeft));
								View.PlayTickAudio();
							}

							if (compareTimeLeft == 3)
							{
								View.PlayThreeAudio();
							}
							else if (compareTimeLeft == 2)
							{
								View.PlayTwoAudio();
							}
							else if (compareTimeLeft == 1)
							{
								View.PlayOneAudio();
							}
							else if (_state != GameState.GameOver && compareTimeLeft == 60)
							{
								View.PlayOneMinuteRemainingAudio();
							}
						}

						// Stored even when an intro animation suppressed the cue, so that second
						// is not replayed after the animation ends.
						_timeLeft = compareTimeLeft;
					}

					break;
			}
		}

		private bool IsAnimationPlaying()
		{
			return TeamCountdownView.IsPlaying || ModeIntroView.IsPlaying;
		}

		private bool IsWinningTeamFriendly()
		{
			var localPlayer = ArmajetClientService?.GameInstance?.LocalPlayer;
			// With no winning team reported this is GameTeam.None, and a missing local player is
			// treated as Team1.
			var winningTeam = ArmajetClientService.GameInstance?.GameMode?.GetWinningTeam() ?? GameTeam.None;
			var ownTeam = localPlayer?.Team ?? GameTeam.Team1;
			return winningTeam.Compare(ownTeam);
		}

		private void OnFTUEStepChanged(FTUEStep currentStep, bool isComplete)
		{
			if (!isComplete)
			{
				if (FTUEService.CurrentStepIndex == FTUEStepIndex.FreePlayCountdownStep)
				{
					_ftueCountdownTimer = 3f;
				}
				else if (FTUEService.CurrentStepIndex == FTUEStepIndex.FreePlayStep && FTUEService.PreviousStep?.IsDynamic != true)
				{
					View.ShowCountdown(Fight);
					View.PlayFightAudio();
				}
			}
		}

		private void OnTimerChanged(double timeLeft)
		{
			if (!FTUEService.IsActive)
			{
				HandleCountdown(timeLeft);
			}
		}

		private void OnGameStateChanged(GameState state)
		{
			// The old state is kept before overwriting so the Progress and Overtime cases can tell
			// which state they came from.
			var previousState = _state;
			_state = state;
			// _state is already updated here, so HandleCountdown uses the new state even when this
			// cue is suppressed.
			if (FTUEService.IsActive || IsAnimationPlaying())
			{
				return;
			}
			
			switch (_state)
			{
				case GameState.Starting:
					View.PlayStartingAudio();
					break;
				case GameState.Progress:
					// Returning to Progress from Overtime shows no second FIGHT.
					if (previousState != GameState.Overtime)
					{
						View.ShowCountdown(Fight);
						View.PlayFightAudio();
					}
					break;
				case GameState.GameOver:
					// ROUND OVER appears only when the service reports no local player.
					if (ArmajetClientService.LocalPlayer == null)
					{
						View.ShowCountdown(RoundOver);
						View.PlayRoundOverAudio();
					}
					break;
				case GameState.Overtime:
				case GameState.SuddenDeath:
					var gameMode = ArmajetClientService.GameInstance?.GameMode;
					if (gameMode != null)
					{
						if (!gameMode.SilentOvertime)
						{
							View.ShowCountdown(Overtime);
							View.PlayOvertimeAudio();
						}
						
						// The team banner appears only on a move from Progress into Overtime or
						// SuddenDeath; a friendly winner gets the Team1 colour and BLUE TEAM,
						// otherwise Team2 and RED TEAM.
						if (previousState == GameState.Progress &&
						    gameMode.HasTeamCountdown)
						{
							bool isWinningTeamFriendly = IsWinningTeamFriendly();
							Color teamColor = isWinningTeamFriendly ? CustomColors.ScoreboardTeam1 : CustomColors.ScoreboardTeam2;
							string teamName = isWinningTeamFriendly ? BlueTeamText : RedTeamText;
							TeamCountdownView.Init(teamColor, teamName);
							TeamCountdownView.Show();
						}
					}
					break;
			}
		}
	}
}
