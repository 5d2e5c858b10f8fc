/*
 * Runs a match as a server-driven state machine: OnServerUpdate checks the current GameState each
 * tick and moves between Idle, Skirmish, Starting, Progress, Overtime or SuddenDeath and GameOver
 * through the Begin and End methods. Each transition stores an absolute NetworkTime deadline in
 * _gameTimer, then goes through NotifyGameStateChange so hooks and the GameStateChanged event see
 * the old state before it is replaced. Clients get phase, round, timer, map and scores through
 * GetEntityState and SetEntityState. The class also keeps one ItemSpawner per item anchor and
 * picks player spawn anchors by lowest weight.
 */
using System;
using System.Collections.Generic;

using NorviRio.Data;

using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Newtonsoft.Json;
using Source.Core.WebServices.Data;

using UnityEngine;

namespace NorviRio.Core
{
	public abstract class GameModeBase<T, U> : LogicalEntity<T, U>, IGameMode where T : GameModeBase<T, U>, new() where U : GameModeNetState, new()
	{
		/// <summary>
		/// Phase lengths added to NetworkTime: overtime and sudden death last 30, Starting 10 and
		/// GameOver 50.
		/// </summary>
		public const float OVERTIME_DURATION = 30f;
		public const float STARTING_DURATION = 10f;
		public const float GAME_OVER_DURATION = 50f;
		public const float GAME_OVER_RESET_DELAY = 0f;

		/// <summary>
		/// Spawn thresholds are squared distances, so 25, 1 and 900 mean radii of 5, 1 and 30.
		/// Inside a radius the penalty grows linearly from 0 at the edge to the full cost at
		/// distance zero.
		/// </summary>
		private const float SPAWN_DIED_DISTANCE_SQR = 25f;
		private const float SPAWN_DIED_DISTANCE_COST = 50f;
		private const float SPAWN_TEAM_DISTANCE_SQR = 1f;
		private const float SPAWN_TEAM_DISTANCE_COST = 100f;
		private const float SPAWN_ENEMY_DISTANCE_SQR = 900f;
		private const float SPAWN_ENEMY_DISTANCE_COST = 300f;

		public event GameStateHandler GameStateChanged;

		private GameState _gameState;
		private int _round;
		// Time:
		// Idle & Skirmish = waiting, No time started
		// Starting = countdown, Time = Starting.D
		// Gameplay = gameplay, Time = Gameplay.D
		// GameOver = gameover, Time = gameover.S
		protected GameMode _modeInfo;
		/// <summary>
		/// Absolute NetworkTime at which the current phase ends; GameTimer turns it into time
		/// remaining.
		/// </summary>
		protected double _gameTimer;
		protected double _timePhaseStarted;
		/// <summary>
		/// Stamped by BeginProgress only when leaving a state that is not in progress;
		/// TimeInProgress measures from it.
		/// </summary>
		protected double _timeGameStarted;
		private int _mapID;
		private int _team1Score;
		private int _team2Score;
		/// <summary>
		/// Set by EndGame so the first GameOver tick clears pawns, ownables and pickups once.
		/// </summary>
		private bool _endGameNeedsReset;
		private List<PlayerSpawnAnchor> _spawnAnchors = new List<PlayerSpawnAnchor>();

		private List<ItemSpawnAnchor> _itemSpawnAnchors = new List<ItemSpawnAnchor>();
		private List<ItemSpawner> _itemSpawners = new List<ItemSpawner>();
		/// <summary>
		/// Item types that Initialize strips from the found anchors; subclasses fill it before
		/// Initialize runs.
		/// </summary>
		protected List<SpawnItemType> _excludeItemSpawnAnchors = new List<SpawnItemType>();
		/// <summary>
		/// Reused buffers for entity queries, so despawning and spawn scoring don't allocate a new
		/// list on each call.
		/// </summary>
		private List<PickupBase> _tempPickups = new List<PickupBase>();
		private List<SentryRobotBase> _tempSentry = new List<SentryRobotBase>();


		// Public
		[JsonIgnore]
		public GameState State
		{
			get { return _gameState; }
		}

		[JsonIgnore]
		public int Round
		{
			get { return _round; }
		}

		[JsonIgnore]
		public double GameTimer
		{
			get
			{
				if (Engine == null) return 0;
				// Clamped at zero: a deadline of 110 at NetworkTime 100 gives 10, and any time
				// past the deadline gives 0.
				return Math.Max(_gameTimer - Engine.NetworkTime, 0);
			}
		}

