/*
 * Tracks one player in a match: identity, team, cosmetics, loadouts, score counters, perk charge,
 * bounty links, round directives and the entity the player is steering. On the server,
 * GetEntityState packs this data into a PlayerControllerNetState. On clients, SetEntityState
 * unpacks it, swaps the controlled entity and runs InitPlayer once. OnStart must run first because
 * it creates the damage, victim, kill and recent-killer collections that ResetStats, Reset and the
 * server update depend on. Server code feeds events through AddKill, AddDeath, UpdateDamageList
 * and similar calls, and reads them back with time-windowed queries such as GetDamagers.
 */
using NorviRio.Data;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Source.Core.WebServices.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using Neon.Core.Entities;
using System;
using Source.Core.WebServices.Payloads.Server;
using SYBEVAN.WebServices;
using SYBEVAN.WebServices.Data;

namespace NorviRio.Core
{
    public class BasePlayerController : LogicalEntity<BasePlayerController, PlayerControllerNetState>
    {
        /// <summary>
        /// Size of RoundDirectiveProgresses, and the cap that InitDirectives truncates incoming
        /// directive lists to.
        /// </summary>
        public const int MAX_ROUND_DIRECTIVES = 3;

        private ushort _playerID;
        private bool _isOwner;

        private GameEntityReference<BasePlayerController> _bountyTarget;
        [JsonIgnore] public float PerkChargeMultiplier = 1.0f;

        private int _userID;
        private GameTeam _team;

        private int _totalHits;
        private int _totalShotsFired;
        private int _kills;
        private int _suicides;
        private int _deaths;
        private int _assists;
        private int _score;
        private int _captures;

        private int _avatarID;
        private int _skinID;
        private int _jetpackID;
        private int _weaponID;

        /// <summary>
        /// Holds -1 when nothing is chosen yet. InitPlayer gives humans -1 and other controllers 0.
        /// </summary>
        private int _selectedLoadout; // The loadout we finally select at the end.

        private int _consecutiveDeaths;
        private int _consecutiveSuicides;

        [JsonIgnore] public ushort PlayerID => _playerID;

        [JsonIgnore] public BountyResult? BountyResult { get => _bountyResult; set => _bountyResult = value; }

        /// <summary>
        /// Each controller's _numAssassins counts how many controllers currently hold it as their
        /// bounty target.
        /// </summary>
        [JsonIgnore]
        public BasePlayerController BountyTarget
        {
            get { return _bountyTarget.Get(); }
            // Keeps the counts balanced by decrementing the old target before incrementing the new
            // one. Re-assigning the same target therefore leaves its count unchanged, and
            // assigning null only releases the old target.
            set
            {
                var bountyTarget = _bountyTarget.Get();
                if (bountyTarget != null)
                    bountyTarget._numAssassins--;
                _bountyTarget = new GameEntityReference<BasePlayerController>(value);
                if (value != null)
                    value._numAssassins++;
            }
        }

        [JsonIgnore] public double BountyTargetExpireTime { get => _bountyExpireTime; set => _bountyExpireTime = value; }

        [JsonIgnore] public bool WaitingToAssignBounty { get => _waitingToAssignBounty; set => _waitingToAssignBounty = value; }
        [JsonIgnore] public double BountyScheduledTime { get => _bountyAssignTime; set => _bountyAssignTime = value; }
        [JsonIgnore] public int NumAssassins => _numAssassins;

        [JsonIgnore] public int UserID { get { return _userID; } set { _userID = value; } }

        [JsonIgnore] public virtual bool IsHuman => true;
        [JsonIgnore] public bool GodMode { get; set; }

        [JsonIgnore] public bool QuadDamage { get; set; }

        [JsonIgnore] public GameTeam Team { get { return _team; } set { _team = value; } }

        [JsonIgnore] public int AvatarID { get { return _avatarID; } set { _avatarID = value; } }
        [JsonIgnore] public int SkinID { get { return _skinID; } set { _skinID = value; } }
        [JsonIgnore] public int JetpackID { get { return _jetpackID; } set { _jetpackID = value; } }

        [JsonIgnore] public List<LoadoutInfo> Loadouts => _availableLoadouts;
        /// <summary>
        /// Counts entries in _usedLoadoutIndexes, so a loadout marked used twice counts as two
        /// deaths.
        /// </summary>
        [JsonIgnore] public int RoundDeaths => _usedLoadoutIndexes.Count;

        [JsonIgnore] public int Kills => _kills;
        [JsonIgnore] public int Deaths => _deaths;
        [JsonIgnore] public int Suicides => _suicides;
        [JsonIgnore] public int Assists => _assists;
        [JsonIgnore] public int KillStreak => _killSpreeCount;
        [JsonIgnore] public int AssistStreak => _assistSpreeCount;
        [JsonIgnore] public int BestKillSpree => _bestKillSpree;

