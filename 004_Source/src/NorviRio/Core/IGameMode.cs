/*
 * Declares the contract a match's rules implement: the game state with its change event, round,
 * timer and team scores, and queries for the winner, spawn points and respawn times. Player hooks
 * cover joining, leaving, dying and getting a pawn, beside start, teardown and end-of-game calls.
 * Message sending is generic, as ILogicalEntity and IPlayableEntity do it.
 */
using System;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// The rules of a match: its state, scores, spawns and how it reacts to players.
	/// </summary>
	public interface IGameMode
	{
		event GameStateHandler GameStateChanged;

		GameState State { get; }
		int Round { get; }
		double GameTimer { get; }
		GameMode ModeInfo { get; set; }
		int MapID { get; set; }
		bool IsTeamBased { get; }
		bool SilentOvertime { get; }
		bool HasTeamCountdown { get; }
		int CountdownDuration { get; }
		int Team1Score { get; set; }
		int Team2Score { get; set; }
		bool CanHealthRegen { get; }
		bool SingleUseLoadouts { get; }

		GameTeam GetWinningTeam();
		BasePlayerController GetWinningPlayer(out bool isTie);
		PlayerSpawnAnchor GetSpawnPoint(BasePlayerController player);
		Single GetRespawnTime(BasePlayerController player);

		void OnPlayerAdded(BasePlayerController player);
		void OnPlayerRemoved(BasePlayerController player);
		void OnPlayerDied(PlayerDeathInfo info);
		void OnPlayerPawnCreated(BasePlayerController player, IPlayableEntity pawn);
		void EnableAITasks(BotPlayerController bot);

		void BeginStarting();
		void Teardown();

		void SendMessage<MsgType>(MsgType message);

		bool AutoSpawnBots { get; }
		bool OverridesLoadouts { get; }
		/// <summary>
		/// ItemSpawner is a struct, so editing an element of this list means reading it, changing
		/// the copy and assigning it back through the indexer.
		/// </summary>
		System.Collections.Generic.List<ItemSpawner> ItemSpawners { get; }
		void InitLoadouts(BasePlayerController player);
		void EndGame();
		void AddGameTime(float seconds);
	}
}