		[JsonIgnore]
		public double TimeElapsed
		{
			get
			{
				if (Engine == null) return 0;
				return Engine.NetworkTime - _timePhaseStarted;
			}
		}

		public double TimeInProgress
		{
			get
			{
				if (Engine == null) return 0;
				// Zero outside in-progress states, otherwise time since _timeGameStarted.
				return _gameState.IsInProgress() ? (Engine.NetworkTime - _timeGameStarted) : 0;
			}
		}

		[JsonIgnore]
		public double TimePhaseStarted
		{
			get { return _timePhaseStarted; }
		}

		[JsonIgnore]
		public int MapID
		{
			get { return _mapID; }
			set { _mapID = value; }
		}

		[JsonIgnore]
		public GameMode ModeInfo
		{
			get { return _modeInfo; }
			set { _modeInfo = value; }
		}

		[JsonIgnore]
		public virtual bool IsTeamBased
		{
			get { return false; }
		}

		[JsonIgnore]
		public virtual bool SilentOvertime
		{
			get { return false; }
		}

		[JsonIgnore]
		public virtual bool HasTeamCountdown
		{
			get { return false; }
		}

		[JsonIgnore]
		public virtual int CountdownDuration
		{
			get { return 10; }
		}

		[JsonIgnore]
		public virtual bool SkipsStarting
		{
			get { return false; }
		}

		[JsonIgnore]
		public virtual bool AutoStartFromSkirmish
		{
			get { return true; }
		}

		[JsonIgnore]
		public virtual bool OverridesLoadouts
		{
			get { return false; }
		}

		[JsonIgnore]
		public virtual bool AutoSpawnBots
		{
			get { return true; }
		}

		[JsonIgnore]
		public virtual bool CanHealthRegen
		{
			get { return true; }
		}

		[JsonIgnore]
		public virtual bool SingleUseLoadouts
		{
			get { return false; }
		}

		[JsonIgnore]
		public virtual bool OvertimeIsSuddenDeath
		{
			get { return false; }
		}

		[JsonIgnore]
		public int Team1Score
		{
			get { return _team1Score; }
			set { _team1Score = value; }
		}

		[JsonIgnore]
		public int Team2Score
		{
			get { return _team2Score; }
			set { _team2Score = value; }
		}

		[JsonIgnore]
		public List<ItemSpawner> ItemSpawners
		{
			get { return _itemSpawners; }
		}

		public override void OnStart()
		{
			base.OnStart();

			// Registers itself as the instance's mode before Initialize, which reads the arena
			// and, on the server, enters Idle.
			GameInstance.GameMode = this;

			Initialize();
		}

		#region Core Methods

		public virtual void Initialize()
		{
			// Find all the anchors that exist around the map
			_spawnAnchors.Clear();
			GameInstance.GameArena.FindAnchorsOfType(_spawnAnchors);

			_itemSpawnAnchors.Clear();
			GameInstance.GameArena.FindAnchorsOfType(_itemSpawnAnchors);
			// Excluded item types are removed before spawners are built, so they never get a
			// spawner.
			_itemSpawnAnchors.RemoveAll(item => _excludeItemSpawnAnchors.Contains(item.ItemType));

			_itemSpawners.Clear();
			for (int i = _itemSpawnAnchors.Count, j = 0; j < i; j++)
			{
				var spawnAnchor = _itemSpawnAnchors[j];
				if (FilterSpawnAnchor(spawnAnchor))
				{
					// The first spawn falls at a random point between the anchor's min and max
					// initial times. For example, min 10, max 30 and an RNG draw of 0.25 give now
					// plus 15.
					double timeToSpawn = Engine.NetworkTime + MathUtils.Lerp(spawnAnchor.MinInitialSpawnTime, spawnAnchor.MaxInitialSpawnTime, (float)GameInstance.RNG.NextDouble());
					_itemSpawners.Add(new ItemSpawner()
					{
						// null ref first
						ItemRef = new GameEntityReference<PickupBase>(null),
						TimerStarted = Engine.NetworkTime,
						ScheduledSpawnTime = timeToSpawn,
						SourceAnchor = spawnAnchor
					});
				}
			}

			// Only the server starts the state machine; clients take their phase from replicated
			// state.
			if (Context == GameContext.Server)
			{
				// Server
				BeginIdle();
			}
		}