        [JsonIgnore] public int ConsecutiveSuicides => _consecutiveSuicides;
        [JsonIgnore] public int ConsecutiveDeaths => _consecutiveDeaths;
        [JsonIgnore] public bool IsOnKillSpree { get => _isOnKillSpree; set => _isOnKillSpree = value; }
        [JsonIgnore] public int Score { get => _score; set { _score = value; } }
        /// <summary>
        /// Suicides are subtracted from kills, so 7 kills and 2 suicides give 5.
        /// </summary>
        [JsonIgnore] public int KillScore => _kills - _suicides;
        [JsonIgnore] public int Captures => _captures;
        /// <summary>
        /// Returns charge as a fraction of the configured maximum, for example 50 of a max of 100
        /// gives 0.5. It returns 0 when the controller is not attached to a game instance.
        /// </summary>
        [JsonIgnore] public float PerkCharge
        {
            get
            {
                if (GameInstance == null)
                {
                    return 0;
                }

                return _perkCharge / GameInstance.Config.PerkChargeMax;
            }
        }

        [JsonIgnore] public IPlayableEntity ControlledEntity => _controlledEntity.Get() as IPlayableEntity;

        [JsonIgnore] public IServerClient OwnerClient => _ownerClient;
        /// <summary>
        /// Clients use the replicated ownership flag. On the server a controller counts as owned
        /// locally only when no remote client owns it.
        /// </summary>
        [JsonIgnore] public bool IsOwner => Context != GameContext.Server ? _isOwner : (OwnerClient == null);
        /// <summary>
        /// Seconds since the last input, measured against _timeLastInput, which TouchInputIdle
        /// resets and ShiftInputIdle moves forward.
        /// </summary>
        [JsonIgnore] public float TimeIdle => (float)(Engine.NetworkTime - _timeLastInput);
        [JsonIgnore] public float TimePlaying => (float)(Engine.NetworkTime - _timeStartedPlaying);
        [JsonIgnore] public double TimeStartedPlaying => _timeStartedPlaying;
        [JsonIgnore] public float TimeSinceLastChangedTeam => (float)(Engine.NetworkTime - _timeLastChangeTeam);

        protected bool _isReady;
        /// <summary>
        /// Goes through GetLoadout, so a -1 selection falls back to loadout 0 with a warning.
        /// </summary>
        [JsonIgnore] public LoadoutInfo ActiveLoadout => GetLoadout(_selectedLoadout);
        [JsonIgnore] public int SelectedLoadoutIndex { get => _selectedLoadout; set => _selectedLoadout = value; }
        /// <summary>
        /// On the server this indexes the list directly with no fallback, so it needs a valid
        /// non-negative selection there. Clients read the weapon ID replicated by SetEntityState.
        /// </summary>
        [JsonIgnore] public int PrimaryWeaponID => Context == GameContext.Server ? _availableLoadouts[_selectedLoadout].PrimaryWeapon.ID : _weaponID;

        public Perk EquippedPerk
        {
            get { return _equippedPerk; }
            set { _equippedPerk = value; }
        }

        [JsonIgnore] public BasePlayerController Nemesis { get => _nemesis.Get(); set => _nemesis = new GameEntityReference<BasePlayerController>(value); }
        [JsonIgnore] public int LevelID { get => _levelID; set => _levelID = value; }
        [JsonIgnore] public int BadgeID { get => _badgeID; set => _badgeID = value; }
        [JsonIgnore] public int ClanID { get; set; }
        [JsonIgnore] public string ClanTag { get; set; }
        [JsonIgnore] public int ClanSymbol { get; set; }
        [JsonIgnore] public int ClanColor1 { get; set; }
        [JsonIgnore] public int ClanColor2 { get; set; }
        [JsonIgnore] public int Valor { get => _valor; set => _valor = value; }
        [JsonIgnore] public int ValorDelta { get => _valorDelta; set => _valorDelta = value; }
        [JsonIgnore] public int MedalsEarned { get => _medalsEarned; set => _medalsEarned = value; }
        [JsonIgnore] public int TotalShotsFired { get => _totalShotsFired; set => _totalShotsFired = value; }
        [JsonIgnore] public int TotalHits { get => _totalHits; set => _totalHits = value; }
        /// <summary>
        /// Hits divided by shots, for example 30 hits from 120 shots gives 0.25. It returns 0
        /// before any shot is fired, so it never divides by zero.
        /// </summary>
        [JsonIgnore] public float Accuracy => _totalShotsFired == 0 ? 0 : ((float)_totalHits / (float)_totalShotsFired);
        [JsonIgnore] public virtual bool IsReady { get => _isReady; set { _isReady = value; } }
        [JsonIgnore] public bool DebugFireFuelCells { get; set; }
        [JsonIgnore] public bool IsIgnited => (_controlledEntity.Get() as CharacterEntity)?.IsIgnited ?? false;

