/*
 * Runs a game session for either a client or a server. It owns the player registry, the pawn,
 * projectile and collider lists, the active game mode entity, the room config, playlist, map and
 * arena, and it drives each frame through Tick. The client constructor listens for damage
 * feedback, the server constructor listens for input, map-vote and ready-state messages, and both
 * bind console commands. InitGameMode reads _currentMap.ID, so LoadMap must run before it, and
 * SelectRandomMode reads the playlist, so LoadPlaylist, which also loads the config, must run
 * first. Mode state changes drive map voting, and each death goes through NotifyPlayerDeath into
 * awards, medals, directives and network messages.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SYBEVAN.Logging;
using Newtonsoft.Json;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.Client;
using Neon.Core.Server;
using Neon.Core.IO;
using Neon.Core.Entities;
using Neon.Core.Server.CommandSystem;
using Neon.Debug;
using NorviRio.Core.Input;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.StorageServices;

namespace NorviRio.Core
{
    public sealed partial class NorviRioCore
    {
		public const int AnyRoomID = -1; //indicates the client is requesting any public room that is currently joinable
		public const int CreateCustomGameRoomID = -2; //indicates the client is requesting to create a custom game and does not want to join any room
		/// <summary>
		/// This is the time window, in seconds, that NotifyPlayerDeath passes to GetDamagers and
		/// GetVictims when it looks for assist and savior candidates.
		/// </summary>
		public const float AssistTimeThreshold = 2.0f;

		/// <summary>
		/// These are fractions of arena width trimmed from the left and right edges for tutorial
		/// airstrikes. With 0.76 and 0.0, the strike covers only the rightmost 24 percent of the
		/// arena.
		/// </summary>
		public const float FTUEAirstrikeMinOffsetPercent = 0.76f;
		public const float FTUEAirstrikeMaxOffsetPercent = 0.0f;

		/// <summary>
		/// Slow-motion settings for ChangeTimeScale. For a duel kill, the scale tweens to 0.1 over
		/// 0.2 seconds. Once 2 seconds have passed since the call, Tick tweens it back to 1 over
		/// the same 0.2 seconds.
		/// </summary>
		private const float SlowMoTimeScale = 0.1f;
		private const float SlowMoKillTweenDuration = 0.2f;
		private const float SlowMoKillDuration = 2.0f;
		private const float SlowMoEndGameTweenDuration = 0.5f;
		private const float SlowMoEndGameDuration = 8.0f;

		public event AwardScoreHandler OnScoreAwarded;

		public event GameStateHandler OnGameStateChanged;

		public event PredictedProjectileCreateHandler OnPredictedProjectileCreated;

		public event PredictedProjectileDestroyHandler OnPredictedProjectileDestroyed;

		public event PredictedProjectileReplaceHandler OnPredictedProjectileReplaced;

		public event ExecuteCommandHandler OnExecuteCommand;

		/// <summary>
		/// GameStateChangedHandler creates this at GameOver and sets it back to null when building
		/// vote choices throws. The vote message handlers check for null before using it.
		/// </summary>
		private MapVotingController _votingController;

		/// <summary>
		/// _playerMap gives lookup by ID, and _playerList keeps registration order for iteration.
		/// RegisterPlayer and UnregisterPlayer update the two together.
		/// </summary>
		private Dictionary<ushort, BasePlayerController> _playerMap;
		/// <summary>
		/// Predicted and server-confirmed projectiles are keyed by their byte ShotSequence.
		/// Dictionary.Add throws if the same sequence is added twice to one of them.
		/// </summary>
		private Dictionary<byte, ProjectileEntity> _localProjectiles;
		private Dictionary<byte, ProjectileEntity> _realProjectiles;
		private List<BasePlayerController> _playerList;
		/// <summary>
		/// Counts controllers whose IsHuman was true when registered; UnregisterPlayer decrements
		/// it.
		/// </summary>
		private int _humanPlayerCount;

		private List<IPlayableEntity> _pawnList;
		private List<ProjectileEntity> _projectiles;
		private List<ICollider> _dynamicColliders;

		/// <summary>
		/// Scratch lists reused by hitscan and NotifyPlayerDeath to avoid allocating on every call.
		/// Each use clears them first, so they carry nothing from one call to the next.
		/// </summary>
		private List<ICollider> _tempHitscanCandidates;
		private List<BasePlayerController> _tempAssistCandidates;
		private List<PlayerKillInfo> _tempKillList;

		private IGameMode _mode;
		private Arena _arena;
		private CheatSettings _cheatSettings = new CheatSettings();

		public Neon.Core.GameEngine.GameEngine Engine;

		private IInputController _inputController;
		/// <summary>
		/// Null until SetLocalPlayer is called. LocalPlayer resolves it through the player map on
		/// every read.
		/// </summary>
		private ushort? _localPlayerID;
		/// <summary>
		/// Starts at 1. CreatePlayer hands out the current value and then moves past any IDs
		/// already registered.
		/// </summary>
		private ushort _nextPlayerID = 1;
		private IDataService _data;
		private RoomConfig _config;
		private Map _currentMap;
		private byte[] _lastSceneRawData;
		private Playlist _playlist;
		private List<AirstrikeController> _runningAirstrikes = new List<AirstrikeController>();

		/// <summary>
		/// The Tickrate setter keeps this in step with the rate: 30 ticks per second gives a
		/// timestep of 1/30 second.
		/// </summary>
		float _serverTimestep = 1.0f / 30;
		int _serverTickrate = 30;
		float _timeScale = 1.0f;

		/// <summary>
		/// Tween state for the time scale. The lerp factor runs from 1 down to 0 over the tween
		/// duration, blending from the previous scale to the target. A positive reverse delay later
		/// starts a second tween back to 1.
		/// </summary>
		private float _tweenPreviousTimeScale;
		private float _tweenTargetTimeScale;
		private float _tweenTimeScaleTweenDuration;
		private float _tweenTimeScaleLerpFactor;
		private float _tweenReverseDelay;

		/// <summary>
		/// Static, so every core instance gets a different seed. The first construction seeds it
		/// from the current millisecond, and every constructor then increments it atomically.
		/// </summary>
		private static int _nextRandSeed = -1;
		private Random _rand;
		private IStorageService _storageService;
		private MedalManager _medalManager;
		private int _customGameHostUserID;
		private bool _isCustom;
		private bool _allowSpectatorsPastSkirmish;

		/// <summary>
		/// Static, so Tick and DrawDebugOverlay are serialized across all core instances in the
		/// process, not just within one.
		/// </summary>
		private static object _debugDrawerLock = new object();

		//constructor inits that both client and server common
		private NorviRioCore(IDataService gameData, IStorageService storageService, ISBMLog logger)
		{
			//NOTE: we want to defer object construction until runtime if at all possible,
			//so that the core can be created via its types at compile time

			//init
			_playerMap = new Dictionary<ushort, BasePlayerController>();
			_localProjectiles = new Dictionary<byte, ProjectileEntity>();
			_realProjectiles = new Dictionary<byte, ProjectileEntity>();
			_playerList = new List<BasePlayerController>();

			_pawnList = new List<IPlayableEntity>();
			_projectiles = new List<ProjectileEntity>();
			_dynamicColliders = new List<ICollider>();

			_tempHitscanCandidates = new List<ICollider>();
			_tempAssistCandidates = new List<BasePlayerController>();
			_tempKillList = new List<PlayerKillInfo>();

			_arena = new Arena();
			_medalManager = new MedalManager(this);

			_storageService = storageService;

			//init RNG
			Interlocked.CompareExchange(ref _nextRandSeed, DateTime.Now.Millisecond, -1);
			// CompareExchange replaces the seed only while it is still -1, so concurrent first
			// constructions agree on one starting value. Increment then gives each instance the
			// next number; for example, a start of 500 yields seeds 501, 502 and so on.
			_rand = new Random(Interlocked.Increment(ref _nextRandSeed));

			//set internal stuff
			_data = gameData;
			_arena.Logger = logger;
		}

		public NorviRioCore(IDataService gameData, IStorageService storageService, IGameClient clientContext, IInputController inputController, ISBMLog logger, IDebugDrawer debugDrawer) : this(gameData, storageService, logger)
		{
			// The client role needs a client context; a null one throws before any engine is
			// created.
			if (clientContext == null)
			{
				throw new ArgumentNullException();
			}

			Engine = new Neon.Core.GameEngine.GameEngine(logger, debugDrawer, clientContext);
			_inputController = inputController;

			// Binding after the engine exists registers every [Command] method of this object,
			// including those in the commands part of the class.
			Engine.BindCommands(this);

			//bind client network handlers
			clientContext.AddMessageListener((ushort)GameMessageType.GameplayPlayerDamage, HandleMsgPlayerDamage);
		}

		public NorviRioCore(IDataService gameData, IStorageService storageService, Neon.Core.Server.IServerRoom serverContext, ISBMLog logger, IDebugDrawer debugDrawer) : this(gameData, storageService, logger)
		{
			if (serverContext == null)
			{
				throw new ArgumentNullException();
			}

			Engine = new Neon.Core.GameEngine.GameEngine(logger, debugDrawer, serverContext);
			// The server has no input device; player input arrives through HandleMsgPlayerInput
			// instead.
			_inputController = null;

			Engine.BindCommands(this);

			//bind server network handlers
			serverContext.AddMessageListener((ushort)GameMessageType.ClientInput, HandleMsgPlayerInput);
			serverContext.AddMessageListener((ushort)GameMessageType.RequestMapVotes, OnRequestMapVotes);
			serverContext.AddMessageListener((ushort)GameMessageType.CastMapVote, OnMapVoted);
			serverContext.AddMessageListener((ushort)GameMessageType.OutLobbyReadyStateChanged, HandleMsgPlayerIsReadySet);
		}

		public IStorageService StorageService
		{
			get
			{
				return _storageService;
			}
			set
			{
				_storageService = value;
			}
		}

		public Arena GameArena
		{
			get
			{
				return _arena;
			}
		}

		public MedalManager GameMedals
		{
			get
			{
				return _medalManager;
			}
		}

		public IInputController InputDevice
		{
			get
			{
				return _inputController;
			}
			set
			{
				_inputController = value;
			}
		}

		public BasePlayerController LocalPlayer
		{
			get
			{
				// The map is searched on each read, so this returns null once the local player is
				// unregistered, even while the ID is still set.
				return _localPlayerID != null ? FindPlayerByID(_localPlayerID.Value) : null;
			}
		}

		public List<BasePlayerController> Players
		{
			// Returns the live list, not a copy, so callers see registrations and removals as they
			// happen.
			get
			{
				return _playerList;
			}
		}

		public int HumanPlayerCount
		{
			get
			{
				return _humanPlayerCount;
			}
		}

		public List<IPlayableEntity> Pawns
		{
			get
			{
				return _pawnList;
			}
		}

		public List<ProjectileEntity> Projectiles
		{
			get
			{
				return _projectiles;
			}
		}

		public IDataService GameData
		{
			get
			{
				return _data;
			}
		}

		public RoomConfig Config
		{
			get
			{
				return _config;
			}
		}

		public Map Map
		{
			get
			{
				return _currentMap;
			}
		}

		public Playlist Playlist
		{
			get
			{
				return _playlist;
			}
			set
			{
				_playlist = value;
			}
		}

		public IGameMode GameMode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		public CheatSettings Cheats
		{
			get
			{
				return _cheatSettings;
			}
		}

		public bool EnableLoadTesting { get; set; }

		public System.Random RNG
		{
			get
			{
				return _rand;
			}
		}

		public bool IsTutorial
		{
			get
			{
				// Playlist ID 0 marks the tutorial unless the room is custom. A null playlist
				// gives false, because a null int? is never equal to 0.
				return _playlist?.ID == 0 && !_isCustom;
			}
		}

		public bool IsCustom
		{
			get
			{
				return _isCustom;
			}
			set
			{
				_isCustom = value;
			}
		}

		public int CustomGameHostUserID
		{
			get
			{
				return _customGameHostUserID;
			}
			set
			{
				_customGameHostUserID = value;
			}
		}

		public bool AllowSpectatorsPastSkirmish
		{
			get
			{
				return _allowSpectatorsPastSkirmish;
			}
			set
			{
				_allowSpectatorsPastSkirmish = value;
			}
		}

		public List<BotData> AvailableBots { get; set; }

		public List<BotPlayerController> Bots { get; set; }

		public int Tickrate
		{
			get
			{
				return _serverTickrate;
			}

			set
			{
				// Both fields change together. For example, 60 gives a timestep of about 0.0167
				// seconds, and because this is float division, 0 gives infinity instead of
				// throwing.
				_serverTickrate = value;
				_serverTimestep = 1.0f / value;
			}
		}

		public float Timestep
		{
			get
			{
				return _serverTimestep;
			}
		}

		public float TimeScale
		{
			get
			{
				return _timeScale;
			}
		}

		public void LoadConfig(int configID)
		{
			if (_data == null)
			{
				throw new InvalidOperationException();
			}

			// The field is assigned before the null check, so an unknown ID leaves _config null
			// when the KeyNotFoundException is thrown.
			_config = _data.GetRoomConfig(configID);
			if (_config == null)
			{
				throw new KeyNotFoundException("Could not find config ID: " + configID.ToString());
			}
		}

		public void LoadPlaylist(int playlistID)
		{
			if (_data == null)
			{
				throw new InvalidOperationException();
			}

			// The playlist is replaced before its ConfigID is loaded, so a missing config throws
			// while the new playlist stays in place.
			_playlist = _data.GetPlaylist(playlistID);
			if (_playlist == null)
			{
				throw new KeyNotFoundException("Could not find playlist ID: " + playlistID.ToString());
			}

			//important to load the config for the new playlist too!
			this.LoadConfig(_playlist.ConfigID);
		}

		public void LoadPlaylist(Playlist playlist)
		{
			// With no null check, a null playlist throws a NullReferenceException when ConfigID is
			// read.
			_playlist = playlist;

			//important to load the config for the new playlist too!
			this.LoadConfig(_playlist.ConfigID);
		}

		public void LoadMap(int mapID)
		{
			if (_data == null)
			{
				throw new InvalidOperationException();
			}

			_currentMap = _data.GetMap(mapID);
			if (_currentMap == null)
			{
				throw new KeyNotFoundException("Could not find map ID: " + mapID.ToString());
			}

			// Map assets are read from content storage under Arena/ with a .dat suffix, so asset X
			// is read from Arena/X.dat. A failed read is only logged, which leaves the previous
			// scene in the arena.
			string filename = String.Format("Arena/{0}.dat", _currentMap.Asset);
			LoadSceneFromFile(filename);

			// An existing mode learns the new map ID here. When there is no mode yet, InitGameMode
			// copies it from _currentMap later.
			if (_mode != null)
			{
				_mode.MapID = mapID;
			}
		}

		public void Tick(float dt)
		{
			lock (_debugDrawerLock)
			{
				//handle time scaling
				if (_tweenReverseDelay > 0.0f)
				{
					// The reverse delay counts down in unscaled time. When it runs out, a new
					// tween starts from the current scale back to 1, reusing the last tween
					// duration.
					_tweenReverseDelay -= dt;
					if (_tweenReverseDelay <= 0.0f)
					{
						_tweenReverseDelay = 0.0f;
						_tweenTimeScaleLerpFactor = 1.0f;
						_tweenTargetTimeScale = 1.0f;
						_tweenPreviousTimeScale = _timeScale;
					}
				}

				if (_tweenTimeScaleLerpFactor > 0.0f)
				{
					// The factor drops by dt over the duration each tick. For example, a 0.2
					// second duration with dt 0.05 goes 1, 0.75, 0.5, 0.25, 0. The lerp runs from
					// target to previous, so a factor of 1 means the old scale and 0 means the
					// target.
					_tweenTimeScaleLerpFactor -= dt / _tweenTimeScaleTweenDuration;
					if (_tweenTimeScaleLerpFactor < 0.0f)
					{
						_tweenTimeScaleLerpFactor = 0.0f;
					}

					_timeScale = MathUtils.Lerp(_tweenTargetTimeScale, _tweenPreviousTimeScale, _tweenTimeScaleLerpFactor);
				}

				//game loop
				Engine.Tick(dt * _timeScale);

				// The engine advances by scaled time, so dt 0.033 at scale 0.1 moves it 0.0033.
				// Airstrikes tick once per frame whatever the scale. The loop runs backwards so
				// that RemoveAt of a strike whose Tick returned false does not skip the next
				// entry.
				for (int i = _runningAirstrikes.Count - 1; i >= 0; i--)
				{
					if (!_runningAirstrikes[i].Tick())
					{
						_runningAirstrikes.RemoveAt(i);
					}
				}
			}
		}

		public void ChangeTimeScale(float targetTimeScale, float tweenDuration = 0.0f, float reverseDelay = 0.0f, bool sendToClient = true)
		{
			if (tweenDuration > 0.0f)
			{
				//start tween
				_tweenPreviousTimeScale = _timeScale;
				_tweenTargetTimeScale = targetTimeScale;
				_tweenTimeScaleTweenDuration = tweenDuration;
				_tweenTimeScaleLerpFactor = 1.0f;

				// A reverse delay only applies together with a tween. A zero delay leaves any
				// reverse pending from an earlier call still running.
				if (reverseDelay > 0.0f)
				{
					_tweenReverseDelay = reverseDelay;
				}
			}
			else
			{
				//hard switch time scale
				_tweenReverseDelay = 0.0f;
				// A hard switch cancels both the running tween and any pending reverse.
				_tweenTimeScaleLerpFactor = 0.0f;
				_timeScale = targetTimeScale;
			}

			// Clients receive the raw arguments rather than the current blended scale. Passing
			// false for sendToClient keeps the change on the server.
			if (Engine.ContextType == GameContext.Server && sendToClient)
			{
				//notify clients
				var msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.SetTimeScale);
				msg.WriteSingle(targetTimeScale);
				msg.WriteSingle(tweenDuration);
				msg.WriteSingle(reverseDelay);
				Engine.ServerContext.EndMessage(msg, QoSChannel.Unreliable);
			}
		}

		public void SelectRandomMode()
		{
			if (_data == null)
			{
				throw new InvalidOperationException();
			}

			// GameModeList is a comma-separated list of IDs wrapped in brackets so it parses as a
			// JSON array; "3,5,8" becomes [3,5,8], and one entry is chosen at random. An empty
			// list makes Next(0,0) return 0, and indexing then throws.
			int[] modeList = JsonConvert.DeserializeObject<int[]>(String.Format("[{0}]", _playlist.GameModeList));
			int modeID = modeList[_rand.Next(0, modeList.Length)];
			GameMode modeInfo = _data.GetGameMode(modeID);
			if (modeInfo == null)
			{
				throw new KeyNotFoundException("Could not find mode ID: " + modeID.ToString());
			}

			InitGameMode(modeInfo);
		}

		public void InitDataService(IDataService gameData)
		{
			_data = gameData;
		}

		public void InitGameMode(GameMode info)
		{
			//teardown old game mode
			GameMode oldInfo = null;
			// The old mode is unsubscribed, despawned and destroyed before the new one is built.
			// Its ModeInfo is kept to decide later whether teams need reassigning.
			if (_mode != null)
			{
				oldInfo = _mode.ModeInfo;
				_mode.GameStateChanged -= GameStateChangedHandler;
				Despawn(_mode as GameEntity);
				(_mode as GameEntity).Destroy();
			}

			//dynamic instantiate by entity type
			Neon.Core.Entities.INetworkedEntity entityTemplate = this.Engine.EntityTable.FindByName(info.Asset);
			// The template is looked up by asset name and must implement both IGameMode and
			// ILogicalEntity. Each failed check throws InvalidOperationException.
			if (entityTemplate == null)
			{
				throw new InvalidOperationException(String.Format("Failed to find game mode template {0}", info.Asset));
			}

			//check to see if it's a valid game mode
			if (!(entityTemplate is IGameMode))
			{
				throw new InvalidOperationException(String.Format("Entity template {0} is not a game mode type", info.Asset));
			}

			if (!(entityTemplate is ILogicalEntity))
			{
				throw new InvalidOperationException(String.Format("Entity template {0} does not implement ILogicalEntity", info.Asset));
			}

			//template must exist and be an IGameMode derived type so should be safe
			GameEntity newModeEntity = this.Engine.Instantiate<GameEntity>(entityTemplate);
			(newModeEntity as ILogicalEntity).InitEntity(this);
			// This uses the engine's Instantiate rather than the core's overload, so InitEntity is
			// called by hand here before the entity is enabled and spawned.
			newModeEntity.Enabled = true;
			this.Spawn(newModeEntity);

			//initialize game mode entity
			_mode = newModeEntity as IGameMode;
			// This reads the loaded map, so LoadMap has to have run before this method.
			_mode.MapID = _currentMap.ID;
			_mode.ModeInfo = info;

			_mode.GameStateChanged += GameStateChangedHandler;

			// Teams are reset only in non-custom rooms, and only when the new ModeInfo differs
			// from the old one, so reinitializing the same mode keeps the current teams. Every
			// team is cleared before any OnPlayerAdded call, so the mode places each player into
			// an empty layout.
			if(!_isCustom && info != oldInfo)
			{
				//only assign teams when game mode changed
				//reset team on all players first
				for (int i = 0; i < Players.Count; i++)
				{
					Players[i].Team = GameTeam.None;
				}

				for (int i = 0; i < Players.Count; i++)
				{
					_mode.OnPlayerAdded(Players[i]);
				}

				//if the new mode is team-based, ensure all players are assigned a team or bad things can happen
				if (_mode.IsTeamBased)
				{
					// A player the mode left without a team is logged and given the smaller team
					// by AutoAssignTeam, which counts the assignments made so far.
					for (int i = 0; i < Players.Count; i++)
					{
						if (Players[i].Team == GameTeam.None)
						{
							Engine.Logger.LogError(String.Format("Player {0} was not correctly assigned a team!!", this.Players[i].Name));
							Players[i].Team = AutoAssignTeam();
						}
					}
				}
			}
		}

		public void InitMapVoting()
		{
			// Captures the current playlist, mode info and map at the moment voting begins.
			_votingController = new MapVotingController(this, _playlist, _mode.ModeInfo, _currentMap);
		}

		public PlayerSpawnAnchor GetSpawnPoint(BasePlayerController player)
		{
			if (_mode != null)
			{
				return _mode.GetSpawnPoint(player);
			}

			// With no mode, the warning is logged and null returned, and CreatePawn then leaves
			// the pawn at its template position.
			Engine.Logger.LogWarning("No game mode registered");
			return null;
		}

		public PlayerSpawnAnchor GetSpawnPoint(IOwnableEntity entity)
		{
			//assume the owner is the instigating player
			return GetSpawnPoint(entity.Owner);
		}

		public void NotifyPlayerDeath(PlayerDeathInfo info)
		{
			// The victim's death count goes up first, whatever caused the death.
			info.Victim.AddDeath();

			//an instigator can be null meaning the death was a syscall like drowning, falling in lava, etc.
			if (info.Instigator != null)
			{
				// Kill credit needs a different player on an opposing team. A teammate kill, or a
				// self-kill with an instigator, skips every award here but still reaches the duel
				// slow motion, the mode, medal and directive hooks, and the broadcast.
				if (!info.Instigator.CompareTeam(info.Victim) && info.Instigator != info.Victim)
				{
					if (info.Projectile != null)
					{
						info.Projectile.KillCount++;
					}

					info.Instigator.AddKill();
					// Perk charge is PerkChargeMultiplier times XPBase, while the kill award is
					// XPBase cut to an int. For example, XPBase 100 with a multiplier of 1.5 gives
					// 150 charge and 100 points.
					info.Instigator.AddPerkCharge(this.Config.PerkChargeMultiplier * this.Config.XPBase);

					this.GiveAward(info.Instigator, info.Victim, AwardKillType.Kill, (int)this.Config.XPBase, info.WeaponInfo.ID);
					info.Instigator.UpdateKillList(info.Victim);
					info.Victim.UpdateRecentKillersList(info.Instigator);

					// Killing the assigned bounty target records a win, tells only the killer's
					// client, and clears the target so the same kill is not counted again.
					if (info.Instigator.BountyTarget == info.Victim)
					{
						RecordBountyComplete(info.Instigator);

						var bountyMsg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.BountyComplete);
						Engine.ServerContext.EndMessage(info.Instigator.OwnerClient, bountyMsg, QoSChannel.Unreliable);

						info.Instigator.BountyTarget = null;
					}

					//only assign assists in team-based modes
					if (_mode != null && _mode.IsTeamBased)
					{
						// Every recent damager other than the killer gets an assist worth a
						// quarter of XPBase, for example 25 out of 100.
						_tempAssistCandidates.Clear();
						info.Victim.GetDamagers(_tempAssistCandidates, AssistTimeThreshold);
						for (int i = 0; i < _tempAssistCandidates.Count; i++)
						{
							BasePlayerController assistee = _tempAssistCandidates[i];
							if (assistee == info.Instigator)
							{
								continue;
							}

							//assist!
							assistee.AddAssist();
							this.GiveAward(assistee, null, AwardKillType.Assist, (int)(this.Config.XPBase * 0.25f), info.WeaponInfo.ID);
							DirectiveManager.OnAssist(this, assistee);
						}

						//saviour
						_tempAssistCandidates.Clear();
						// For each player from GetVictims, other than the killer, whose pawn is
						// damageable, alive and at 20 percent health or less, the killer earns
						// Savior for half of XPBase. The award is paid once per such player.
						info.Victim.GetVictims(_tempAssistCandidates, AssistTimeThreshold);
						for (int i = 0; i < _tempAssistCandidates.Count; i++)
						{
							if (_tempAssistCandidates[i] == info.Instigator)
							{
								continue;
							}

							if (_tempAssistCandidates[i].ControlledEntity == null)
							{
								continue;
							}

							if (!(_tempAssistCandidates[i].ControlledEntity is IDamageable))
							{
								continue;
							}

							//if the victim helped kill someone, and the victim is in danger of dying,
							//and the player who helped kill the victim helped them avoid death,
							//award the savior assist

							IDamageable damageable = _tempAssistCandidates[i].ControlledEntity as IDamageable;

							if (damageable.HealthPercent <= 0.2f && damageable.IsAlive)
							{
								//savior
								this.GiveAward(info.Instigator, null, AwardKillType.Savior, (int)(this.Config.XPBase * 0.5f), info.WeaponInfo.ID);
							}
						}

						_tempKillList.Clear();
						// For each kill the victim made in the last 3 seconds, other than a kill
						// of the killer, the killer earns Avenger for a quarter of XPBase. Like
						// the assist and savior awards, this only happens in team-based modes.
						info.Victim.GetKills(_tempKillList, 3.0f);
						for(int i = 0; i < _tempKillList.Count; ++i)
						{
							PlayerKillInfo killInfo = _tempKillList[i];
							if(killInfo.Victim.Get() == info.Instigator)
							{
								//skip the player who killed this player as they already get an award for that
								continue;
							}

							this.GiveAward(info.Instigator, null, AwardKillType.Avenger, (int)(this.Config.XPBase * 0.25f), info.WeaponInfo.ID);
						}
					}
				}
				
				// Any death with an instigator in a duel triggers slow motion, including teammate
				// kills and self-kills.
				if(_mode != null && _mode is GameModeDuel)
				{
					//in 1v1 mode, each death turns on slomo
					ChangeTimeScale(SlowMoTimeScale, SlowMoKillTweenDuration, SlowMoKillDuration);
				}
			}
			else
			{
				// A death with no instigator counts as a suicide. The award goes to the victim
				// with zero points and weapon ID -1.
				this.GiveAward(info.Victim, info.Victim, AwardKillType.Suicide, 0, -1);
				info.Victim.AddSuicide();
			}

			if (_mode != null)
			{
				_mode.OnPlayerDied(info);
			}

			if (_medalManager != null)
			{
				_medalManager.OnPlayerDied(info);
			}

			DirectiveManager.OnPlayerDied(this, info);

			//send actual death message
			
			var msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.PlayerKilled);
			// The PlayerKilled layout is: victim ID; weapon ID, or 0 when unknown; a flag followed
			// by the projectile network ID; two direction singles; and a flag followed by the
			// killer ID and kill streak. Readers have to follow this exact order.
			msg.WriteUInt16(info.Victim.PlayerID);

			if (info.WeaponInfo != null)
			{
				msg.WriteInt32(info.WeaponInfo.ID);
			}
			else
			{
				msg.WriteInt32(0);
			}

			if (info.Projectile != null)
			{
				msg.WriteBool(true);
				msg.WriteUInt32(info.Projectile.NetworkID.Value);
			}
			else
			{
				msg.WriteBool(false);
			}

			// This is the vector from the victim's pawn to the projectile. It stays zero when
			// there is no projectile or no pawn.
			Vector2D impactDirection = Vector2D.Zero;
			if (info.Projectile != null && info.Victim.ControlledEntity != null)
			{
				impactDirection = info.Projectile.Position - ((IMoveableEntity)info.Victim.ControlledEntity).Position;
			}
			msg.WriteSingle(impactDirection.X, 0.01f);
			msg.WriteSingle(impactDirection.Y, 0.01f);

			msg.WriteBool(info.Instigator != null);
			if (info.Instigator != null)
			{
				msg.WriteUInt16(info.Instigator.PlayerID);
				msg.WriteUInt16((ushort)info.Instigator.KillStreak);
			}

			Engine.ServerContext.EndMessage(msg, QoSChannel.Unreliable);

			// With single-use loadouts, every client is told which loadout index the victim now
			// has selected.
			if (_mode != null && _mode.SingleUseLoadouts)
			{
				msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.CurrentLoadoutResult);
				msg.WriteUInt16(info.Victim.PlayerID);
				msg.WriteByte((byte)info.Victim.SelectedLoadoutIndex);
				Engine.ServerContext.EndMessage(msg, QoSChannel.Unreliable);
			}
		}

		public void DrawDebugOverlay()
		{
			// Uses the same static lock as Tick, so drawing never overlaps a simulation step.
			lock (_debugDrawerLock)
			{
				Engine.DrawDebugOverlay();
			}
		}

		public GameTeam AutoAssignTeam()
		{
			int team1 = 0;
			int team2 = 0;

			for (int i = 0; i < Players.Count; i++)
			{
				if (Players[i].Team == GameTeam.Team1)
				{
					team1++;
				}
				else if (Players[i].Team == GameTeam.Team2)
				{
					team2++;
				}
			}

			// Ties go to Team2: 3 against 3 returns Team2, while 2 against 3 returns Team1.
			// Players with no team are not counted.
			if (team1 < team2)
			{
				return GameTeam.Team1;
			}

			return GameTeam.Team2;
		}

		public void StartAirstrike(BasePlayerController instigator, int weaponID)
		{
			bool isFTUEAirstrike = false;
			// Every airstrike in a GameModeFTUE match takes the narrowed tutorial path.
			if (this.GameMode is GameModeFTUE)
			{
				isFTUEAirstrike = true;
			}
			StartAirstrike(instigator, weaponID, isFTUEAirstrike);
		}

		public void StartAirstrike(BasePlayerController instigator, int weaponID, bool isFtueAirstrike)
		{
			float minX = GameArena.Bounds.Min.X;
			float maxX = GameArena.Bounds.Max.X;
			// The strike drops facing left when the instigator's pawn is left of the arena centre,
			// and faces right when there is no pawn. The tutorial variant forces left and keeps
			// only the right-hand span, so bounds of 0 to 100 become 76 to 100.
			bool dropFacingLeft = instigator.ControlledEntity != null && ((IMoveableEntity)instigator.ControlledEntity).Position.X < GameArena.Bounds.Center.X;
			if (isFtueAirstrike)
			{
				//we want the FTUE to target closer to the player so the death is more powerful.
				//the airstrike launched for the ftue is also double in strength
				
				float rangeX = maxX - minX;
				minX += rangeX * FTUEAirstrikeMinOffsetPercent;
				maxX -= rangeX * FTUEAirstrikeMaxOffsetPercent;
				dropFacingLeft = true;
			}

			StartAirstrike(instigator, weaponID, dropFacingLeft, minX, maxX);
		}

		public void StartAirstrike(BasePlayerController instigator, int weaponID, bool dropFacingLeft, float minX, float maxX)
		{
			//the area outside bounds and above the arena in which the missile flies
			float launcherHeight = GameArena.Bounds.Max.Y + 10.0f;
			// An instigator without a pawn ends the call before any missile or message is created.
			if (instigator.ControlledEntity == null)
			{
				return;
			}

			float arenaWidth = maxX - minX;

			// One missile per 3 units of width, truncated: a width of 100 gives 33 and a width of
			// 24 gives 8. The first missile starts 5 units inside the chosen edge and 10 units
			// above the arena top.
			int missileCount = (int)(arenaWidth / 3);
			float direction = 1.0f;
			float initialAngle = -70.0f;
			Vector2D initialPosition = new Vector2D(minX + 5.0f, launcherHeight);
			// Facing left flips the sign of the step, mirrors the launch angle from -70 to 250
			// degrees, and moves the start to the right edge.
			if (dropFacingLeft)
			{
				direction = -1;
				initialAngle = 250.0f;
				initialPosition.X = maxX - 5.0f;
			}

			Weapon weapon = _data.GetWeapon(weaponID);
			if (weapon == null)
			{
				Engine.Logger.LogError("Attempted to start airstrike with invalid weapon ID: " + weaponID);
				return;
			}

			AirstrikeController controller = new AirstrikeController(instigator, this, weapon, missileCount, 0.35f, 3.0f * direction, initialPosition, initialAngle);
			// The strike advances in Tick until its own Tick returns false. ClearAllOwnables
			// removes every running strike, and RemoveAllOwnables removes those of one instigator.
			_runningAirstrikes.Add(controller);

			var msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.AirstrikeInbound);
			msg.WriteUInt16(instigator.PlayerID);
			Engine.ServerContext.EndMessage(msg, QoSChannel.SemiReliable);
		}

		public void RemoveBountyTarget(BasePlayerController target)
		{
			// Everyone hunting the removed target loses the bounty. The target is cleared, the
			// hunter's client gets BountyCancelled with a single 0 bit as the reason, and the
			// result is recorded as BountyLeft.
			for (int i = 0; i < Players.Count; i++)
			{
				if (Players[i].BountyTarget == target)
				{
					Players[i].BountyTarget = null;

					var bountyMessage = Engine.ServerContext.BeginMessage((ushort)GameMessageType.BountyCancelled);
					bountyMessage.WriteBits(0, 1); //cancel reason
					Engine.ServerContext.EndMessage(Players[i].OwnerClient, bountyMessage, QoSChannel.Unreliable);
					RecordBountyLoss(Players[i], BountyLostStatus.BountyLeft);
				}
			}
		}

		public void ClearAllBounties()
		{
			for (int i = 0; i < Players.Count; i++)
			{
				// Null means no bounty outcome is recorded for that player.
				Players[i].BountyResult = null;
			}
		}

		public void RecordBountyLoss(BasePlayerController player, BountyLostStatus reason)
		{
			// The struct is filled field by field without a constructor, so C# requires every
			// field to be assigned before it is stored.
			BountyResult bounty;
			bounty.UserID = player.UserID;
			bounty.WonBounty = false;
			bounty.LostStatus = reason;
			player.BountyResult = bounty;
		}

		public void RecordBountyComplete(BasePlayerController player)
		{
			BountyResult bounty;
			bounty.UserID = player.UserID;
			bounty.WonBounty = true;
			bounty.LostStatus = 0;
			player.BountyResult = bounty;
		}

		//awards a player a score reward in honor of killing / dying / vengeance / they are just so good. applies to player death
		public void GiveAward(BasePlayerController player, BasePlayerController affectedPlayer, AwardKillType award, int points, int weaponID)
		{
			// Points are added before any client check, so a player with no owning client still
			// scores but receives no message. Only the server may call this.
			player.Score += points;

			//send to client
			if (Engine.ContextType != GameContext.Server)
			{
				throw new System.InvalidOperationException();
			}

			if (player.OwnerClient == null)
			{
				return;
			}

			// Award kinds with no mapping here, such as Suicide, reach listeners as
			// ScoreActionType.None, while the message still carries the raw award value.
			ScoreActionType actionType = ScoreActionType.None;
			switch (award)
			{
				case AwardKillType.Kill:
				{
					actionType = ScoreActionType.Kill;
					break;
				}
				case AwardKillType.Assist:
				{
					actionType = ScoreActionType.Assist;
					break;
				}
				case AwardKillType.Avenger:
				{
					actionType = ScoreActionType.Avenger;
					break;
				}
				case AwardKillType.Savior:
				{
					actionType = ScoreActionType.Savior;
					break;
				}
				case AwardKillType.SentryDestroyed:
				case AwardKillType.DroneDestroyed:
				{
					actionType = ScoreActionType.RobotKill;
					break;
				}
			}

			if (OnScoreAwarded != null)
			{
				OnScoreAwarded(player, affectedPlayer, ScoreType.Action, actionType, weaponID);
			}

			var msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.ScoreReward);
			msg.WriteByte((byte)ScoreType.Action); //score reward type
			msg.WriteByte((byte)award); //kill type
			msg.WriteVarInt16((short)points); //number of points to give
			// The ScoreReward layout is: reward type, award, points as a variable-length 16-bit
			// value, and the affected player ID as a signed 16-bit value, with -1 for none. Points
			// above 32767 wrap in the short cast.
			msg.WriteInt16(affectedPlayer != null ? ((short)affectedPlayer.PlayerID) : ((short)-1)); //affected player id

			Engine.ServerContext.EndMessage(player.OwnerClient, msg, QoSChannel.SemiReliable);
		}

		//awards a player a medal
		public void GiveMedal(BasePlayerController player, AwardMedalType medal)
		{
			if (Engine.ContextType != GameContext.Server)
			{
				throw new System.InvalidOperationException();
			}

			// The medal enum value is used as the row ID. A missing row is logged and grants
			// nothing.
			Medal medalType = GameData.GetMedal((int)medal);
			if (medalType == null)
			{
				Engine.Logger.LogError(String.Format("Medal type not found or invalid ID: {0}", medal));
				return;
			}

			if (OnScoreAwarded != null)
			{
				OnScoreAwarded(player, null, ScoreType.Medal, ScoreActionType.None, (int)medal);
			}

			// Points are XPMultiplier times XPBase, truncated; 1.5 with 100 gives 150. Listeners
			// are notified before the score and medal count change.
			int score = (int)(medalType.XPMultiplier * Config.XPBase);
			player.Score += score;
			player.MedalsEarned++;

			//send to client
			if (player.OwnerClient == null)
			{
				// A player without a client gets the score and medal count but skips the directive
				// hook and the message.
				return;
			}

			//the firing fuel cells directive needs to get registered 
			//extremely fast when a player receives a certain medal, so this is going to be the 
			//fastest execution possible
			DirectiveManager.OnMedalGiven(this, player, medal);


			var msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.ScoreReward);
			msg.WriteByte((byte)ScoreType.Medal); //score reward type
			msg.WriteByte((byte)medal); //medal ID
			msg.WriteVarInt16((short)score); //number of points to give

			Engine.ServerContext.EndMessage(player.OwnerClient, msg, QoSChannel.SemiReliable);
		}

		//generalized player construction
		//doesn't consider actual loadouts or config from game services, raw player settings
		public T CreatePlayer<T>(T template, string name, int avatarID, int skinID, int jetpackID, int userID, GameTeam preferredTeam, IServerClient owner = null) where T : BasePlayerController
		{
			// The post-increment hands out the current ID, and the loop then moves past any IDs
			// already registered; with 2 and 3 taken, handing out 1 leaves the counter at 4. The
			// ushort counter wraps past 65535 to 0.
			T player = Instantiate(template);

			//set server defined player ID
			player.InitPlayer(name, _nextPlayerID++, avatarID, skinID, jetpackID, userID, preferredTeam, owner);
			while (FindPlayerByID(_nextPlayerID) != null)
			{
				_nextPlayerID++;
			}

			return player;
		}

		public IPlayableEntity CreatePawn(BasePlayerController player)
		{
			//find a spawn
			CharacterEntity pawn = Instantiate(Engine.EntityTable.FindByName<CharacterEntity>("PlayerCharacter"));

			//assign owner, position
			PlayerSpawnAnchor anchor = GetSpawnPoint(player);
			if (anchor != null)
			{
				pawn.SetPosition(anchor.Position);
				// Spawns at or left of half of Bounds.Max.X face 0 degrees and the rest face 180;
				// with Max.X at 100, a spawn at x 50 faces 0.
				pawn.Angle = anchor.Position.X <= (_arena.Bounds.Max.X / 2) ? 0.0f : 180.0f;
			}
			pawn.StepDown();
			pawn.SetOwner(player);

			//spawn in the world
			Spawn(pawn);

			//look at the player's selected loadout, and init weapons / utility / skills
			pawn.SetLoadout(player.ActiveLoadout);

			// The owner check only logs a warning. The player still takes control of the pawn and
			// the mode's OnPlayerPawnCreated still runs.
			if (pawn.Owner == null)
			{
				//supress warning
				if (player == null)
				{
					Engine.Logger.LogWarning("Pawn owner is null!");
				}
				else
				{
					Engine.Logger.LogWarning("Assigning pawn owner failed!");
				}
			}

			//assign possession
			player.Control(pawn);

			//run event
			GameMode.OnPlayerPawnCreated(player, pawn);

			return pawn;
		}

		//create a pawn at the provided anchor or, if null, use the game modes get spawn point
		//allow setting up to health and out of spawn protection by default
		//for tutorials, we will prevent respawn and allow max health
		public IPlayableEntity CreatePawn(BasePlayerController player, PlayerSpawnAnchor spawnAnchor, int health, bool preventRespawn, bool allowRechargeHP, bool disableSelfDamage)
		{
			// Health and the three flags are set before spawning. A null anchor keeps the template
			// position rather than asking the mode, unlike the one-argument overload.
			CharacterEntity pawn = Instantiate(Engine.EntityTable.FindByName<CharacterEntity>("PlayerCharacter"));
			pawn.Health = health;
			pawn.AllowHealthRecharge = allowRechargeHP;
			pawn.DisableSelfDamage = disableSelfDamage;
			pawn.SuppressRespawn = preventRespawn;

			//assign owner, position
			if (spawnAnchor != null)
			{
				pawn.SetPosition(spawnAnchor.Position);
				pawn.Angle = spawnAnchor.Position.X <= (_arena.Bounds.Max.X / 2) ? 0.0f : 180.0f;
			}
			pawn.StepDown();
			pawn.SetOwner(player);

			//spawn in the world
			Spawn(pawn);

			//look at the player's selected loadout, and init weapons / utility / skills
			pawn.SetLoadout(player.ActiveLoadout);

			if (pawn.Owner == null)
			{
				//supress warning
				if (player == null)
				{
					Engine.Logger.LogWarning("Pawn owner is null!");
				}
				else
				{
					Engine.Logger.LogWarning("Assigning pawn owner failed!");
				}
			}

			//assign possession
			player.Control(pawn);

			//run event
			GameMode.OnPlayerPawnCreated(player, pawn);

			return pawn;
		}

		public void RespawnAll()
		{
			for (int i = 0; i < Players.Count; i++)
			{
				// Players who already control a pawn, or have no loadout selected (index -1), are
				// skipped.
				if (Players[i].ControlledEntity != null)
				{
					continue;
				}

				if (Players[i].SelectedLoadoutIndex == -1)
				{
					continue;
				}

				CreatePawn(Players[i]);
			}
		}

		public void ClearAllPawns()
		{
			for (int i = 0; i < Players.Count; i++)
			{
				// Control is released before destruction so no controller still points at a dying
				// pawn. The while loop only ends if despawning or destroying removes the pawn from
				// _pawnList.
				Players[i].EndControl();
			}
			while (this.Pawns.Count > 0)
			{
				GameEntity entity = this.Pawns[0] as GameEntity;
				Despawn(entity);
				entity.Destroy();
			}
		}

		public void ClearAllOwnables()
		{
			// The walk runs backwards because destroying can change Engine.Entities. Only ownable
			// entities with a nonzero network ID are removed, and every running airstrike is
			// dropped afterwards.
			for (int i = this.Engine.Entities.Count - 1; i >= 0; i--)
			{
				GameEntity entity = this.Engine.Entities[i];
				IOwnableEntity ownable = entity as IOwnableEntity;
				if (ownable != null)
				{
					if (entity.NetworkID.Value != 0)
					{
						//persistent entities, remove these networked entities
						Despawn(entity);
						entity.Destroy();
					}
				}
			}

			_runningAirstrikes.Clear();
		}

		//remove all gameplay entities "owned" by this player
		public void RemoveAllOwnables(BasePlayerController owner)
		{
			// Same rule as ClearAllOwnables, limited to entities owned by this player and
			// airstrikes this player started.
			for (int i = this.Engine.Entities.Count - 1; i >= 0; i--)
			{
				GameEntity entity = this.Engine.Entities[i];
				IOwnableEntity ownable = entity as IOwnableEntity;
				if (ownable != null)
				{
					if (entity.NetworkID.Value != 0 && ownable.Owner == owner)
					{
						//persistent entities, remove these networked entities
						Despawn(entity);
						entity.Destroy();
					}
				}
			}

			for(int i = _runningAirstrikes.Count - 1; i >= 0; i--)
			{
				if(_runningAirstrikes[i].Instigator == owner)
				{
					_runningAirstrikes.RemoveAt(i);
				}
			}
		}

		public void RegisterPlayer(BasePlayerController player)
		{
			// Only a different controller under the same ID triggers this message. The same object
			// registered twice passes this check, and Dictionary.Add then rejects it.
			if (_playerMap.ContainsKey(player.PlayerID) && _playerMap[player.PlayerID] != player)
			{
				throw new System.InvalidOperationException("Attempted to register player with ID that belongs to another player!");
			}

			if (player.IsHuman)
			{
				_humanPlayerCount++;
			}

			_playerMap.Add(player.PlayerID, player);
			_playerList.Add(player);

			//assign gamemode team here or server-side code that relies on the mode being in place
			//before adding players just explodes horribly because it needs teams to work
			if (_mode != null && Engine.ContextType == GameContext.Server)
			{
				_mode.OnPlayerAdded(player);
			}
		}

		public void RemovePlayer(BasePlayerController player)
		{
			// Steps run in this order: the player is notified, bounties on the player are
			// cancelled when any hunters exist, owned entities and airstrikes are removed, and
			// then the player is despawned and destroyed.
			player.OnLeftGame();

			if(player.NumAssassins > 0)
			{
				RemoveBountyTarget(player);
			}

			RemoveAllOwnables(player);
			Despawn(player);
			player.Destroy();
		}

		public void RemoveBot(BotPlayerController bot)
		{
			RemovePlayer(bot);
			// The source bot goes back into the available pool for reuse, and the controller
			// leaves the active bot list.
			AvailableBots.Add(bot.SourceBot);
			Bots.Remove(bot);
		}

		public void RemoveBots(int num)
		{
			// The oldest bots go first, and the loop stops early when the list runs out, so num 5
			// with 3 bots removes 3.
			for (int i = 0; i < num && Bots.Count > 0; i++)
			{
				BotPlayerController bot = Bots[0];
				RemovePlayer(bot);
				AvailableBots.Add(bot.SourceBot);
				Bots.RemoveAt(0);
			}
		}

		public void RemoveBotsFromTeam(int removeCount, int team)
		{
			//remove until the minimum occupancy is satisfied

			int removed = 0;
			// The walk runs from the end so RemoveAt keeps earlier indexes valid, removing the
			// newest bots on that team first. A removeCount of 0 or less never matches removed and
			// so removes every bot on the team.
			for (int i = Bots.Count - 1; i >= 0; i--)
			{
				BotPlayerController bot = Bots[i];
				if (bot.Team == (GameTeam)team)
				{
					RemovePlayer(bot);
					AvailableBots.Add(bot.SourceBot);
					Bots.RemoveAt(i);
					removed++;

					if (removed == removeCount)
					{
						break;
					}
				}
			}
		}

		public void EnableAITasks(BotPlayerController player)
		{
			if (_mode != null)
			{
				_mode.EnableAITasks(player);
			}
		}

		public void RegisterPawn(IPlayableEntity pawn)
		{
			_pawnList.Add(pawn);
		}

		public void UnregisterPlayer(BasePlayerController player)
		{
			_playerMap.Remove(player.PlayerID);
			_playerList.Remove(player);

			if (player.IsHuman)
			{
				_humanPlayerCount--;
			}

			if (_mode != null && Engine.ContextType == GameContext.Server)
			{
				_mode.OnPlayerRemoved(player);
			}

			// Whenever a voting controller exists, not only during GameOver, the leaving player's
			// vote is cleared and the new tallies are broadcast.
			if (_votingController != null)
			{
				_votingController.ClearVote(player.PlayerID);
				BroadcastUpdatedVotes();
			}
		}

		public void UnregisterPawn(IPlayableEntity pawn)
		{
			_pawnList.Remove(pawn);
		}

		public BasePlayerController FindPlayerByID(ushort id)
		{
			// Unknown IDs return null; the lookup runs while holding a lock on the dictionary.
			lock (_playerMap)
			{
				BasePlayerController player = null;
				_playerMap.TryGetValue(id, out player);
				return player;
			}
		}

		public void SetLocalPlayer(ushort id)
		{
			_localPlayerID = id;
		}

		public void ClearLocalPlayer()
		{
			_localPlayerID = null;
		}

		public void GetEntitiesOfType<T>(List<T> outList) where T : class
		{
			for (int i = 0; i < Engine.Entities.Count; i++)
			{
				// Null slots are logged with their index and skipped. Matching uses
				// IsAssignableFrom, so subclasses and interface implementers count too.
				if (Engine.Entities[i] == null)
				{
					Engine.Logger.LogError("Engine entity table has a null entity! " + i);
					continue;
				}

				if (typeof(T).IsAssignableFrom(Engine.Entities[i].GetType()))
				{
					outList.Add(Engine.Entities[i] as T);
				}
			}
		}

		public void GetEntitiesOfType<T1, T2>(List<T1> outList) where T1 : class where T2 : class
		{
			for (int i = 0; i < Engine.Entities.Count; i++)
			{
				// An entity is added only when its runtime type fits both T1 and T2; it is added
				// through the T1 cast.
				if (typeof(T1).IsAssignableFrom(Engine.Entities[i].GetType()) && typeof(T2).IsAssignableFrom(Engine.Entities[i].GetType()))
				{
					outList.Add(Engine.Entities[i] as T1);
				}
			}
		}

		/// <summary>
		/// A cached delegate, so ProjectileScan does not convert the method group into a new
		/// delegate on every call.
		/// </summary>
		private static Func<ICollider, GameTeam, bool> _hitscanFilter = PlayerHitscanFilter;
		public bool CheckHitscan(Vector2D start, Vector2D end, float radius, bool ignoreInside, out RayHit2D hit, Func<ICollider, GameTeam, bool> filter, GameTeam team = GameTeam.None)
		{
			hit = new RayHit2D();

			//sweep hit scan test
			if (_dynamicColliders.Count == 0)
			{
				// With no dynamic colliders there is nothing to hit, and the result stays at its
				// default.
				return false;
			}

			//accumulate all hitscan candidate entities
			_tempHitscanCandidates.Clear();

			for (int i = 0; i < _dynamicColliders.Count; i++)
			{
				var collider = _dynamicColliders[i];
				if (collider == null)
				{
					continue;
				}

				// ignoreInside drops colliders that contain the start point, so a sweep beginning
				// inside a body does not report that body.
				if (ignoreInside && collider.ContainsPoint(start))
				{
					continue;
				}

				if (!filter(collider, team))
				{
					continue;
				}

				_tempHitscanCandidates.Add(collider);
			}

			//perform the sweep
			return CollisionUtils.SweepCircleCollisionSet(ref start, ref end, radius, -1, _tempHitscanCandidates, out hit);
		}

		/// <summary>
		/// Filters the same way as CheckHitscan but hands every hit along the sweep to outHitList
		/// instead of returning one.
		/// </summary>
		public void CheckHitscanAll(Vector2D start, Vector2D end, float radius, bool ignoreInside, List<RayHit2D> outHitList, Func<ICollider, GameTeam, bool> filter, GameTeam team = GameTeam.None)
		{
			//sweep hit scan test
			if (_dynamicColliders.Count == 0)
			{
				return;
			}

			//accumulate all hitscan candidate entities
			_tempHitscanCandidates.Clear();

			for (int i = 0; i < _dynamicColliders.Count; i++)
			{
				var collider = _dynamicColliders[i];
				if (collider == null)
				{
					continue;
				}

				if (ignoreInside && collider.ContainsPoint(start))
				{
					continue;
				}

				if (!filter(collider, team))
				{
					continue;
				}

				_tempHitscanCandidates.Add(_dynamicColliders[i]);
			}

			//perform the sweep
			CollisionUtils.SweepCircleCollisionSetAll(ref start, ref end, radius, -1, _tempHitscanCandidates, outHitList);
		}

		public bool ProjectileScan(Vector2D start, float angle, float distance, float radius, out Vector2D end, out RayHit2D hit, GameTeam team = GameTeam.None)
		{
			float dirRad = angle * MathUtils.DegToRad;
			var dir = new Vector2D(MathUtils.Cos(dirRad), MathUtils.Sin(dirRad));
			// The angle is in degrees, and the end is start plus the unit direction times
			// distance; an angle of 90 and a distance of 10 from the origin ends at (0, 10).
			end = start + dir * distance;

			return ProjectileScan(start, end, radius, out hit, team);
		}

		public bool ProjectileScan(Vector2D start, Vector2D end, out RayHit2D hit, GameTeam team = GameTeam.None)
		{
			return ProjectileScan(start, end, 0.0f, out hit, team);
		}

		public bool ProjectileScan(Vector2D start, Vector2D end, float radius, out RayHit2D hit, GameTeam team = GameTeam.None)
		{
			hit = new RayHit2D();

			RayHit2D hitWorld;
			// The world test skips the projectile collision group. The player test uses the static
			// filter, so only alive targets that can take damage and are on another team count.
			bool hitWorldFound = this.GameArena.Raycast(ref start, ref end, CollisionGroupMask.All & ~CollisionGroupMask.Projectile, out hitWorld);

			RayHit2D hitPlayer;

			bool hitPlayerFound = CheckHitscan(start, end, radius, true, out hitPlayer, _hitscanFilter, team);

			if (!hitWorldFound && !hitPlayerFound)
			{
				return false;
			}

			if (hitWorldFound && hitPlayerFound)
			{
				// With both hits, the nearer one wins, and equal distances go to the player hit.
				hit = (hitWorld.Distance < hitPlayer.Distance) ? (hitWorld) : (hitPlayer);
			}
			else if (hitWorldFound)
			{
				hit = hitWorld;
			}
			else if (hitPlayerFound)
			{
				hit = hitPlayer;
			}

			return true;
		}

		private static bool PlayerHitscanFilter(ICollider collider, GameTeam team)
		{
			var damageable = collider as IDamageable;
			return damageable != null && damageable.IsAlive && damageable.CanTakeDamage && !damageable.Team.Compare(team);
		}

		private void HandleMsgPlayerInput(IServerClient sender, DataReader reader)
		{
			//find the player this input targets
			ushort playerID = reader.ReadUInt16();
			BasePlayerController targetPlayer = FindPlayerByID(playerID);
			// Input is applied only when the sender owns the named player. Any mismatch drops the
			// rest of the message unread.
			if (targetPlayer == null || targetPlayer.OwnerClient != sender)
			{
				//cannot hack controller by spoofing player ID
				return;
			}

			//execute their input
			if (targetPlayer.ControlledEntity != null)
			{
				targetPlayer.ControlledEntity.ServerHandleInput(reader);
			}
		}

		private void HandleMsgPlayerDamage(DataReader reader)
		{
			// Reads have to follow the sender's field order, so the extra-player and projectile
			// fields are read and thrown away to reach the force vector.
			ushort victimID = reader.ReadVarUInt16(); //currently unused
			bool hasInstigaringPlayer = reader.ReadBool();
			if (hasInstigaringPlayer)
			{
				ushort instigatorID = reader.ReadUInt16();
				// With no local player, the nullable comparison never matches, so the message is
				// ignored.
				if (instigatorID != _localPlayerID)
				{
					//ignore other people's voice and hud feedback, to prevent annoying crossfiring
					return;
				}

				bool hasExtraPlayer = reader.ReadBool();
				if (hasExtraPlayer)
				{
					reader.ReadUInt16();
				}

				bool hasProjectile = reader.ReadBool();
				if (hasProjectile)
				{
					reader.ReadUInt32();
					reader.ReadSingle(0.1f);
					reader.ReadSingle(0.1f);
				}

				float forceX = reader.ReadSingle(0.01f);
				float forceY = reader.ReadSingle(0.01f);
				ushort damagerPlayerID = reader.ReadUInt16();
				Vector2D origin = new Vector2D(forceX, forceY);
				// A force vector with squared length no greater than float.Epsilon stores no push.
				if (origin.SquareMagnitude > float.Epsilon)
				{
					//server authority update, this way the client receives any 
					//velocity data for bounce attacks, other weapon effects, etc.

					BasePlayerController localPlayer = this.FindPlayerByID(instigatorID);
					if (localPlayer == null)
					{
						return;
					}

					CharacterEntity localPawn = localPlayer.ControlledEntity as CharacterEntity;
					if (localPawn == null)
					{
						return;
					}

					localPawn.StorePush(damagerPlayerID, origin);
				}
			}
		}

		private void HandleMsgPlayerIsReadySet(IServerClient sender, DataReader reader)
		{
			//can only use this in custom game skirmish
			if (GameMode.State != GameState.Skirmish || !IsCustom)
			{
				return;
			}

			//if they're the host, it's easy - just start the game
			//otherwise, we'll (de)affirm for the player then check the max if possible

			int senderID = (int)sender.ClientID;
			// The host starts the game at once without sending a ready flag. Others set their
			// ready state, and the game starts only when the ready count equals the playlist's
			// MaxPlayers; 7 of 8 keeps waiting.
			bool canStart = senderID == CustomGameHostUserID;

			if (!canStart)
			{
				//set their state
				int currReadyPlayers = 0;
				//the players list is thread-safe - not clients, which may block forever
				for (int i = 0, s = _playerList.Count; i < s; ++i)
				{
					BasePlayerController p = _playerList[i];
					if (p.OwnerClient == sender)
					{
						// One bool is read for each player the sender owns, so a client owning
						// several players must send one flag per player.
						p.IsReady = reader.ReadBool();
					}

					if (p.IsReady)
					{
						++currReadyPlayers;
					}
				}

				//if they've all hit it
				canStart = currReadyPlayers == _playlist.MaxPlayers;
			}

			if (canStart)
			{
				GameMode.BeginStarting();
			}
		}

		private void OnRequestMapVotes(IServerClient sender, DataReader reader)
		{
			// Votes are served only during GameOver while a controller exists. The reply goes to
			// the asking client only: the count, then pairs of map and mode IDs.
			if (GameMode.State != GameState.GameOver || _votingController == null)
			{
				return;
			}

			DataWriter msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.ReportMapVotes);
			msg.WriteByte((byte)_votingController.VoteChoices.Count);
			for (int i = 0; i < _votingController.VoteChoices.Count; i++)
			{
				msg.WriteInt32(_votingController.VoteChoices[i].MapID);
				msg.WriteInt32(_votingController.VoteChoices[i].ModeID);
			}
			Engine.ServerContext.EndMessage(sender, msg, QoSChannel.Unreliable);
		}

		private void OnMapVoted(IServerClient sender, DataReader reader)
		{
			if (GameMode.State != GameState.GameOver || _votingController == null)
			{
				return;
			}

			// mapID is read with a -1 to 65535 range argument. Negative values are ignored, and
			// any other ID goes to SetVote with the vote byte before every client gets the new
			// tallies.
			int mapID = reader.ReadInt32(-1, 65535);
			byte vote = reader.ReadByte();

			if (mapID >= 0)
			{
				_votingController.SetVote(mapID, vote);

				BroadcastUpdatedVotes();
			}
		}

		private void LoadSceneFromFile(string filename)
		{
			byte[] data;
			// Reads from the content location. A failure is logged with the response, and the
			// arena and cached bytes stay as they were.
			StorageResponse response = _storageService.ReadBytes(out data, LocationDirectory.Content, filename);
			if (response.Code == StatusCode.Success)
			{
				LoadSceneFromRaw(data);
			}
			else
			{
				Engine.Logger.LogError("Unable to load scene: {0}", response);
			}
		}

		private void LoadSceneFromRaw(byte[] data)
		{
			// The raw bytes are kept so ReloadScene can rebuild the arena without another storage
			// read.
			_lastSceneRawData = data;
			_arena.LoadScene(data);
		}

		public void ReloadScene()
		{
			// Before any scene has loaded, this passes null bytes to the arena.
			LoadSceneFromRaw(_lastSceneRawData);
		}

		public T Instantiate<T>(T source) where T : GameEntity, ILogicalEntity
		{
			if (source == null)
			{
				throw new ArgumentNullException("source", "Tried to instantiate null entity");
			}

			// The engine copy is followed by InitEntity and enabling; InitGameMode repeats these
			// steps by hand because it calls the engine directly.
			T entity = Engine.Instantiate<T>(source, false);
			entity.InitEntity(this);
			entity.Enabled = true;
			return entity;
		}

		public T Instantiate<T>(string name) where T : GameEntity, ILogicalEntity
		{
			// When the name lookup yields null, the overload above throws ArgumentNullException.
			T template = Engine.EntityTable.FindByName<T>(name);
			return Instantiate(template);
		}

		public void Register(GameEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity", "Tried to register null entity");
			}

			// Unlike Instantiate, this accepts entities that are not ILogicalEntity and only
			// initializes those that are.
			Engine.Register(entity, false);
			if (entity is ILogicalEntity)
			{
				(entity as ILogicalEntity).InitEntity(this);
			}
			entity.Enabled = true;
		}

		public void RegisterCollider(ICollider collider)
		{
			_dynamicColliders.Add(collider);
		}

		public void UnregisterCollider(ICollider collider)
		{
			_dynamicColliders.Remove(collider);
		}

		public void Spawn(GameEntity entity)
		{
			// Spawn and Despawn work only in server context. The cast to INetworkedEntity throws
			// for an entity that lacks that interface.
			if (Engine.ContextType != GameContext.Server)
			{
				throw new InvalidOperationException("Cannot network spawn entities on client");
			}

			Engine.ServerContext.Spawn((INetworkedEntity)entity);
		}

		public void Despawn(GameEntity entity)
		{
			if (Engine.ContextType != GameContext.Server)
			{
				throw new InvalidOperationException("Cannot network despawn entities on client");
			}

			Engine.ServerContext.Despawn((INetworkedEntity)entity);
		}

		private void GameStateChangedHandler(GameState prevState, GameState newState)
		{
			if (OnGameStateChanged != null)
			{
				OnGameStateChanged(prevState, newState);
			}

			// Entering GameOver builds the vote choices. Any exception is logged and the
			// controller dropped, so the vote handlers then ignore requests.
			if (newState == GameState.GameOver)
			{
				//prepare the vote for the next round
				try
				{
					InitMapVoting();
					_votingController.CreateVoteChoices();
				}
				catch (Exception e)
				{
					Engine.Logger.LogException("Failed to create map vote choices: {0}\n{1}", e.Message, e.StackTrace);
					_votingController = null;
				}
			}
			else if (prevState == GameState.GameOver)
			{
				// Leaving GameOver for Skirmish or Starting applies the winning vote. The old mode
				// is torn down and the map loaded before the mode is rebuilt, since InitGameMode
				// reads the loaded map.
				if (newState == GameState.Skirmish || newState == GameState.Starting)
				{
					if (_votingController != null)
					{
						//switch to the winning map and mode
						MapVoteCandidate winner = _votingController.SelectHighestVote();
						_mode.Teardown();
						LoadMap(winner.MapID);
						InitGameMode(_data.GetGameMode(winner.ModeID));
					}
				}
			}
		}

		public double RandomRange(double min, double max)
		{
			// Lerp by NextDouble, which lies in [0, 1), gives a value from min up to but not
			// including max when min is below max.
			return MathUtils.Lerp(min, max, _rand.NextDouble());
		}

		public void RegisterProjectile(ProjectileEntity projectile)
		{
			_projectiles.Add(projectile);
		}

		public void UnregisterProjectile(ProjectileEntity projectile)
		{
			_projectiles.Remove(projectile);
		}

		public void RegisterPredictedProjectile(ProjectileEntity projectile)
		{
			//the server projectile may already have arrived
			bool alreadyReplaced = _realProjectiles.ContainsKey(projectile.ShotSequence);
			// If the server copy with this ShotSequence has already arrived, listeners hear true
			// and the prediction is destroyed instead of tracked.
			if (OnPredictedProjectileCreated != null)
			{
				OnPredictedProjectileCreated(projectile, alreadyReplaced);
			}

			if (alreadyReplaced)
			{
				projectile.Destroy();
				return;
			}

			// A second prediction with the same sequence throws from Dictionary.Add.
			_localProjectiles.Add(projectile.ShotSequence, projectile);
		}

		public void RemovePredictedProjectile(byte shotSequence)
		{
			ProjectileEntity projectile;
			if (!_localProjectiles.TryGetValue(shotSequence, out projectile))
			{
				return;
			}

			if (OnPredictedProjectileDestroyed != null)
			{
				OnPredictedProjectileDestroyed(projectile);
			}

			_localProjectiles.Remove(shotSequence);
			projectile.Destroy();
		}

		public void RemoveRealProjectile(byte shotSequence)
		{
			if (_realProjectiles.ContainsKey(shotSequence))
			{
				_realProjectiles.Remove(shotSequence);
			}
		}

		public void ReplacePredictedProjectile(ProjectileEntity newProjectile)
		{
			// Real projectiles stay keyed until RemoveRealProjectile, and adding the same sequence
			// twice throws. A matching prediction is passed to CopyPredictedProjectile on the real
			// one, and is then removed and destroyed.
			_realProjectiles.Add(newProjectile.ShotSequence, newProjectile);

			ProjectileEntity predicted;
			if (_localProjectiles.TryGetValue(newProjectile.ShotSequence, out predicted))
			{
				newProjectile.CopyPredictedProjectile(predicted);
				if (OnPredictedProjectileReplaced != null)
				{
					OnPredictedProjectileReplaced(predicted, newProjectile);
				}

				_localProjectiles.Remove(newProjectile.ShotSequence);
				predicted.Destroy();
			}
		}

		private void BroadcastUpdatedVotes()
		{
			DataWriter msg = Engine.ServerContext.BeginMessage((ushort)GameMessageType.UpdateMapVotes);
			int[] votes = _votingController.GetVotes();
			// The UpdateMapVotes layout is the count as a byte, then each tally as a byte, so
			// tallies above 255 wrap.
			msg.WriteByte((byte)votes.Length);
			for (int i = 0; i < votes.Length; i++)
			{
				msg.WriteByte((byte)votes[i]);
			}
			Engine.ServerContext.EndMessage(msg, QoSChannel.Unreliable);
		}
	}
}