		#region Server

		public override void OnServerUpdate(float dt)
		{
			base.OnServerUpdate(dt);

			// Nothing runs until a mode definition has been assigned.
			if (_modeInfo == null) return;

			// Despawn dead items, respawn ones that are missing
			bool isFFA = GameInstance.IsCustom;
			// Custom games refill pickups throughout any in-progress state, and other games only
			// while IsGameplay holds. In all other cases every player's input-idle shifting runs
			// instead.
			bool isGameplay = !isFFA && _gameState.IsGameplay();
			bool isFFAInProgress = isFFA && _gameState.IsInProgress();
			if (isFFAInProgress || isGameplay)
			{
				RespawnPickups(dt);
			}
			else
			{
				for (int i = 0; i < GameInstance.Players.Count; i++)
				{
					GameInstance.Players[i].ShiftInputIdle(dt);
				}
			}

			if (_gameState == GameState.Idle)
			{
				// Load testing leaves Idle without waiting for a client to connect.
				if (GameInstance.EnableLoadTesting)
				{
					BeginSkirmish();
				}
				else if (Engine.ServerContext.Clients.Count > 0)
				{
					BeginSkirmish();
				}

				return;
			}
			else if (_gameState == GameState.Skirmish)
			{
				// Check for a human player
				if (!GameInstance.IsCustom && AutoStartFromSkirmish && GameInstance.HumanPlayerCount >= GameInstance.Playlist.MinPlayers)
				{
					// Auto-start needs a non-custom game, a mode that allows it, and at least the
					// playlist's MinPlayers humans. SkipsStarting then jumps straight to Progress.
					if (SkipsStarting)
					{
						BeginProgress();
					}
					else
					{
						BeginStarting();
					}
				}

				// CoreUpdate runs after any transition and can still drop the mode to Idle if the
				// server has emptied.
				CoreUpdate(dt);
				return;
			}
			else if (_gameState == GameState.Starting)
			{
				// Is the server empty?
				if (Engine.ServerContext.Clients.Count == 0)
				{
					BeginIdle();
					return;
				}
				// Countdown finished: the deadline set by BeginStarting or EndRound has passed.
				if (GameTimer <= 0)
				{
					BeginProgress();
				}

				CoreUpdate(dt);
				return;
			}
			else if (_gameState == GameState.Progress)
			{
				CoreUpdate(dt);
				GameTick(dt);

				// End the game either at the time limit or when the score hits the goal
				if (((_gameState != GameState.Idle) && (_modeInfo.TimeLimit > 0 && GameTimer <= 0)) || IsGoalReached())
				{
					// The _gameState != Idle check skips the end test when CoreUpdate has just
					// reset to Idle this tick. A TimeLimit of 0 disables the timer, so only
					// IsGoalReached can end the round.
					if (IsTied())
					{
						// Go into overtime
						if (OvertimeIsSuddenDeath)
						{
							BeginSuddenDeath();
						}
						else
						{
							BeginOvertime();
						}
					}
					else
					{
						// EndRound may already have moved to Starting for the next round; EndGame
						// then overrides that when IsFinalRound is true, which with the default is
						// every round.
						EndRound();
						if (IsFinalRound())
						{
							EndGame();
						}
					}
				}
			}
			else if (_gameState == GameState.Overtime)
			{
				CoreUpdate(dt);
				GameTick(dt);

				// End the game after overtime time restriction
				if (((_gameState != GameState.Idle) && GameTimer <= 0))
				{
					EndRound();
					if (IsFinalRound())
					{
						EndGame();
					}
				}
			}
			else if (_gameState == GameState.SuddenDeath)
			{
				CoreUpdate(dt);
				GameTick(dt);

				// End the game after overtime time restriction
				if (((_gameState != GameState.Idle) && GameTimer <= 0) || !IsTied())
				{
					// Sudden death also ends as soon as the tie is broken, while overtime ends
					// only on its timer.
					EndRound();
					if (IsFinalRound())
					{
						EndGame();
					}
				}
			}
			else if (_gameState == GameState.GameOver)
			{
				if (Engine.ServerContext.Clients.Count == 0)
				{
					BeginIdle();
					return;
				}

				// When GameOver expires, load testing or enough humans start a new match with
				// teams cleared; otherwise the server waits in Skirmish.
				if (GameTimer <= 0)
				{
					if (GameInstance.EnableLoadTesting)
					{
						ShuffleTeams();
						BeginStarting();
					}
					else if (GameInstance.HumanPlayerCount >= GameInstance.Playlist.MinPlayers)
					{
						ShuffleTeams();
						BeginStarting();
					}
					else
					{
						BeginSkirmish();
					}
				}
				else if (GameTimer <= GAME_OVER_DURATION && _endGameNeedsReset)
				{
					// Do this when the game ends
					_endGameNeedsReset = false;
					// The deadline is set exactly GAME_OVER_DURATION ahead, so this runs on the
					// first GameOver tick; clearing the flag keeps it from repeating.
					GameInstance.ClearAllPawns();
					GameInstance.ClearAllOwnables();
					DespawnPickups();
				}
			}
		}
		#endregion