        private Perk _equippedPerk;

        private readonly List<LoadoutInfo> _availableLoadouts = new List<LoadoutInfo>();

        // Controller can controller any entity that is playable
        private GameEntityReference<GameEntity> _controlledEntity;
        private IServerClient _ownerClient;
        private double _timeStartedPlaying;
        private double _timeLastInput;
        private double _timeLastChangeTeam;

        private float _perkCharge;
        private double _perkEndTime;

        private int _killSpreeCount;
        private int _assistSpreeCount;
        private int _bestKillSpree;
        private bool _isOnKillSpree;

        /// <summary>
        /// Array of structs, so elements are updated in place through the array index.
        /// </summary>
        public readonly RoundDirectiveProgress[] RoundDirectiveProgresses = new RoundDirectiveProgress[MAX_ROUND_DIRECTIVES];

        // Temporary data reset on round start
        private bool _isInitialized;
        /// <summary>
        /// Maps each damaging player to the network time of their latest hit. _damageList keeps one
        /// reference per player in the order they first appeared. The victim and kill pairs below
        /// follow the same pattern.
        /// </summary>
        private Dictionary<BasePlayerController, double> _damageMap;
        private List<GameEntityReference<BasePlayerController>> _recentKillers;
        private GameEntityReference<BasePlayerController> _nemesis;
        private List<GameEntityReference<BasePlayerController>> _damageList;

        private Dictionary<BasePlayerController, double> _victimMap;
        private List<GameEntityReference<BasePlayerController>> _victimList;

        private Dictionary<BasePlayerController, double> _killMap;
        private List<PlayerKillInfo> _killList;

        private double _lastKillTime;
        private int _consecutiveKillCount;

        private int _medalsEarned;

        private int _valor;
        private int _valorDelta;

        /// <summary>
        /// Loadout indexes consumed this round. SelectLoadout avoids these, and RoundDeaths counts
        /// them.
        /// </summary>
        private List<int> _usedLoadoutIndexes = new List<int>();
        private int _levelID;
        private int _badgeID;
        private int _numAssassins;
        private double _bountyExpireTime;
        private bool _waitingToAssignBounty;
        private double _bountyAssignTime;
        private BountyResult? _bountyResult;

        /// <summary>
        /// Server side: fills the replicated state. The IsOwner flag is true for the owning client,
        /// or when no target client is given.
        /// </summary>
        public override TState GetEntityState<TState>(IServerClient targetClient, bool isInitialState)
        {
            var netState = base.GetEntityState<TState>(targetClient, isInitialState);
            netState.IsOwner = targetClient == null || targetClient == OwnerClient;
            netState.Name = Name;
            netState.PlayerID = _playerID;
            netState.UserID = _userID;
            netState.BadgeID = _badgeID;
            netState.ClanTag = ClanTag;
            netState.ClanTagSymbol = ClanSymbol;
            netState.ClanTagColor1 = ClanColor1;
            netState.ClanTagColor2 = ClanColor2;
            netState.Rank = _levelID;
            // Counters are narrowed to byte and score to ushort, so they only replicate intact
            // within 0–255 and 0–65535.
            netState.Kills = (byte)_kills;
            netState.Deaths = (byte)_deaths;
            netState.Assists = (byte)_assists;
            netState.Suicides = (byte)_suicides;
            netState.Caps = (byte)_captures;
            netState.Score = (ushort)_score;

            // Sent as a 0..1 fraction of the configured maximum. SetEntityState scales it back up
            // for the owner.
            netState.PerkCharge = (_perkCharge / GameInstance.Config.PerkChargeMax).Clamp01();
            netState.PerkID = (uint)_equippedPerk.ID;

            netState.SpreeCount = (byte)_killSpreeCount;

            var controlledEntity = _controlledEntity.Get();
            // Network ID 0 is the marker for controlling nothing.
            if (controlledEntity == null)
                netState.ControlledEntity = 0;
            else
                netState.ControlledEntity = controlledEntity.NetworkID.Value;
            netState.Team = (byte)_team;
            netState.IsReady = _isReady;

            // A -1 selection replicates loadout 0, so a loadout list with at least one entry is
            // expected here.
            var activeLoadout = _selectedLoadout >= 0 ? _availableLoadouts[_selectedLoadout] : _availableLoadouts[0];
            netState.AvatarID = _avatarID;
            netState.SkinID = (short)_skinID;
            netState.JetpackID = (byte)_jetpackID;
            netState.WeaponID = (activeLoadout.PrimaryWeapon != null) ? activeLoadout.PrimaryWeapon.ID : 0;
            return netState;
        }

