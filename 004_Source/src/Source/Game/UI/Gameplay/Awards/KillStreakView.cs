/*
 * Counts the local player's kills since their last spawn and drives a streak number and a flame
 * effect from that count. Initialize subscribes to the kill award signal and to the local pawn
 * creation signal, and once a pawn arrives its PawnSpawned event resets the count. Each kill event
 * updates the number text, then RefreshVisibility pushes the count and the visible flag into both
 * animators. SetVisible hides or shows the display without touching the count, and Dispose removes
 * the subscriptions it made.
 */
using System;
using NorviRio.Core;
using Source.Core.ArmajetClientService;
using Source.Core.FTUE;
using Source.Core.Util;
using Source.Game.Objects.Pawns.Client;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Utility;
using TMPro;
using UnityEngine;


namespace Source.Game.UI.Gameplay.Awards
{
	public sealed class KillStreakView : SYBEVANBehaviour, IInitialize, IDisposable
	{
		[SerializeField] private Animator _killStreakAnimator;
		[SerializeField] private TMP_Text _killStreakNumber;
		[SerializeField] private TMP_Text _killStreakFlashNumber;
		[SerializeField] private Animator _killStreakFlameAnimator;

		private static readonly int KillStreakShowParam = Animator.StringToHash("Show");
		private static readonly int KillStreakCountParam = Animator.StringToHash("Count");
		private static readonly int FlameKillCountParam = Animator.StringToHash("KillCount");
		private static readonly int EffectChangeParam = Animator.StringToHash("Change");

		private PawnFacade _localPlayer;
		/// <summary>
		/// Kills since the local pawn last spawned; the number appears only once this exceeds 2, so
		/// the third kill is the first one shown.
		/// </summary>
		private int _killCounter;
		/// <summary>
		/// Visibility requested through SetVisible, combined with the kill count rather than
		/// applied directly.
		/// </summary>
		private bool _isVisible;

		[Inject]
		private GameKillAwardSignal GameKilledAward { get; set; }

		[Inject]
		private LocalPawnCreatedSignal LocalPlayerCreatedSignal { get; set; }

		public void Initialize()
		{
			if (GameKilledAward != null)
			{
				GameKilledAward.Event += OnGameEventKilled;
			}

			LocalPlayerCreatedSignal?.Register(OnPlayerCreated);
		}

		public void Dispose()
		{
			if (GameKilledAward != null)
			{
				GameKilledAward.Event -= OnGameEventKilled;
			}

			LocalPlayerCreatedSignal?.UnRegister(OnPlayerCreated);

			if(_localPlayer != null)
			{
				_localPlayer.PawnSpawned -= OnLocalPawnSpawned;
			}
		}

		public void SetVisible(bool isVisible)
		{
			_isVisible = isVisible;
			RefreshVisibility();
		}

		private void RefreshVisibility()
		{
			if (_killStreakAnimator != null)
			{
				// Example: visible with two kills gives false, with three gives true; hiding keeps
				// the count, so the streak comes back when shown again.
				var showParam = _isVisible && _killCounter > 2;
				_killStreakAnimator.SetBool(KillStreakShowParam, showParam);
				_killStreakAnimator.SetBool(KillStreakCountParam, showParam);
			}

			if (_killStreakFlameAnimator != null)
			{
				// The flame animator gets the Change trigger and the current count on every
				// refresh, including the reset to 0 on spawn.
				_killStreakFlameAnimator.SetTrigger(EffectChangeParam);
				_killStreakFlameAnimator.SetInteger(FlameKillCountParam, _killCounter);
			}
		}

		private void OnGameEventKilled(AwardKillType killType, int score, int victimID)
		{
			// No kills are counted while the FTUEService instance reports it is active.
			if (FTUEService.Instance is { IsActive: true })
			{
				return;
			}

			// Events whose victim is the local player never add to the streak.
			bool localRespawn = _localPlayer != null && _localPlayer.PlayerID == victimID;

			// server assigns kill type to the prey player, not the predator themselves
			if (!localRespawn && killType == AwardKillType.Kill)
			{
				_killCounter++;
				if (_killCounter > 2)
				{
					if (this == null || _killStreakNumber == null || _killStreakFlashNumber == null)
					{
						_logger.LogError($"Prevented NRE. Nullnesses: this {this == null} | {nameof(_killStreakNumber)} {_killStreakNumber == null} | {nameof(_killStreakFlashNumber)} {_killStreakFlashNumber == null}");
					}
					else
					{
						// Both text fields get the same lookup string so the number and its flash
						// copy always match.
						string intString = LUTUtility.GetIntStringFromLUT(_killCounter);
						_killStreakNumber.text = intString;
						_killStreakFlashNumber.text = intString;
					}
				}
			}

			// Runs for every event, counted or not, so the animators also receive events that left
			// the count unchanged.
			RefreshVisibility();
		}

		private void OnPlayerCreated(PawnFacade localPlayer)
		{
			_localPlayer = localPlayer;

			if(_localPlayer != null)
			{
				// Each new local pawn is stored and its spawn event resets the streak; Dispose
				// unsubscribes only the pawn stored last.
				_localPlayer.PawnSpawned += OnLocalPawnSpawned;
			}
		}

		private void OnLocalPawnSpawned(bool isGhosted)
		{
			_killCounter = 0;
			RefreshVisibility();
		}
	}
}