		public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
		{
			var state = base.GetEntityState<StateType>(targetClient, isInitialState);

			state.CustomGameHostUserID = GameInstance.CustomGameHostUserID;
			state.GameModeID = _modeInfo.ID;
			state.GamePhase = (uint)_gameState;
			state.Round = _round;
			// The absolute deadline is sent, so each client derives time remaining from its own
			// NetworkTime via GameTimer.
			state.GameTime = _gameTimer;
			state.MapID = _mapID;
			state.IsTeamBased = IsTeamBased;
			// Scores are narrowed to short for transfer.
			state.Team1Score = (short)_team1Score;
			state.Team2Score = (short)_team2Score;

			return state;
		}

		public override void SetEntityState(U state, double timestamp)
		{
			if (state == null)
			{
				Logger.LogError("state reference was null. Aborting SetEntityState");
				return;
			}
			if (GameInstance == null)
			{
				Logger.LogError("GameInstance reference was null. Aborting SetEntityState");
				return;
			}
			if (GameInstance.GameData == null)
			{
				Logger.LogError("GameInstance.GameData reference was null. Aborting SetEntityState");
				return;
			}

			base.SetEntityState(state, timestamp);

			GameInstance.CustomGameHostUserID = state.CustomGameHostUserID;

			// Mode info is looked up again only when the mode ID changes.
			if (_modeInfo == null || _modeInfo.ID != state.GameModeID)
			{
				// Update to receive the game mode info from ModeID
				_modeInfo = GameInstance.GameData.GetGameMode(state.GameModeID);
			}

			_gameState = (GameState)state.GamePhase;
			_round = state.Round;
			_gameTimer = state.GameTime;
			_mapID = state.MapID;

			// Scores are applied only in team modes; otherwise the local values are left as they
			// are.
			if (state.IsTeamBased)
			{
				_team1Score = state.Team1Score;
				_team2Score = state.Team2Score;
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			// Dropping all subscribers keeps handlers from holding on to a destroyed mode.
			GameStateChanged = null;
		}

		public virtual void InitLoadouts(BasePlayerController player)
		{ 	
		}

		public virtual void GameTick(float dt)
		{
		}

		public virtual bool IsGoalReached()
		{
			return false;
		}

		/// <summary>
		/// With the default false, the mode never enters overtime or sudden death.
		/// </summary>
		public virtual bool IsTied()
		{
			return false;
		}

		/// <summary>
		/// Default true: every round end is followed by EndGame.
		/// </summary>
		public virtual bool IsFinalRound()
		{
			return true;
		}

		public virtual void OnPlayerAdded(BasePlayerController player)
		{

		}

		public virtual void OnPlayerRemoved(BasePlayerController player)
		{

		}

		public virtual void OnPlayerPawnCreated(BasePlayerController player, IPlayableEntity pawn)
		{

		}

		public virtual void EnableAITasks(BotPlayerController bot)
		{

		}

		#region Game Tick

		public virtual void OnPlayerDied(PlayerDeathInfo info)
		{

		}

		public virtual bool FilterSpawnPoint(BasePlayerController player, PlayerSpawnAnchor spawnAnchor)
		{
			return true;
		}

		public virtual float GetSpawnWeight(BasePlayerController player, PlayerSpawnAnchor spawnAnchor)
		{
			// GetSpawnPoint takes the lowest weight; the random base in [0, 1) breaks ties between
			// otherwise equal anchors.
			float weight = (float)GameInstance.RNG.NextDouble();

			if (player.ControlledEntity != null)
			{
				// Penalises anchors within 5 units of the player's current pawn; at dSq 0 the full
				// 50 is added.
				float dSq = (player.ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;
				if (dSq < SPAWN_DIED_DISTANCE_SQR)
				{
					weight += (1f - dSq / SPAWN_DIED_DISTANCE_SQR) * SPAWN_DIED_DISTANCE_COST;
				}
			}

			for (int i = 0; i < GameInstance.Players.Count; i++)
			{
				// Don't look for us >-<
				if (GameInstance.Players[i] == player) continue;
				// Don't look for spectators, no information to use here!
				if (GameInstance.Players[i].ControlledEntity == null) continue;
				// Dead pawns that implement IDamageable are skipped, while pawns that don't
				// implement it still count.
				if ((GameInstance.Players[i].ControlledEntity as IDamageable)?.IsAlive == false) continue;

				if (GameInstance.Players[i].CompareTeam(player))
				{
					float dSq = (GameInstance.Players[i].ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;
					// Teammates add cost only within 1 unit, which keeps a player from spawning on
					// top of an ally.
					if (dSq < SPAWN_TEAM_DISTANCE_SQR)
					{
						weight += (1f - dSq / SPAWN_TEAM_DISTANCE_SQR) * SPAWN_TEAM_DISTANCE_COST;
					}
				}
				else // Enemy
				{
					float dSq = (GameInstance.Players[i].ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;
					if (dSq < SPAWN_ENEMY_DISTANCE_SQR)
					{
						// Example: an enemy at distance 15 gives dSq 225, adding (1 - 225/900) *
						// 300 = 225.
						weight += (1f - dSq / SPAWN_ENEMY_DISTANCE_SQR) * SPAWN_ENEMY_DISTANCE_COST;
					}
				}
			}

			_tempSentry.Clear();
			GameInstance.GetEntitiesOfType(_tempSentry);

			for (int i = 0; i < _tempSentry.Count; ++i)
			{
				SentryRobotBase sentry = _tempSentry[i];

				// Sentries on the player's team are ignored; enemy sentries add the same cost as
				// enemy players.
				if (sentry.Owner.CompareTeam(player))
				{
					continue;
				}

				float dSq = (sentry.Position - spawnAnchor.Position).SquareMagnitude;

				if (dSq < SPAWN_ENEMY_DISTANCE_SQR)
				{
					weight += (1f - dSq / SPAWN_ENEMY_DISTANCE_SQR) * SPAWN_ENEMY_DISTANCE_COST;
				}
			}
			return weight;
		}

		public virtual Single GetRespawnTime(BasePlayerController player)
		{
			// Humans wait 15 and everyone else 5.
			return player.IsHuman ? 15 : 5;
		}
		#endregion



		public virtual void ShuffleTeams()
		{
			for (int i = 0; i < GameInstance.Players.Count; i++)
			{
				// Every player's team is cleared to None.
				GameInstance.Players[i].SwitchTeam(GameTeam.None);
			}
		}

		public virtual GameTeam GetWinningTeam()
		{
			if (!IsTeamBased)
			{
				Engine.Logger.LogError($"{typeof(NorviRioCore)}.{nameof(GetWinningTeam)} called while in a non-TeamBased game mode!");
				return GameTeam.None;
			}

			int team1Score = Team1Score;
			int team2Score = Team2Score;
			GameTeam team = GameTeam.None;
			// Equal scores leave None.
			if (team1Score > team2Score)
			{
				team = GameTeam.Team1;
			}
			else if (team2Score > team1Score)
			{
				team = GameTeam.Team2;
			}

			return team;
		}

		public virtual BasePlayerController GetWinningPlayer(out bool isTie)
		{
			if (IsTeamBased)
			{
				Engine.Logger.LogError($"{typeof(NorviRioCore)}.{nameof(GetWinningPlayer)} called while in a TeamBased game mode!");
				isTie = true;
				return null;
			}

			List<BasePlayerController> players = GameInstance.Players;
			if (players.Count == 0)
			{
				isTie = true;
				return null;
			}

			BasePlayerController winner = players[0];
			// tieCount counts players matching the current leader and resets when a new leader
			// appears. Scores 3, 5, 5 give a tie and null; scores 5, 5, 7 give the 7 as sole
			// winner.
			int tieCount = 1;

			for (int i = 1; i < players.Count; i++)
			{
				BasePlayerController other = players[i];
				if (other.Score > winner.Score)
				{
					winner = other;
					tieCount = 1;
				}
				else if (other.Score == winner.Score)
				{
					tieCount += 1;
				}
			}

			isTie = tieCount > 1;

			if (isTie)
			{
				winner = null;
			}

			return winner;
		}


		public void AddGameTime(float seconds)
		{
			// Adds to or subtracts from the absolute deadline; the change is ignored if the result
			// would not be positive.
			if (_gameTimer + seconds > 0)
			{
				_gameTimer += seconds;
			}
		}

		public PickupBase SpawnPickup(ItemSpawnAnchor spawnAnchor)
		{
			string pickupName = null;
			// Each item type maps to an entity table name; an unknown type throws
			// NotImplementedException.
			switch (spawnAnchor.ItemType)
			{
				case SpawnItemType.Health:
					pickupName = "HealthPickup";
					break;

				case SpawnItemType.Shields:
					pickupName = "ShieldPickup";
					break;

				case SpawnItemType.DoubleDamage:
					pickupName = "DoubleDamagePickup";
					break;

				case SpawnItemType.Invisibility:
					pickupName = "InvisibilityPickup";
					break;

				case SpawnItemType.PerkCharge:
					pickupName = "PerkChargePickup";
					break;

				default:
					throw new NotImplementedException();
			}

			PickupBase pickup = GameInstance.Instantiate<PickupBase>(Engine.EntityTable.FindByName<PickupBase>(pickupName));
			pickup.Position = spawnAnchor.Position;
			pickup.SourceAnchor = spawnAnchor;
			pickup.WasDropped = false;

			Engine.ServerContext.Spawn(pickup);
			return pickup;
		}

		public PlayerSpawnAnchor GetSpawnPoint(BasePlayerController player)
		{
			if (_spawnAnchors.Count == 0)
			{
				// Report the error, but handle it gracefully
				Logger.LogError("Map has no spawns! Players will be unable to spawn correctly");
				// Null is also returned when FilterSpawnPoint rejects every anchor.
				return null;
			}

			// Check them all, filtering out any that fail the filter
			float lowestWeight = Single.PositiveInfinity;
			PlayerSpawnAnchor bestAnchor = null;
			for (int i = 0; i < _spawnAnchors.Count; i++)
			{
				PlayerSpawnAnchor spawnAnchor = _spawnAnchors[i];
				if (!FilterSpawnPoint(player, spawnAnchor))
				{
					continue;
				}

				// With the remaining anchors find the one with the lowest weight
				float weight = GetSpawnWeight(player, spawnAnchor);
				// The strict comparison keeps the earlier anchor when weights are equal.
				if (weight < lowestWeight)
				{
					lowestWeight = weight;
					bestAnchor = spawnAnchor;
				}
			}
			return bestAnchor;
		}

		/// <summary>
		/// Used by the client to find spawn points using the name, Useful to control position in code.
		/// </summary>
		/// <param name="name"></param>
		/// <returns>The spawn point assossiated with the name</returns>
		public PlayerSpawnAnchor GetSpawnPointByName(string name)
		{
			for (int i = 0; i < _spawnAnchors.Count; i++)
			{
				PlayerSpawnAnchor spawnAnchor = _spawnAnchors[i];
				if (spawnAnchor.Name == name)
				{
					return spawnAnchor;
				}
			}
			return null;
		}

		/// <summary>
		/// Removes all pickups and resets the timers before all entities are cleaned up.
		/// Should be called during OnLevelLoadEnded.
		/// </summary>
		public void Teardown()
		{
			DespawnPickups();
		}

		#endregion

		#region State methods

		protected virtual void OnStateChanged(GameState newState)
		{
		}

		protected void NotifyGameStateChange(GameState newState)
		{
			// Both the hook and the event run before _gameState is assigned, so they still read
			// the old phase; the event receives the old and new states.
			OnStateChanged(newState);

			if (GameStateChanged != null)
			{
				GameStateChanged(_gameState, newState);
			}

			_gameState = newState;
		}

		public void BeginSkirmish()
		{
			DespawnPickups();
			for (int i = 0; i < GameInstance.Players.Count; i++)
			{
				GameInstance.Players[i].ResetStats();

				// A loadout the mode chose (the tutorial's) stays, so RespawnAll below gives
				// a human who joined the Idle room its character.
				if (GameInstance.Players[i].IsHuman && !OverridesLoadouts)
				{
					GameInstance.Players[i].SelectLoadout(-1);
				}
			}
			_team1Score = 0;
			_team2Score = 0;
			// The deadline equals now, so GameTimer reads 0 during Skirmish.
			_gameTimer = Engine.NetworkTime;
			_timePhaseStarted = Engine.NetworkTime;
			NotifyGameStateChange(GameState.Skirmish);

			GameInstance.RespawnAll();

			Logger.Log("[GAME MODE] Waiting for more players to join");
		}

		public void BeginStarting()
		{
			for (int i = 0; i < GameInstance.Players.Count; i++)
			{
				GameInstance.Players[i].ResetStats();
				if (GameInstance.Players[i].IsHuman)
				{
					GameInstance.Players[i].SelectLoadout(-1);
				}
			}
			// A new match resets medals, scores and round count, then clears pawns, ownables and
			// pickups before Progress respawns everyone.
			GameInstance.GameMedals.Reset();
			_team1Score = 0;
			_team2Score = 0;
			_round = 0;
			_gameTimer = Engine.NetworkTime + STARTING_DURATION;
			_timePhaseStarted = Engine.NetworkTime;
			NotifyGameStateChange(GameState.Starting);
			GameInstance.ClearAllPawns();
			GameInstance.ClearAllOwnables();
			DespawnPickups();

			Logger.Log("[GAME MODE] Game is about to start");
		}

		public void BeginProgress()
		{
			DespawnPickups();
			// Only entry from a state not counted as in progress stamps the start time, so the
			// earlier value is otherwise kept.
			if (!_gameState.IsInProgress())
			{
				_timeGameStarted = Engine.NetworkTime;
			}
			// TimeLimit is multiplied by 60: a limit of 5 gives a deadline 300 ahead.
			_gameTimer = Engine.NetworkTime + (_modeInfo.TimeLimit * 60f);
			_timePhaseStarted = Engine.NetworkTime;
			NotifyGameStateChange(GameState.Progress);
			GameInstance.RespawnAll();

			Logger.Log("[GAME MODE] Game started");
		}

		public void BeginSuddenDeath()
		{
			// Unlike overtime, the phase start time is not reset, so TimeElapsed keeps counting
			// from the previous phase.
			_gameTimer = Engine.NetworkTime + OVERTIME_DURATION;
			NotifyGameStateChange(GameState.SuddenDeath);

			Logger.Log("[GAME MODE] Entering Sudden Death");
		}

		public void BeginOvertime()
		{
			_gameTimer = Engine.NetworkTime + OVERTIME_DURATION;
			_timePhaseStarted = Engine.NetworkTime;
			NotifyGameStateChange(GameState.Overtime);

			Logger.Log("[GAME MODE] Entering Overtime");
		}

		public void EndRound()
		{
			// Starting a new round?
			if (_modeInfo.MaxRounds > 1)
			{
				// Only multi-round modes act here; with MaxRounds of 1 or less nothing changes and
				// the caller's EndGame takes over.
				_round++;
				if (IsTeamBased)
				{
					// The team leading on score gains one extra point; a tie adds nothing.
					GameTeam winningTeam = GetWinningTeam();
					if (winningTeam == GameTeam.Team1)
					{
						_team1Score++;
					}
					else if (winningTeam == GameTeam.Team2)
					{
						_team2Score++;
					}
				}

				for (int i = 0; i < GameInstance.Players.Count; i++)
				{
					GameInstance.Players[i].ResetStatsRound();
					if (GameInstance.Players[i].IsHuman)
					{
						GameInstance.Players[i].SelectLoadout(-1);
					}
				}
				// The next round goes back through Starting with a fresh 10 countdown and cleared
				// pawns and pickups.
				_gameTimer = Engine.NetworkTime + STARTING_DURATION;
				_timePhaseStarted = Engine.NetworkTime;
				NotifyGameStateChange(GameState.Starting);
				GameInstance.ClearAllPawns();
				GameInstance.ClearAllOwnables();
				DespawnPickups();

				Logger.Log("[GAME MODE] Round over");
			}
		}

		public void EndGame()
		{
			_gameTimer = Engine.NetworkTime + GAME_OVER_DURATION;
			_timePhaseStarted = Engine.NetworkTime;
			NotifyGameStateChange(GameState.GameOver);
			// Flag consumed by the GameOver branch of OnServerUpdate.
			_endGameNeedsReset = true;
		}

		public void BeginIdle()
		{
			for (int i = 0; i < GameInstance.Players.Count; i++)
			{
				GameInstance.Players[i].ResetStats();
			}
			_team1Score = 0;
			_team2Score = 0;
			_round = 0;
			_gameTimer = Engine.NetworkTime;
			_timePhaseStarted = Engine.NetworkTime;
			// Scores and round are reset before notifying, and pawns, ownables and pickups are
			// cleared afterwards.
			NotifyGameStateChange(GameState.Idle);
			GameInstance.ClearAllPawns();
			GameInstance.ClearAllOwnables();
			DespawnPickups();

			Logger.Log("[GAME MODE] Waiting for players... Num objects: " + Engine.Entities.Count);
		}

		public void AddScore(GameTeam team)
		{
			// None is logged and ignored; any other non-team value throws.
			if (team == GameTeam.None)
			{
				Logger.LogError("Tried to remove score for None team, this is not valid!");
				return;
			}

			switch (team)
			{
				case GameTeam.Team1:
					_team1Score++;
					break;
				case GameTeam.Team2:
					_team2Score++;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		public void RemoveScore(GameTeam team)
		{
			// Same rules as AddScore; nothing stops a score from going below zero.
			if (team == GameTeam.None)
			{
				Logger.LogError("Tried to remove score for None team, this is not valid!");
				return;
			}

			switch (team)
			{
				case GameTeam.Team1:
					_team1Score--;
					break;
				case GameTeam.Team2:
					_team2Score--;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		#endregion

		#region Helper Methods
		protected virtual bool FilterSpawnAnchor(ItemSpawnAnchor spawnAnchor)
		{
			return true;
		}

		private void CoreUpdate(float dt)
		{
			// If the server is empty, set back to Idle state
			if (Engine.ServerContext.Clients.Count == 0 && !GameInstance.EnableLoadTesting)
			{
				// Load testing keeps the match running with no clients connected.
				BeginIdle();
				return;
			}
		}

		private void RespawnPickups(float dt)
		{
			for (int i = 0; i < _itemSpawners.Count; i++)
			{
				ItemSpawner spawner = _itemSpawners[i];
				ItemSpawnAnchor spawnAnchor = spawner.SourceAnchor;
				PickupBase item = spawner.ItemRef.Get();

				// HadPickup records last tick's presence, so the respawn delay starts only on the
				// tick the item disappears. Taken at 100 with RespawnTime 30, it returns at 130.
				bool hadItem = spawner.HadPickup;
				bool hasItem = item != null;
				spawner.HadPickup = hasItem;

				if (hadItem && !hasItem)
				{
					// The item spawned was taken now, set the count to wait
					spawner.TimerStarted = Engine.NetworkTime;
					spawner.ScheduledSpawnTime = Engine.NetworkTime + spawnAnchor.RespawnTime;
				}

				// This also covers the first spawn, since a new spawner holds a null reference
				// until its initial schedule passes.
				if (item == null && Engine.NetworkTime >= spawner.ScheduledSpawnTime)
				{
					PickupBase newItem = SpawnPickup(spawnAnchor);
					spawner.ItemRef = new GameEntityReference<PickupBase>(newItem);
				}

				// Writes the spawner back to its list slot so the updated fields persist.
				_itemSpawners[i] = spawner;
			}
		}

		private void DespawnPickups()
		{
			_tempPickups.Clear();
			GameInstance.GetEntitiesOfType(_tempPickups);
			int count = _tempPickups.Count;
			// Every PickupBase in the game is removed, not only those created by spawners.
			for (int j = 0; j < count; j++)
			{
				Engine.ServerContext.Despawn(_tempPickups[j]);
				_tempPickups[j].Destroy();
			}

			count = _itemSpawners.Count;
			for (int i = 0; i < count; i++)
			{
				ItemSpawner spawner = _itemSpawners[i];
				ItemSpawnAnchor spawnAnchor = spawner.SourceAnchor;
				// Reset the timers to be lost in time
				spawner.TimerStarted = Engine.NetworkTime;
				// Each spawner gets a new random initial delay, by the same rule Initialize uses.
				spawner.ScheduledSpawnTime = Engine.NetworkTime + MathUtils.Lerp(spawnAnchor.MinInitialSpawnTime, spawnAnchor.MaxInitialSpawnTime, (float)GameInstance.RNG.NextDouble());
				_itemSpawners[i] = spawner;
			}
		}

		#endregion
	}
}