        /// <summary>
        /// Client side: applies replicated state. It also rebuilds derived data such as the
        /// kill-spree flag, the perk object and the controlled entity.
        /// </summary>
        public override void SetEntityState(PlayerControllerNetState state, double timestamp)
        {
            base.SetEntityState(state, timestamp);

            _team = (GameTeam)state.Team;
            _isReady = state.IsReady;
            _userID = state.UserID;
            _badgeID = state.BadgeID;
            ClanTag = state.ClanTag;
            ClanSymbol = state.ClanTagSymbol;
            ClanColor1 = state.ClanTagColor1;
            ClanColor2 = state.ClanTagColor2;
            _levelID = state.Rank;
            _isOwner = state.IsOwner;
            _kills = state.Kills;
            _deaths = state.Deaths;
            _assists = state.Assists;
            _suicides = state.Suicides;
            _captures = state.Caps;
            _score = state.Score;

            _killSpreeCount = state.SpreeCount;
            // Derived locally rather than replicated: three or more spree kills counts as a spree.
            _isOnKillSpree = _killSpreeCount >= 3;

            // Looks up the perk only when its ID changes, which avoids a game-data lookup on every
            // update.
            if (_equippedPerk == null || _equippedPerk.ID != state.PerkID)
            {
                _equippedPerk = GameInstance.GameData.GetPerk((int)state.PerkID);
            }

            // Only the owning client overwrites its charge from the replicated fraction, for
            // example 0.4 with a max of 100 becomes 40.
            if (state.IsOwner)
            {
                _perkCharge = (state.PerkCharge * GameInstance.Config.PerkChargeMax);
            }

            // Control is swapped only when the replicated entity differs from the current one. The
            // old entity gets OnControlEnd before the new one gets OnControlBegin, and then the
            // reference is replaced.
            if (_controlledEntity.Get() == null || state.ControlledEntity != _controlledEntity.Get().NetworkID.Value)
            {
                var newControlledEntity = Engine.FindByID(new NetworkEntityID(state.ControlledEntity)) as IPlayableEntity;
                var oldControlledEntity = _controlledEntity.Get() as IPlayableEntity;
                oldControlledEntity?.OnControlEnd(this);
                newControlledEntity?.OnControlBegin(this);
                _controlledEntity = new GameEntityReference<GameEntity>(newControlledEntity as GameEntity);
            }

            _avatarID = state.AvatarID;
            _skinID = state.SkinID;
            _jetpackID = state.JetpackID;
            _weaponID = state.WeaponID;

            // The first state received finishes setup through InitPlayer, which also registers the
            // player with the game instance. Later states skip this.
            if (!_isInitialized)
                InitPlayer(state.Name, state.PlayerID, state.AvatarID, state.SkinID, state.JetpackID, _userID, _team, _ownerClient);
        }

        public override void OnDespawn()
        {
            base.OnDespawn();
            // Balances the RegisterPlayer call made in InitPlayer.
            GameInstance.UnregisterPlayer(this);
        }

        /// <summary>
        /// Creates the tracking collections. ResetStats, Reset and OnServerUpdate use them, so this
        /// must run before any of those.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            _damageMap = new Dictionary<BasePlayerController, double>();
            _damageList = new List<GameEntityReference<BasePlayerController>>();

            _victimMap = new Dictionary<BasePlayerController, double>();
            _victimList = new List<GameEntityReference<BasePlayerController>>();

            _killMap = new Dictionary<BasePlayerController, double>();
            _killList = new List<PlayerKillInfo>();

            _recentKillers = new List<GameEntityReference<BasePlayerController>>();
            _isInitialized = false;
            PerkChargeMultiplier = 1.0f;
        }

        /// <summary>
        /// Clears stats first, which also releases any bounty target through the BountyTarget
        /// setter. It then empties loadouts, clears team and ownership, and ends control before the
        /// base reset runs.
        /// </summary>
        public override void Reset()
        {
            ResetStats();
            _availableLoadouts.Clear();
            _team = GameTeam.None;
            _selectedLoadout = -1;
            _waitingToAssignBounty = false;
            _bountyAssignTime = 0;
            _bountyExpireTime = 0;
            BountyResult = null;
            _bountyTarget = new GameEntityReference<BasePlayerController>(null);
            _ownerClient = null;
            EndControl();
            base.Reset();
        }

        /// <summary>
        /// Only the owning side feeds input to the controlled entity, so remote copies never drive
        /// movement locally.
        /// </summary>
        public override void OnClientUpdate(float dt)
        {
            base.OnClientUpdate(dt);
            var controlledEntity = _controlledEntity.Get() as IPlayableEntity;
            if (IsOwner && controlledEntity != null)
            {
                controlledEntity.ProcessInput(GetInput(), dt);
            }
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            // Entries are dropped once their player is gone or destroyed. The two loops below do
            // the same.
            for (int i = _damageList.Count - 1; i >= 0; i--)
            {
                if (_damageList[i].Get() != null && !_damageList[i].Get().IsDestroyed)
                {
                    continue;
                }
                _damageList.RemoveAt(i);
            }

            for (int i = _victimList.Count - 1; i >= 0; i--)
            {
                if (_victimList[i].Get() != null && !_victimList[i].Get().IsDestroyed)
                {
                    continue;
                }
                _victimList.RemoveAt(i);
            }

            for (int i = _recentKillers.Count - 1; i >= 0; i--)
            {
                if (_recentKillers[i].Get() != null && !_recentKillers[i].Get().IsDestroyed)
                {
                    continue;
                }
                _recentKillers.RemoveAt(i);
            }

            // Charge grows with time while the controlled entity is alive, for example a rate of 2
            // with a multiplier of 1.5 over dt 0.1 adds 0.3.
            if (ControlledEntity != null && ControlledEntity is IDamageable && (ControlledEntity as IDamageable).IsAlive)
            {
                AddPerkCharge(GameInstance.Config.PerkChargeAmount * PerkChargeMultiplier * dt);
            }

            // The consecutive-kill count keeps growing until the medal check awards something.
            // Only then does it reset to zero.
            if (_consecutiveKillCount > 0)
            {
                var medalWasAwarded = GameInstance.GameMedals.CheckAndAwardConsecutiveKills(this, _consecutiveKillCount, _lastKillTime);
                if (medalWasAwarded)
                {
                    _consecutiveKillCount = 0;
                }
            }
        }

        /// <summary>
        /// Sets identity and cosmetics and registers the player. The team-change time is set to
        /// -100 so TimeSinceLastChangedTeam is already large, for example 105 at network time 5.
        /// </summary>
        public void InitPlayer(string name, ushort id, int avatarID, int skinID, int jetpackID, int userID, GameTeam preferredTeam, IServerClient ownerClient)
        {
            Name = name;
            _playerID = id;
            _userID = userID;
            _ownerClient = ownerClient;
            _avatarID = avatarID;
            _skinID = skinID;
            _jetpackID = jetpackID;

            _team = preferredTeam;

            _selectedLoadout = IsHuman ? -1 : 0;

            _timeLastInput = Engine.NetworkTime;
            GameInstance.RegisterPlayer(this);

            _timeLastChangeTeam = -100;
            _timeStartedPlaying = Engine.NetworkTime;
            _isInitialized = true;
        }

        /// <summary>
        /// Hands back an empty input state when there is no input device or the game mode is not in
        /// a gameplay state, so the entity receives no commands.
        /// </summary>
        public virtual PlayerInputState GetInput()
        {
            if (GameInstance.InputDevice != null && GameInstance.GameMode.State.IsGameplay())
            {
                return GameInstance.InputDevice.GetInput();
            }

            return new PlayerInputState();
        }

        public void AddPerkCharge(float amount)
        {
            // Block perk charge if we are in the middle of using a perk already
            if (_perkEndTime > Engine.NetworkTime)
                return;

            // Capped at the configured maximum, so overshooting input cannot bank extra charge.
            _perkCharge += amount;

            if (_perkCharge >= GameInstance.Config.PerkChargeMax)
            {
                _perkCharge = GameInstance.Config.PerkChargeMax;
            }
        }

        public void RemovePerkCharge(float amount)
        {
            // A full charge is never drained. Below the maximum, the amount is subtracted and
            // floored at 0, for example 30 minus 50 gives 0.
            if (_perkCharge >= GameInstance.Config.PerkChargeMax)
            {
                return;
            }
            _perkCharge -= amount;

            if (_perkCharge < 0)
            {
                _perkCharge = 0;
            }
        }

        public bool CanUsePerk()
        {
            return _perkCharge >= GameInstance.Config.PerkChargeMax;
        }

        /// <summary>
        /// Returns null unless the charge is full. On success it empties the charge and sets the
        /// perk end time, which makes AddPerkCharge ignore all charge until the perk's duration has
        /// passed.
        /// </summary>
        public Perk UsePerk()
        {
            if (CanUsePerk() == false)
            {
                return null;
            }

            _perkEndTime = Engine.NetworkTime + _equippedPerk.DurationTime;
            _perkCharge = 0;
            return _equippedPerk;
        }

        /// <summary>
        /// Replaces the equipped perk with the game-data perk whose ID equals the enum's numeric
        /// value.
        /// </summary>
        public void ChangePerk(PerkType perkType)
        {
            _equippedPerk = GameInstance.GameData.GetPerk((int)perkType);
        }

        /// <summary>
        /// Copies directive IDs from platform user data into the fixed slots with zero progress.
        /// Slots beyond the received count are left as they were.
        /// </summary>
        public void InitDirectives(ServerUserData userData)
        {
            var gameData = GameInstance.GameData;

            //NOTE: We truncate the directives until we decide to upgrade the max amount
            var directiveCount = userData.DirectiveIDs.Length;
            // For example, five IDs log a warning and only the first three are used.
            if (directiveCount > RoundDirectiveProgresses.Length)
            {
                Logger.LogWarning("Received too many directives from platform, truncating! Expected: {0}, Received: {1}", RoundDirectiveProgresses.Length, directiveCount);
                directiveCount = RoundDirectiveProgresses.Length;
            }

            for (int i = 0; i < directiveCount; i++)
            {
                int directiveID = userData.DirectiveIDs[i];
                DirectiveData directiveData = gameData.GetDirectiveData(directiveID);
                if (directiveData == null)
                {
                    // Unknown directives mark their slot with ID -1, and the loop moves on without
                    // touching that slot's other fields.
                    RoundDirectiveProgresses[i].DirectiveID = -1;
                    Logger.LogWarning($"{nameof(InitDirectives)} Player: {userData.Alias} with ID: {userData.UserID} has invalid directive with ID: {directiveID}");
                    continue;
                }

                RoundDirectiveProgress directiveProgress;
                directiveProgress.DirectiveID = directiveID;
                directiveProgress.RequirementID = directiveData.RequirementObjID;
                directiveProgress.Archetype = directiveData.Archetype;
                directiveProgress.Subtype = directiveData.Subtype;
                directiveProgress.Progress = 0;
                RoundDirectiveProgresses[i] = directiveProgress;
            }
        }

        /// <summary>
        /// Zeroes progress only, keeping each slot's directive ID and requirement.
        /// </summary>
        private void ResetDirectiveCounts()
        {
            for (int i = 0; i < RoundDirectiveProgresses.Length; i++)
            {
                RoundDirectiveProgresses[i].Progress = 0;
            }
        }

        public void OnLeftGame()
        {
            // Only the server has the controlled character drop its fuel cells when the player
            // leaves.
            if (Context == GameContext.Server && _controlledEntity.Get() is CharacterEntity)
            {
                (_controlledEntity.Get() as CharacterEntity).DropFuelCells();
            }
        }

        /// <summary>
        /// Out-of-range indexes, including -1, log a warning and fall back to index 0. A non-empty
        /// loadout list is still required.
        /// </summary>
        public LoadoutInfo GetLoadout(int index)
        {
            if (index >= _availableLoadouts.Count || index < 0)
            {
                Logger.LogWarning("Tried to retrieve invalid loadout index {0} for player {1} (userID: {2}, is human: {3})", index, Name, _userID, IsHuman);
                index = 0;
            }

            return _availableLoadouts[index];
        }

        public void SelectRandomLoadout()
        {
            SelectLoadout(GameInstance.RNG.Next(0, Loadouts.Count));
        }

        /// <summary>
        /// If the requested loadout was already used this round, the first unused index is taken
        /// instead, for example used {0,1} with a request for 1 selects 2. If every loadout is
        /// used, the requested index is kept. The index is not range-checked here.
        /// </summary>
        public void SelectLoadout(int index)
        {
            if (_usedLoadoutIndexes.Contains(index))
            {
                for (int i = 0; i < _availableLoadouts.Count; i++)
                {
                    if (!_usedLoadoutIndexes.Contains(i))
                    {
                        index = i;
                        break;
                    }
                }
            }

            _selectedLoadout = index;
        }

        public void SetLoadoutAsUsed(int loadoutIndex)
        {
            _usedLoadoutIndexes.Add(loadoutIndex);
        }

        public void TouchInputIdle()
        {
            _timeLastInput = Engine.NetworkTime;
        }

        /// <summary>
        /// Moves the last-input time forward by dt, which reduces TimeIdle by the same amount.
        /// </summary>
        public void ShiftInputIdle(float dt)
        {
            _timeLastInput += dt;
        }

        /// <summary>
        /// Records the switch time that TimeSinceLastChangedTeam measures from.
        /// </summary>
        public void SwitchTeam(GameTeam team)
        {
            _team = team;
            _timeLastChangeTeam = Engine.NetworkTime;
        }

        /// <summary>
        /// Full match reset of counters, streaks, perk state, cheats, nemesis, bounty and tracking
        /// lists. It relies on the collections created in OnStart.
        /// </summary>
        public void ResetStats()
        {
            _kills = 0;
            _deaths = 0;
            _assists = 0;
            _score = 0;
            _suicides = 0;
            _captures = 0;

            _killSpreeCount = 0;
            _assistSpreeCount = 0;
            _bestKillSpree = 0;
            _isOnKillSpree = false;

            _totalShotsFired = 0;
            _medalsEarned = 0;
            _totalHits = 0;
            _perkCharge = 0;
            // -100 places the perk end and last kill well in the past, so perk charging works
            // right away.
            _perkEndTime = -100;
            _lastKillTime = -100;
            _consecutiveKillCount = 0;
            _consecutiveSuicides = 0;
            _consecutiveDeaths = 0;
            _usedLoadoutIndexes.Clear();

            if (Engine != null)
            {
                _timeStartedPlaying = Engine.NetworkTime;
            }

            // Only humans lose their ready flag. Other controllers keep theirs.
            if (IsHuman)
            {
                _isReady = false;
            }

            Nemesis = null;
            GodMode = false;
            QuadDamage = false;
            // Goes through the setter so the previous target's assassin count is decremented.
            BountyTarget = null;
            ResetDirectiveCounts();

            ClearDamageList();
            ClearKillList();
            ClearVictimList();
            ClearRecentKillers();
        }

        //Reset stats involved in each round directives
        public void ResetStatsRound()
        {
            _isOnKillSpree = false;
            _killSpreeCount = 0;
            _assistSpreeCount = 0;
            _perkCharge = 0;
            _perkEndTime = -100;
            _lastKillTime = -100;
            _consecutiveKillCount = 0;
            _consecutiveSuicides = 0;
            _consecutiveDeaths = 0;
            _usedLoadoutIndexes.Clear();

            ClearDamageList();
            ClearKillList();
            ClearVictimList();
            ClearRecentKillers();
        }

        /// <summary>
        /// Increments kill, spree and consecutive-kill counts and raises the best spree when
        /// beaten. A kill also breaks the consecutive death and suicide runs.
        /// </summary>
        public void AddKill()
        {
            _kills++;
            _killSpreeCount++;
            _consecutiveKillCount++;
            if (_killSpreeCount > _bestKillSpree)
            {
                _bestKillSpree = _killSpreeCount;
            }
            _lastKillTime = Engine.NetworkTime;

            _consecutiveSuicides = 0;
            _consecutiveDeaths = 0;
        }

        /// <summary>
        /// Does not reset the kill spree. Spree counts are cleared through ClearKillList and the
        /// reset methods.
        /// </summary>
        public void AddDeath()
        {
            _deaths++;
            _consecutiveDeaths++;
        }

        public void AddAssist()
        {
            _assists++;
            _assistSpreeCount++;
        }

        public void AddSuicide()
        {
            _suicides++;
            _consecutiveSuicides++;
        }

        public void AddCapture()
        {
            _captures++;
        }

        /// <summary>
        /// Stores the reference before calling OnControlBegin. It does not call OnControlEnd on any
        /// previously controlled entity; EndControl does that.
        /// </summary>
        public virtual void Control(IPlayableEntity entity)
        {
            _controlledEntity = new GameEntityReference<GameEntity>(entity as GameEntity);
            entity.OnControlBegin(this);
        }

        /// <summary>
        /// Does nothing when no playable entity is controlled. Otherwise it notifies the entity
        /// before dropping the reference.
        /// </summary>
        public virtual void EndControl()
        {
            var controlledEntity = _controlledEntity.Get() as IPlayableEntity;
            if (controlledEntity == null)
                return;

            controlledEntity.OnControlEnd(this);
            _controlledEntity = new GameEntityReference<GameEntity>(null);
        }

        /// <summary>
        /// Null instigators are ignored. The first hit from a player adds them to the ordered list,
        /// and every hit refreshes their timestamp in the map.
        /// </summary>
        public void UpdateDamageList(BasePlayerController instigator)
        {
            if (instigator == null)
            {
                return;
            }
            if (!_damageMap.ContainsKey(instigator))
            {
                _damageList.Add(new GameEntityReference<BasePlayerController>(instigator));
            }
            _damageMap[instigator] = Engine.NetworkTime;
        }

        public void ClearDamageList()
        {
            _damageMap.Clear();
            _damageList.Clear();
        }

        public void ClearRecentKillers()
        {
            _recentKillers.Clear();
        }

        /// <summary>
        /// Same pattern as UpdateDamageList without the null check, so a non-null victim is
        /// expected.
        /// </summary>
        public void UpdateVictimList(BasePlayerController victim)
        {

            if (!_victimMap.ContainsKey(victim))
            {
                _victimList.Add(new GameEntityReference<BasePlayerController>(victim));
            }

            _victimMap[victim] = Engine.NetworkTime;
        }

        public void ClearVictimList()
        {
            _victimMap.Clear();
            _victimList.Clear();
        }

        /// <summary>
        /// The weapon is captured only on the first kill of a given victim; repeat kills just
        /// refresh the time. The weapon stays null when the controlled entity does not hold
        /// weapons.
        /// </summary>
        public void UpdateKillList(BasePlayerController victim)
        {
            if (!_killMap.ContainsKey(victim))
            {
                Weapon weapon = null;
                if (ControlledEntity is IWeaponHolder)
                {
                    weapon = (ControlledEntity as IWeaponHolder).EquippedWeaponInfo;
                }
                _killList.Add(new PlayerKillInfo
                {
                    Victim = new GameEntityReference<BasePlayerController>(victim),
                    Weapon = weapon
                });
            }

            _killMap[victim] = Engine.NetworkTime;
        }

        /// <summary>
        /// Newest killer goes to the front, and the list keeps at most five entries, so a sixth
        /// insertion drops the oldest. The same killer may appear more than once.
        /// </summary>
        public void UpdateRecentKillersList(BasePlayerController killer)
        {
            _recentKillers.Insert(0, new GameEntityReference<BasePlayerController>(killer));
            if (_recentKillers.Count > 5)
            {
                _recentKillers.RemoveAt(_recentKillers.Count - 1);
            }
        }

        /// <summary>
        /// Also zeroes the kill and assist spree counts, so any caller clearing the kill list ends
        /// the current streaks.
        /// </summary>
        public void ClearKillList()
        {
            _killMap.Clear();
            _killList.Clear();
            _killSpreeCount = 0;
            _assistSpreeCount = 0;
        }

        /// <summary>
        /// Appends, without clearing outPlayers, every live damager whose latest hit falls within
        /// the window. For example, at time 20 with threshold 5, hits at 15 or later count.
        /// GetVictims and GetKills filter the same way.
        /// </summary>
        public void GetDamagers(List<BasePlayerController> outPlayers, float timeThreshold)
        {
            for (int i = 0; i < _damageList.Count; i++)
            {
                var player = _damageList[i].Get();
                if (player == null)
                {
                    continue;
                }
                if (_damageMap[player] >= (Engine.NetworkTime - timeThreshold))
                {
                    outPlayers.Add(player);
                }
            }
        }

        public void GetVictims(List<BasePlayerController> outPlayers, float timeThreshold)
        {
            for (int i = 0; i < _victimList.Count; i++)
            {
                var player = _victimList[i].Get();
                if (player == null)
                {
                    continue;
                }
                if (_victimMap[player] >= (Engine.NetworkTime - timeThreshold))
                {
                    outPlayers.Add(player);
                }
            }
        }

        public void GetKills(List<PlayerKillInfo> outPlayers, float timeThreshold)
        {
            for (int i = 0; i < _killList.Count; i++)
            {
                PlayerKillInfo killInfo = _killList[i];
                BasePlayerController victim = killInfo.Victim.Get();
                if (victim == null)
                {
                    continue;
                }
                if (_killMap[victim] >= (Engine.NetworkTime - timeThreshold))
                {
                    outPlayers.Add(_killList[i]);
                }
            }
        }

        /// <summary>
        /// Appends surviving recent killers newest first, skipping references that no longer
        /// resolve.
        /// </summary>
        public void GetRecentKillers(List<BasePlayerController> outPlayers)
        {
            for (int i = 0; i < _recentKillers.Count; i++)
            {
                var player = _recentKillers[i].Get();
                if (player == null)
                {
                    continue;
                }
                outPlayers.Add(player);
            }
        }

        /// <summary>
        /// Team comparison is delegated to the GameTeam Compare extension.
        /// </summary>
        public bool CompareTeam(BasePlayerController other)
        {
            return _team.Compare(other.Team);
        }

        public bool CompareTeam(GameTeam team)
        {
            return _team.Compare(team);
        }
    }
}
