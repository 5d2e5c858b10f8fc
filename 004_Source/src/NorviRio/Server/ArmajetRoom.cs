/*
 * Runs one match on its own work thread around a NorviRioCore that is created when the room
 * starts; InitGame hooks the game's state, command and score events once the server has loaded its
 * data. Each tick first runs work that backend callbacks queued, then advances the game,
 * disconnects idle humans, expires bounties and decides whether to ask ArmajetServer for a
 * shutdown. Client messages turn joining clients into human players or leave them as spectators,
 * and leaving players are replaced by bots while a match is in play. On game over, FinishMatch
 * gathers each human's statistics, sends them through the API service and queues the results back
 * onto the room thread. The room also reports its state to the server after changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Neon.Core;
using Neon.Core.IO;
using Neon.Core.Server;
using NorviRio.Core;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;

namespace NorviRio.Server
{
    /// <summary>
    /// One match of the match server: it owns the room's NorviRioCore and ticks it on the room's
    /// work thread, turns joining clients into players or spectators, answers their requests, fills
    /// the match with bots, reports its state to ArmajetServer and asks to be shut down once it is
    /// marked for deletion and no longer in play.
    /// </summary>
    public sealed partial class ArmajetRoom : ServerRoomBase
    {
        #region Constants

        /// <summary>
        /// Seconds without input after which a human player is disconnected; 0 turns it off.
        /// </summary>
        private const int DEFAULT_IDLE_TIME = 120;

        /// <summary>
        /// Seconds a forced bounty runs before it expires.
        /// </summary>
        private const double BOUNTY_DURATION = 120.0;

        #endregion

        #region Private Properties

        /// <summary>
        /// Created in OnRoomStarted. Most public properties and every handler dereference it
        /// without a check, so none of them may run before the room has started.
        /// </summary>
        private NorviRioCore _game;

        /// <summary>
        /// Kept here as well as in the game so the getter can return it without reaching into the
        /// game.
        /// </summary>
        private IStorageService _storageService;

        /// <summary>
        /// May be null; ReportState, ScaleRooms and RequestShutdown skip the server then, but
        /// GetUser, GetUserID and chat handling dereference it directly.
        /// </summary>
        private ArmajetServer _gameServer;

        /// <summary>
        /// Changed through CmdIdleTime; any value of 0 or below makes KickIdlePlayers return at
        /// once.
        /// </summary>
        private int _idleTime = DEFAULT_IDLE_TIME;

        /// <summary>
        /// Set by RequestShutdown. The tick's shutdown check is skipped once it is set, so the tick
        /// asks the server at most once.
        /// </summary>
        private bool _shutdownRequested;

        /// <summary>
        /// Set on the first join. Without it, a custom room would shut itself down on its first
        /// tick, before anyone had connected.
        /// </summary>
        private bool _hadClients;

        /// <summary>
        /// A reusable buffer for WritePickupSchedules, which clears it on every call; it holds
        /// nothing between calls.
        /// </summary>
        private List<ItemSpawner> _tempSpawners = new List<ItemSpawner>();

        /// <summary>
        /// Score events of the human players in this match, for the backend.
        /// </summary>
        private List<ServerSubmitUserScoreInfo> _scores = new List<ServerSubmitUserScoreInfo>();

        /// <summary>
        /// User IDs of players who left a match in progress.
        /// </summary>
        private List<int> _quits = new List<int>();

        /// <summary>
        /// The teams of users who left this custom game, by user ID.
        /// </summary>
        private Dictionary<int, GameTeam> _customGameTeams = new Dictionary<int, GameTeam>();

        /// <summary>
        /// Work handed to the room's thread by backend callbacks.
        /// </summary>
        private ConcurrentQueue<Action> _roomActions = new ConcurrentQueue<Action>();

        #endregion

        #region Public Properties

        public int RoomID { get; set; }

        public string RoomCode { get; set; }

        public string RoomName { get; set; }

        public bool IsPrivate { get; set; }

        public int ServerID { get { return _gameServer != null ? _gameServer.ServerID : 0; } }

        /// <summary>
        /// This and the getters below fall back to 0 when the playlist or mode is missing. With no
        /// playlist, MaxPlayers and MaxSpectators are both 0, so ClientCapacity is 0 and
        /// CanAddClient reports RoomFull.
        /// </summary>
        public int PlaylistID { get { return _game.Playlist != null ? _game.Playlist.ID : 0; } }

        public int GameModeID { get { return _game.GameMode != null && _game.GameMode.ModeInfo != null ? _game.GameMode.ModeInfo.ID : 0; } }

        public int MapID { get { return _game.Map != null ? _game.Map.ID : 0; } }

        public int HostID { get { return _game.CustomGameHostUserID; } }

        public int MinPlayers { get { return _game.Playlist != null ? _game.Playlist.MinPlayers : 0; } }

        public int MaxPlayers { get { return _game.Playlist != null ? _game.Playlist.MaxPlayers : 0; } }

        public int MaxSpectators { get { return _game.Playlist != null ? _game.Playlist.MaxSpectators : 0; } }

        public bool IsCustom { get { return _game.IsCustom; } }

        public bool AllowSpectators { get { return _game.AllowSpectatorsPastSkirmish; } }

        public NorviRioCore GameInstance { get { return _game; } }

        public IAPIService APIService { get; set; }

        /// <summary>
        /// The game loads its maps through this, so it is handed on to the game.
        /// </summary>
        public IStorageService StorageService
        {
            get { return _storageService; }
            // Writing this before OnRoomStarted throws, because _game does not exist yet.
            set
            {
                _storageService = value;
                _game.StorageService = value;
            }
        }

        public ArmajetServer GameServer { get { return _gameServer; } set { _gameServer = value; } }

        public bool EnableLoadTesting { get; set; }

        /// <summary>
        /// Players get random loadouts instead of their own.
        /// </summary>
        public bool RandomizeLoadouts { get; set; }

        /// <summary>
        /// Set by ArmajetServer when it scales the room away; the room asks to be shut down once
        /// its match is over or it is empty.
        /// </summary>
        public bool MarkForDelete { get; set; }

        /// <summary>
        /// Set after the base room has stopped; both CanAddClient and CanAddClients refuse clients
        /// from then on.
        /// </summary>
        public bool IsDestroyed { get; private set; }

        #endregion

        #region Room Setup

        public override void OnRoomStarted()
        {
            // The base class starts first; the game object is only created after it.
            base.OnRoomStarted();

            // The game exists from Init on, so the server can load its data, playlist, map and
            // mode before InitGame.
            _game = new NorviRioCore(null, null, this, DebugLogger, DebugDrawer);

            // Each handler is bound to its message ID and gets the sending client and a reader
            // positioned after the ID.
            AddMessageListener((ushort)ArmajetNetworkMessages.MsgRequestJoin, HandleRequestJoin);
            AddMessageListener((ushort)ArmajetNetworkMessages.MsgRequestSpectate, HandleRequestSpectate);
            AddMessageListener((ushort)ArmajetNetworkMessages.MsgRequestTeamChange, HandleRequestTeamChange);
            AddMessageListener((ushort)ArmajetNetworkMessages.MsgSetActiveLoadout, HandleSetActiveLoadout);
            AddMessageListener((ushort)ArmajetNetworkMessages.MsgAvatarChanged, HandleAvatarChanged);
            AddMessageListener((ushort)MessageIDs.Chat, HandleChat);
            AddMessageListener((ushort)MessageIDs.ChatWindow, HandleChatWindow);

            // These are the sv_ commands that RunRoomCommand later dispatches.
            BindCommands();
        }

        /// <summary>
        /// Called once the game has its data, playlist, map and mode, before the room starts.
        /// </summary>
        public void InitGame()
        {
            // These settings are copied once; changing Tickrate or EnableLoadTesting on the room
            // later does not reach the game.
            _game.Tickrate = Tickrate;
            _game.EnableLoadTesting = EnableLoadTesting;
            // A copy, because CreateBot removes entries from it. If the game data has no bots, the
            // list starts empty and every CreateBot returns null.
            _game.AvailableBots = new List<BotData>(_game.GameData.Bots ?? new List<BotData>());
            _game.Bots = new List<BotPlayerController>();
            // The events are hooked here rather than at start, so calling InitGame twice would run
            // each handler twice per event.
            _game.OnGameStateChanged += OnGameStateChanged;
            _game.OnExecuteCommand += OnGameExecuteCommand;
            _game.OnScoreAwarded += OnScoreAwarded;
        }

        /// <summary>
        /// Seconds of no input before a human player is disconnected; 0 turns the check off.
        /// </summary>
        public void CmdIdleTime(int seconds)
        {
            // A negative value turns the check off just as 0 does, because KickIdlePlayers tests
            // for a value of 0 or below.
            _idleTime = seconds;
        }

        public override void OnRoomStopped()
        {
            base.OnRoomStopped();
            IsDestroyed = true;
        }

        public override void DrawDebugOverlay()
        {
            _game.DrawDebugOverlay();
        }

        public override void OnUnhandledRoomException(Exception e)
        {
            // The work thread has ended and every client was disconnected, so the room is of no
            // further use.
            DebugLogger.LogError("Room {0} stopped on an unhandled exception: {1}", RoomID, e.Message);
            // This also flags the room for deletion, so CanAddClient and CanAddClients refuse any
            // newcomer.
            RequestShutdown();
        }

        #endregion

        #region Clients

        public InvalidAddClientFlags CanAddClient(IServerClient client)
        {
            // Each failed check adds its own flag, so the caller sees every reason at once; None
            // means the client may join.
            InvalidAddClientFlags flags = InvalidAddClientFlags.None;
            if (IsDestroyed)
            {
                flags |= InvalidAddClientFlags.Destroyed;
            }
            if (MarkForDelete)
            {
                flags |= InvalidAddClientFlags.MarkedForDelete;
            }
            if (IsPrivate)
            {
                flags |= InvalidAddClientFlags.Private;
            }
            if (client.Room == this)
            {
                flags |= InvalidAddClientFlags.AlreadyInRoom;
            }
            // For example, with 8 player slots and 2 allowed spectator slots the capacity is 10;
            // an eleventh client would make 11 > 10 and gets RoomFull.
            if (Clients.Count + 1 > ClientCapacity)
            {
                flags |= InvalidAddClientFlags.RoomFull;
            }
            return flags;
        }

        /// <summary>
        /// True when every one of the clients fits in this room at once.
        /// </summary>
        public bool CanAddClients(ReadOnlyCollection<IServerClient> clients)
        {
            // Unlike CanAddClient, this neither refuses private rooms nor checks whether a client
            // is already in this room.
            if (IsDestroyed || MarkForDelete)
            {
                return false;
            }
            return Clients.Count + clients.Count <= ClientCapacity;
        }

        /// <summary>
        /// Players plus, where spectators are allowed, spectators.
        /// </summary>
        private int ClientCapacity
        {
            // For example, MaxPlayers 8 and MaxSpectators 4 give 12 while spectators are allowed,
            // but only 8 when they are not.
            get { return MaxPlayers + (AllowSpectators ? MaxSpectators : 0); }
        }

        public override void OnClientJoined(IServerClient client, DataWriter writer)
        {
            base.OnClientJoined(client, writer);
            _hadClients = true;

            // The client reads these in this order after the snapshot: room, config, tickrate,
            // map, mode, pickup schedules, room code, custom flags, spectators, max players.
            writer.WriteInt32(RoomID);
            // This needs a playlist; the other header fields fall back to 0 when game data is
            // missing.
            writer.WriteInt32(_game.Playlist.ConfigID);
            // Tickrate and GameModeID are cut to one byte each here, so both must lie in 0 to 255
            // for the client to read them correctly.
            writer.WriteByte((byte)Tickrate);
            writer.WriteInt32(MapID);
            writer.WriteByte((byte)GameModeID);
            WritePickupSchedules(writer);
            // A missing room code is sent as an empty string, so the client's read order stays
            // fixed.
            writer.WriteString(RoomCode ?? string.Empty);
            writer.WriteBool(_game.IsCustom);
            if (_game.IsCustom)
            {
                // A user who played in this custom game before comes back to the same team.
                GameTeam rejoinTeam;
                // The key is the user ID, so the same user rejoining on a new client is still
                // found.
                bool isRejoining = _customGameTeams.TryGetValue(GetUserID(client), out rejoinTeam);
                writer.WriteBool(isRejoining);
                if (isRejoining)
                {
                    // Four bits are enough for the team values, and HandleRequestJoin reads a team
                    // in the same four-bit width.
                    writer.WriteBits((byte)rejoinTeam, 4);
                }
            }
            writer.WriteBool(_game.AllowSpectatorsPastSkirmish);
            writer.WriteByte((byte)MaxPlayers);

            // The client knows every player's loadouts before it learns its own player.
            SendLoadouts(client, _game.Players);

            DebugLogger.Log("[ROOM {0}] Client {1} joined", RoomID, client.ClientID);
            // The new client has no player yet, so it appears in the spectator list until its join
            // request is accepted.
            SendSpectatorList();
            ReportState();
            ScaleRooms();
        }

        public override void OnClientLeft(IServerClient client)
        {
            base.OnClientLeft(client);

            // Only a client that owns a player has anything to remove; a spectator just leaves the
            // list.
            BasePlayerController player = FindPlayerByClient(client);
            if (player != null)
            {
                // RemoveHuman records the quit and the custom-game team before the player is
                // removed from the game.
                RemoveHuman(player);
                // A bot takes the place of a player who leaves a match in play.
                if (_game.GameMode.State != GameState.Idle && _game.GameMode.State != GameState.GameOver)
                {
                    FillBots();
                }
            }

            DebugLogger.Log("[ROOM {0}] Client {1} left", RoomID, client.ClientID);
            // The spectator list, the server's state and the room scaling are refreshed even when
            // the leaving client had no player.
            SendSpectatorList();
            ReportState();
            ScaleRooms();
        }

        #endregion

        #region Tick

        public override void OnTick(float dt)
        {
            base.OnTick(dt);

            Action action;
            // Queued work runs before the game ticks, so backend results apply between ticks and
            // never during one.
            while (_roomActions.TryDequeue(out action))
            {
                action();
            }

            // The network time is the room time less this step. For example, a room time of 10.05
            // and a dt of 0.05 give 10.0.
            _game.Engine.NetworkTime = RoomTime - dt;
            _game.Tick(dt);

            // Both checks run after the game step, so they see this tick's input idleness and
            // network time.
            KickIdlePlayers();
            ExpireBounties();

            // A room marked for deletion goes once nobody plays in it any more; a custom room
            // goes when its last client has left.
            if (!_shutdownRequested)
            {
                bool empty = Clients.Count == 0;
                // For example, a marked room with two clients at GameOver merges them into another
                // room and then shuts down. A custom room whose last client left shuts down even
                // when it is not marked.
                if ((MarkForDelete && (empty || _game.GameMode.State == GameState.GameOver)) || (_game.IsCustom && empty && _hadClients))
                {
                    // Clients of a room scaled away move to another room where matchmaking
                    // allows it.
                    if (!empty && _gameServer != null)
                    {
                        // The merge happens before the shutdown request, while the clients are
                        // still in this room.
                        _gameServer.MergeRoom(this);
                    }
                    RequestShutdown();
                }
            }
        }

        private void KickIdlePlayers()
        {
            // Idle humans are only disconnected in gameplay states; lobby and game-over time is
            // never counted against them.
            if (_idleTime <= 0 || !_game.GameMode.State.IsGameplay())
            {
                return;
            }

            // The list is walked from the end, so the loop stays valid should a disconnect remove
            // the player from the list during the loop.
            for (int i = _game.Players.Count - 1; i >= 0; i--)
            {
                BasePlayerController player = _game.Players[i];
                // Bots and players without a client are never disconnected.
                if (player.IsHuman && player.OwnerClient != null && player.TimeIdle > _idleTime)
                {
                    DebugLogger.Log("[ROOM {0}] Disconnecting idle player {1}", RoomID, player.Name);
                    player.OwnerClient.Disconnect("Idle");
                }
            }
        }

        private void ExpireBounties()
        {
            for (int i = 0; i < _game.Players.Count; i++)
            {
                BasePlayerController player = _game.Players[i];
                // ForceBounty sets the expiry as NetworkTime plus a duration. An infinite
                // duration, as sv_force_bounty_infinite gives, never reaches this test.
                if (player.BountyTarget != null && _game.Engine.NetworkTime >= player.BountyTargetExpireTime)
                {
                    // The target is cleared first, so the same bounty is neither recorded nor
                    // reported as lost again on the next tick.
                    player.BountyTarget = null;
                    _game.RecordBountyLoss(player, BountyLostStatus.BountyExpired);
                    if (player.OwnerClient != null)
                    {
                        DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgBountyLost);
                        // The status is sent in one bit, so only statuses with the value 0 or 1
                        // can travel in this message.
                        msg.WriteBits((uint)BountyLostStatus.BountyExpired, 1);
                        EndMessage(player.OwnerClient, msg, QoSChannel.Reliable);
                    }
                }
            }
        }

        private void RequestShutdown()
        {
            // Both flags are set, so OnTick does not ask again and no client is added while the
            // server tears the room down.
            _shutdownRequested = true;
            MarkForDelete = true;
            if (_gameServer != null)
            {
                _gameServer.ShutdownRoom(this);
            }
        }

        #endregion

        #region Game Events

        private void OnGameStateChanged(GameState previous, GameState current)
        {
            DebugLogger.Log("[ROOM {0}] Game state {1} -> {2}", RoomID, previous, current);

            switch (current)
            {
                case GameState.Idle:
                    // An empty room keeps no bots.
                    _game.RemoveBots(_game.Bots.Count);
                    break;
                case GameState.Skirmish:
                case GameState.Starting:
                    // Both the pre-game skirmish and the countdown top the match up with bots, and
                    // only if the mode spawns them automatically.
                    FillBots();
                    break;
                case GameState.GameOver:
                    // Results are sent once, on entering GameOver.
                    FinishMatch();
                    break;
            }

            if (current.IsGameplay())
            {
                // Clients receive the waiting pickups again whenever a gameplay state begins,
                // since the earlier schedules no longer hold.
                BroadcastPickupSchedules();
            }

            // The new state is passed straight on instead of being read back from the mode.
            ReportState(current);
        }

        private void OnGameExecuteCommand(string command)
        {
            // Commands raised by the game go through the same guarded path as admin chat commands.
            RunRoomCommand(command);
        }

        private void RunRoomCommand(string command)
        {
            try
            {
                // The listeners bound in BindCommands throw on a missing or malformed argument.
                // The exception is logged as a warning here, so a bad command never reaches the
                // tick.
                InvokeCommand(command);
            }
            catch (Exception e)
            {
                DebugLogger.LogWarning("Failed to execute room command {0}: {1}", command, e.Message);
            }
        }

        private void ReportState()
        {
            // Until a mode exists, nothing is reported.
            if (_game.GameMode != null)
            {
                ReportState(_game.GameMode.State);
            }
        }

        private void ReportState(GameState state)
        {
            if (_gameServer != null)
            {
                _gameServer.UpdateRoom(this, state);
            }
        }

        private void ScaleRooms()
        {
            // Custom rooms never trigger scaling; other rooms ask the server to scale rooms of
            // their own playlist.
            if (_gameServer != null && !_game.IsCustom)
            {
                _gameServer.ScaleRooms(_game.Playlist);
            }
        }

        #endregion

        #region Players

        /// <summary>
        /// Fills the match with bots up to the playlist's player count, when the mode wants bots.
        /// </summary>
        private void FillBots()
        {
            if (!_game.GameMode.AutoSpawnBots)
            {
                return;
            }
            // For example, MaxPlayers 8 with 5 players adds 3 bots. A full or overfull match gives
            // 0 or less, and the loop does not run.
            AddBots(MaxPlayers - _game.Players.Count);
        }

        private void AddBots(int count)
        {
            // The loop also stops early once no bot data is left, so fewer bots than asked may be
            // added.
            for (int i = 0; i < count && _game.AvailableBots.Count > 0; i++)
            {
                CreateBot(GameTeam.None);
            }
        }

        private BotPlayerController CreateBot(GameTeam team)
        {
            if (_game.AvailableBots.Count == 0)
            {
                return null;
            }

            // The entry is taken from the front and removed, so the same bot data cannot be handed
            // out twice while it is out of the list.
            BotData source = _game.AvailableBots[0];
            _game.AvailableBots.RemoveAt(0);

            BotPlayerController template = _game.Engine.EntityTable.FindByName<BotPlayerController>("BotController");
            BotPlayerController bot = _game.CreatePlayer(template, source.Name, 1, 1, 1, source.UserID, team);
            bot.SourceBot = source;
            bot.EquippedPerk = RandomPerk();
            // A mode with its own loadouts sets them; otherwise the bot gets three random primary
            // and secondary pairs.
            if (_game.GameMode.OverridesLoadouts)
            {
                _game.GameMode.InitLoadouts(bot);
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    bot.Loadouts.Add(RandomLoadout());
                }
            }
            _game.Bots.Add(bot);
            _game.Spawn(bot);
            // Every client learns the new bot's loadouts, just as they do for a new human.
            SendLoadouts(null, new List<BasePlayerController>() { bot });
            return bot;
        }

        private BasePlayerController CreateHuman(IServerClient client, ServerUserData data, GameTeam preferredTeam)
        {
            BasePlayerController template = _game.Engine.EntityTable.FindByName<BasePlayerController>("PlayerController");
            BasePlayerController player = _game.CreatePlayer(template, data.Alias, data.AvatarID, data.AvatarSkinID, data.JetID, data.UserID, preferredTeam, client);
            // User data is applied before Spawn, so the player's perk and loadouts are in place
            // when it spawns.
            ApplyUserData(player, data);
            _game.Spawn(player);
            SendLoadouts(null, new List<BasePlayerController>() { player });

            // A player whose loadout is already chosen (the tutorial) plays at once.
            if (player.SelectedLoadoutIndex >= 0 && player.ControlledEntity == null && _game.GameMode.State.IsGameplay())
            {
                _game.CreatePawn(player);
            }
            return player;
        }

        /// <summary>
        /// The user's level, badge, clan, perk, directives and loadouts, as the backend has them.
        /// </summary>
        private void ApplyUserData(BasePlayerController player, ServerUserData data)
        {
            player.LevelID = data.LevelID;
            player.BadgeID = data.BadgeID;
            player.Valor = data.Valor;
            if (data.Clan != null)
            {
                player.ClanID = data.Clan.ClanID;
                player.ClanTag = data.Clan.tag;
                player.ClanSymbol = data.Clan.TagSymbol;
                player.ClanColor1 = data.Clan.TagColor1;
                player.ClanColor2 = data.Clan.TagColor2;
            }
            // An unknown perk ID falls back to a random perk, and that is null when the game data
            // has no perks.
            player.EquippedPerk = _game.GameData.GetPerk(data.PerkID) ?? RandomPerk();
            if (data.DirectiveIDs != null)
            {
                player.InitDirectives(data);
            }

            // Clearing first makes a refresh replace the loadouts rather than append to them,
            // since OnUserDataRefreshed calls this for players who already have some.
            player.Loadouts.Clear();
            if (_game.GameMode.OverridesLoadouts)
            {
                _game.GameMode.InitLoadouts(player);
                return;
            }
            // With RandomizeLoadouts set, the user's saved loadouts are ignored and the random
            // fallback below applies.
            if (!RandomizeLoadouts && data.Loadout != null)
            {
                for (int i = 0; i < data.Loadout.Count; i++)
                {
                    Weapon primary = _game.GameData.GetWeapon(data.Loadout[i].PrimaryID);
                    Weapon secondary = _game.GameData.GetWeapon(data.Loadout[i].SecondaryID);
                    // A loadout naming a weapon the game data does not hold is left out.
                    if (primary != null && secondary != null)
                    {
                        player.Loadouts.Add(new LoadoutInfo(primary, secondary));
                    }
                }
            }
            // For example, a user whose two saved loadouts both name unknown weapons ends up with
            // three random loadouts.
            if (player.Loadouts.Count == 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    player.Loadouts.Add(RandomLoadout());
                }
            }
        }

        private void RemoveHuman(BasePlayerController player)
        {
            // Only leaving a match in progress counts as a quit; FinishMatch sends the list with
            // the scores.
            if (_game.GameMode.State.IsInProgress())
            {
                _quits.Add(player.UserID);
            }
            if (_game.IsCustom)
            {
                // A user who leaves again overwrites the earlier entry, and OnClientJoined offers
                // this team when they come back.
                _customGameTeams[player.UserID] = player.Team;
            }
            _game.RemovePlayer(player);
        }

        private LoadoutInfo RandomLoadout()
        {
            return new LoadoutInfo(RandomWeapon(true), RandomWeapon(false));
        }

        private Weapon RandomWeapon(bool primary)
        {
            List<Weapon> weapons = _game.GameData.Weapons;
            // Weapons are picked in two passes. The first counts the eligible weapons, then a
            // random index is drawn and the second pass counts down to it. For example, with three
            // eligible weapons and a draw of 1, the first match only lowers the index to 0 and the
            // second match is returned.
            int count = 0;
            for (int i = 0; i < weapons.Count; i++)
            {
                if (IsLoadoutWeapon(weapons[i], primary))
                {
                    count++;
                }
            }
            int pick = _game.RNG.Next(0, count);
            for (int i = 0; i < weapons.Count; i++)
            {
                if (IsLoadoutWeapon(weapons[i], primary) && pick-- == 0)
                {
                    return weapons[i];
                }
            }
            return null;
        }

        private static bool IsLoadoutWeapon(Weapon weapon, bool primary)
        {
            // A weapon with no type is never picked at random, whether for a primary or a
            // secondary slot.
            return weapon.IsEquippable && weapon.WeaponType != null && weapon.WeaponType.IsPrimary == primary;
        }

        private Perk RandomPerk()
        {
            List<Perk> perks = _game.GameData.Perks;
            if (perks == null || perks.Count == 0)
            {
                return null;
            }
            return perks[_game.RNG.Next(0, perks.Count)];
        }

        private BasePlayerController FindPlayerByClient(IServerClient client)
        {
            for (int i = 0; i < _game.Players.Count; i++)
            {
                // Players are matched by client reference; a spectator's client matches no player.
                if (_game.Players[i].OwnerClient == client)
                {
                    return _game.Players[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The server's record of the client's user, read under the lock the server changes it in.
        /// </summary>
        private ServerUser GetUser(IServerClient client)
        {
            // GameServer must be set, since the lock object comes from it.
            lock (_gameServer.UserDataLock)
            {
                return _gameServer.GetUserData(client);
            }
        }

        private int GetUserID(IServerClient client)
        {
            lock (_gameServer.UserDataLock)
            {
                return _gameServer.GetUserID(client);
            }
        }

        /// <summary>
        /// The player the sender names, only if the sender owns it.
        /// </summary>
        private BasePlayerController FindOwnedPlayer(IServerClient sender, ushort playerID)
        {
            // A client naming another player's ID gets null, so handlers using this cannot act on
            // players the client does not own.
            BasePlayerController player = _game.FindPlayerByID(playerID);
            if (player == null || player.OwnerClient != sender)
            {
                return null;
            }
            return player;
        }

        private int TeamHumanCount(GameTeam team)
        {
            int count = 0;
            for (int i = 0; i < _game.Players.Count; i++)
            {
                if (_game.Players[i].IsHuman && _game.Players[i].Team == team)
                {
                    count++;
                }
            }
            return count;
        }

        #endregion

        #region Client Messages

        private void HandleRequestJoin(IServerClient sender, DataReader reader)
        {
            // The team is read first, in four bits, as the client writes it.
            GameTeam preferredTeam = (GameTeam)(byte)reader.ReadBits(4);
            JoinGameStatus status = JoinGameStatus.Accepted;
            // A client that already has a player skips every check below and is accepted again
            // with its existing player ID.
            BasePlayerController player = FindPlayerByClient(sender);

            if (player == null)
            {
                // The checks run in order: game over, human slots, team slots, then user data; the
                // first to fail sets the status.
                if (_game.GameMode.State == GameState.GameOver)
                {
                    status = JoinGameStatus.GameOver;
                }
                else if (_game.HumanPlayerCount >= MaxPlayers)
                {
                    status = JoinGameStatus.RoomFull;
                }
                else if (_game.GameMode.IsTeamBased && preferredTeam != GameTeam.None && TeamHumanCount(preferredTeam) >= MaxPlayers / 2)
                {
                    status = JoinGameStatus.TeamFull;
                }
                else
                {
                    ServerUser user = GetUser(sender);
                    if (user == null)
                    {
                        // A client with no server user record is refused with the RoomFull status.
                        status = JoinGameStatus.RoomFull;
                    }
                    else
                    {
                        // A bot makes way for the joining player when the match is full.
                        if (_game.Players.Count >= MaxPlayers && _game.Bots.Count > 0)
                        {
                            // Players counts bots too. For example, 6 humans and 2 bots in an
                            // 8-player match make room by removing one bot.
                            _game.RemoveBots(1);
                        }
                        player = CreateHuman(sender, user.Data, preferredTeam);
                    }
                }
            }

            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgJoinResponse);
            // The reply holds an accepted flag, followed by either the new player's ID or the
            // refusal status byte.
            msg.WriteBool(status == JoinGameStatus.Accepted);
            if (status == JoinGameStatus.Accepted)
            {
                msg.WriteUInt16(player.PlayerID);
            }
            else
            {
                msg.WriteByte((byte)status);
            }
            EndMessage(sender, msg, QoSChannel.Reliable);

            if (status == JoinGameStatus.Accepted)
            {
                SendSpectatorList();
                ReportState();
            }
        }

        private void HandleRequestSpectate(IServerClient sender, DataReader reader)
        {
            BasePlayerController player = FindPlayerByClient(sender);
            // Spectators past the pre-game phase are only allowed where the room says so.
            bool approved = player != null && (_game.AllowSpectatorsPastSkirmish || !_game.GameMode.State.IsInProgress());

            if (approved)
            {
                // The client stays in the room without a player, so it is now a spectator, and
                // RemoveHuman records the quit if the match is in progress.
                RemoveHuman(player);
                if (_game.GameMode.State != GameState.Idle && _game.GameMode.State != GameState.GameOver)
                {
                    FillBots();
                }
            }

            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgSpectateResponse);
            msg.WriteBool(approved);
            EndMessage(sender, msg, QoSChannel.Reliable);

            if (approved)
            {
                SendSpectatorList();
                ReportState();
            }
        }

        private void HandleRequestTeamChange(IServerClient sender, DataReader reader)
        {
            BasePlayerController player = FindOwnedPlayer(sender, reader.ReadUInt16());
            GameTeam team = (GameTeam)(byte)reader.ReadBits(4);
            // A refused change sends nothing back, so the client simply keeps its team.
            if (player == null || !_game.GameMode.IsTeamBased || player.Team == team)
            {
                return;
            }
            if (team != GameTeam.Team1 && team != GameTeam.Team2)
            {
                return;
            }
            // The same half-of-MaxPlayers limit as in join requests applies to the team being
            // joined.
            if (TeamHumanCount(team) >= MaxPlayers / 2)
            {
                return;
            }
            player.SwitchTeam(team);
        }

        private void HandleSetActiveLoadout(IServerClient sender, DataReader reader)
        {
            BasePlayerController player = FindOwnedPlayer(sender, reader.ReadUInt16());
            // The index comes from a byte, so it is never negative and only the upper bound needs
            // checking.
            int index = reader.ReadByte();
            if (player == null || index >= player.Loadouts.Count)
            {
                return;
            }

            player.SelectLoadout(index);
            // Choosing a loadout counts as input, which resets the idle timer that KickIdlePlayers
            // checks.
            player.TouchInputIdle();

            // A player without a character gets one now while the match is in play; a dead one
            // respawns with the new loadout.
            if (player.ControlledEntity == null && _game.GameMode.State.IsGameplay())
            {
                _game.CreatePawn(player);
            }
        }

        private void HandleAvatarChanged(IServerClient sender, DataReader reader)
        {
            BasePlayerController player = FindOwnedPlayer(sender, reader.ReadUInt16());
            ushort avatarID = reader.ReadUInt16();
            ushort skinID = reader.ReadUInt16();
            ushort jetTrailID = reader.ReadUInt16();
            if (player == null)
            {
                return;
            }

            player.AvatarID = avatarID;
            player.SkinID = skinID;
            player.JetpackID = jetTrailID;

            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgAvatarChanged);
            msg.WriteUInt16(player.PlayerID);
            msg.WriteUInt16(avatarID);
            msg.WriteUInt16(skinID);
            msg.WriteUInt16(jetTrailID);
            // The change goes to every client in the room, including the sender, with the values
            // as received.
            EndMessage(msg, QoSChannel.Reliable);
        }

        private void HandleChat(IServerClient sender, DataReader reader)
        {
            reader.ReadBool(); // the client's own view of whether it plays
            reader.ReadUInt16(); // the client's player ID; the sender's own player is used
            string content = reader.ReadString();

            ServerUser user = GetUser(sender);
            BasePlayerController player = FindPlayerByClient(sender);
            if (player != null)
            {
                player.TouchInputIdle();
            }

            if (IsCommand(content))
            {
                // Commands are for admins, for every user when the server allows cheats, and for
                // the tutorial, whose client drives its steps with them.
                bool allowed = _gameServer.GlobalCheatsEnable || _game.GameMode is GameModeFTUE || (user != null && user.Data.IsAdmin != 0);
                if (!allowed)
                {
                    DebugLogger.LogWarning("[ROOM {0}] Refused command from client {1}: {2}", RoomID, sender.ClientID, content);
                    return;
                }
                // A command goes to the engine and then to the room's own listeners. A failure in
                // the room listeners is only logged, and a command is never echoed as chat.
                _game.Engine.ExecuteCommand(content);
                RunRoomCommand(content);
                return;
            }

            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgPlayerChat);
            // Broadcast layout: a has-player flag, the player ID or 0, the text and the alias,
            // followed by the user ID only for senders without a player.
            msg.WriteBool(player != null);
            msg.WriteUInt16(player != null ? player.PlayerID : (ushort)0);
            msg.WriteString(content);
            msg.WriteString(user != null ? user.Data.Alias : string.Empty);
            if (player == null)
            {
                // The user ID is cut to 16 bits here, so IDs above 65535 reach clients wrapped.
                msg.WriteUInt16((ushort)(user != null ? user.Data.UserID : 0));
            }
            EndMessage(msg, QoSChannel.Reliable);
        }

        private void HandleChatWindow(IServerClient sender, DataReader reader)
        {
            BasePlayerController player = FindOwnedPlayer(sender, reader.ReadUInt16());
            bool enabled = reader.ReadBool();
            if (player == null)
            {
                return;
            }

            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgChatWindow);
            msg.WriteUInt16(player.PlayerID);
            msg.WriteBool(enabled);
            EndMessage(msg, QoSChannel.Reliable);
        }

        #endregion

        #region Server Messages

        /// <summary>
        /// The names of the clients in the room that have no player.
        /// </summary>
        private void SendSpectatorList()
        {
            List<string> names = new List<string>();
            for (int i = 0; i < Clients.Count; i++)
            {
                // A client counts as a spectator exactly when it owns no player.
                if (FindPlayerByClient(Clients[i]) == null)
                {
                    ServerUser user = GetUser(Clients[i]);
                    names.Add(user != null ? user.Data.Alias : string.Empty);
                }
            }

            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgSpectatorList);
            msg.WriteVarUInt16((ushort)names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                msg.WriteString(names[i]);
            }
            EndMessage(msg, QoSChannel.Reliable);
        }

        /// <summary>
        /// The players' loadouts, to one client or (target null) to all: a count of players, then
        /// for each its ID, its loadout count and the weapon IDs of each loadout.
        /// </summary>
        private void SendLoadouts(IServerClient target, List<BasePlayerController> players)
        {
            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgLoadout);
            // A missing weapon is written as ID 0. The player and loadout counts are cut to 16
            // bits.
            msg.WriteUInt16((ushort)players.Count);
            for (int i = 0; i < players.Count; i++)
            {
                List<LoadoutInfo> loadouts = players[i].Loadouts;
                msg.WriteUInt16(players[i].PlayerID);
                msg.WriteVarInt16((short)loadouts.Count);
                for (int j = 0; j < loadouts.Count; j++)
                {
                    msg.WriteInt32(loadouts[j].PrimaryWeapon != null ? loadouts[j].PrimaryWeapon.ID : 0);
                    msg.WriteInt32(loadouts[j].SecondaryWeapon != null ? loadouts[j].SecondaryWeapon.ID : 0);
                }
            }
            if (target == null)
            {
                EndMessage(msg, QoSChannel.Reliable);
            }
            else
            {
                EndMessage(target, msg, QoSChannel.Reliable);
            }
        }

        private void BroadcastPickupSchedules()
        {
            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgPickupScheduleList);
            WritePickupSchedules(msg);
            EndMessage(msg, QoSChannel.Reliable);
        }

        /// <summary>
        /// The pickups waiting to spawn: type, when the wait began, when it ends, and where.
        /// </summary>
        private void WritePickupSchedules(DataWriter writer)
        {
            _tempSpawners.Clear();
            if (_game.GameMode != null)
            {
                List<ItemSpawner> spawners = _game.GameMode.ItemSpawners;
                // The list stops at 255 so its count fits the single byte written after it; of 300
                // waiting spawners, only the first 255 are sent.
                for (int i = 0; i < spawners.Count && _tempSpawners.Count < byte.MaxValue; i++)
                {
                    // A spawner whose item reference yields no item counts as waiting to spawn.
                    if (spawners[i].ItemRef.Get() == null)
                    {
                        _tempSpawners.Add(spawners[i]);
                    }
                }
            }

            writer.WriteByte((byte)_tempSpawners.Count);
            for (int i = 0; i < _tempSpawners.Count; i++)
            {
                ItemSpawner spawner = _tempSpawners[i];
                writer.WriteByte((byte)spawner.SourceAnchor.ItemType);
                writer.WriteDouble(spawner.TimerStarted);
                writer.WriteDouble(spawner.ScheduledSpawnTime);
                writer.WriteSingle(spawner.SourceAnchor.Position.X, 0.1f);
                writer.WriteSingle(spawner.SourceAnchor.Position.Y, 0.1f);
            }
        }

        /// <summary>
        /// Each human player learns how the match went for them. An authenticated server first
        /// sends the scores to the backend and hands on what the backend gave each player, then
        /// refreshes the players' data for the next match.
        /// </summary>
        private void FinishMatch()
        {
            IGameMode mode = _game.GameMode;
            GameTeam winningTeam = GameTeam.None;
            BasePlayerController winningPlayer = null;
            bool isTie;
            // In team modes a tie is a missing winning team; otherwise the mode reports the tie
            // alongside the winning player.
            if (mode.IsTeamBased)
            {
                winningTeam = mode.GetWinningTeam();
                isTie = winningTeam == GameTeam.None;
            }
            else
            {
                winningPlayer = mode.GetWinningPlayer(out isTie);
            }

            List<BasePlayerController> humans = new List<BasePlayerController>();
            List<ServerSubmitUserStatsInfo> stats = new List<ServerSubmitUserStatsInfo>();
            for (int i = 0; i < _game.Players.Count; i++)
            {
                BasePlayerController player = _game.Players[i];
                // Bots and humans without a client are skipped, so humans and stats stay
                // index-aligned for the sends below.
                if (!player.IsHuman || player.OwnerClient == null)
                {
                    continue;
                }

                // In a tie nobody wins. In free-for-all only the player the mode returns counts as
                // the winner.
                bool won = mode.IsTeamBased ? (!isTie && player.Team == winningTeam) : (winningPlayer == player);
                BountyResult? bounty = player.BountyResult;
                // For example, 5 kills at a GoldKill of 10 plus a GoldWin of 100 gives 150; a tie
                // pays GoldTie instead of the win or loss amount.
                float gold = player.Kills * _game.Config.GoldKill + (isTie ? _game.Config.GoldTie : (won ? _game.Config.GoldWin : _game.Config.GoldLoss));
                humans.Add(player);
                stats.Add(new ServerSubmitUserStatsInfo()
                {
                    UserID = player.UserID,
                    TimePlayed = (int)player.TimePlaying,
                    Tied = isTie,
                    Won = won,
                    Gold = (int)gold,
                    Score = player.Score,
                    Kills = player.Kills,
                    Assists = player.Assists,
                    Deaths = player.Deaths,
                    Suicides = player.Suicides,
                    Killstreak = player.BestKillSpree,
                    Medals = player.MedalsEarned,
                    Accuracy = (int)(player.Accuracy * 100f),
                    Valor = player.Valor,
                    ValorDelta = player.ValorDelta,
                    HasBounty = bounty.HasValue,
                    BountyComplete = bounty.HasValue && bounty.Value.WonBounty
                });
            }

            // The lists are swapped for fresh ones, so the next match starts empty and the
            // callback keeps this match's data.
            List<ServerSubmitUserScoreInfo> scores = _scores;
            List<int> quits = _quits;
            _scores = new List<ServerSubmitUserScoreInfo>();
            _quits = new List<int>();

            // Without an authenticated server, an API service or anything to report, each player
            // gets their stats at once, with no inventory updates and no data refresh.
            if (_gameServer == null || !_gameServer.Authenticated || APIService == null || (stats.Count == 0 && quits.Count == 0))
            {
                for (int i = 0; i < humans.Count; i++)
                {
                    SendRoundStats(humans[i], stats[i], null);
                }
                return;
            }

            APIService.SubmitScores(scores, stats, quits, ServerID, _gameServer.Region, RoomID, MapID, GameModeID, _game.IsCustom, _gameServer.GameVersion, response =>
            {
                // The response can arrive on another thread, so the work is queued and runs at the
                // start of the room's next tick.
                _roomActions.Enqueue(() =>
                {
                    // A failed submission is logged, but each player still gets their stats,
                    // without updates, and the refresh still runs.
                    if (response == null || !response.Success)
                    {
                        DebugLogger.LogError("[ROOM {0}] Failed to submit scores: {1}", RoomID, response != null ? response.StatusCode.ToString() : "null response");
                    }
                    for (int i = 0; i < humans.Count; i++)
                    {
                        List<InventoryUpdate> updates = null;
                        if (response != null && response.Success && response.Data != null)
                        {
                            for (int j = 0; j < response.Data.Count; j++)
                            {
                                // If the response holds several entries for one user, the last one
                                // wins.
                                if (response.Data[j].UserID == stats[i].UserID)
                                {
                                    updates = response.Data[j].InventoryUpdates;
                                }
                            }
                        }
                        // A player who left while the scores were sent gets no results.
                        if (!humans[i].IsDestroyed)
                        {
                            // A player destroyed since the submission is skipped.
                            SendRoundStats(humans[i], stats[i], updates);
                        }
                    }
                    // User data is only refreshed after all results have gone out.
                    _gameServer.RefreshUserData(this, OnUserDataRefreshed);
                });
            });
        }

        private void OnScoreAwarded(BasePlayerController player, BasePlayerController victim, ScoreType scoreType, ScoreActionType actionType, int itemID)
        {
            // Only humans are recorded, one entry with an amount of 1 per award, and the entries
            // are sent in FinishMatch.
            if (!player.IsHuman)
            {
                return;
            }
            _scores.Add(new ServerSubmitUserScoreInfo()
            {
                Type = (int)scoreType,
                Action = (int)actionType,
                ItemID = itemID,
                Amount = 1,
                UserID = player.UserID
            });
        }

        /// <summary>
        /// Refreshed data takes effect on the room's thread, for the players still there.
        /// </summary>
        private void OnUserDataRefreshed(bool success)
        {
            if (!success)
            {
                return;
            }
            // The refresh callback may arrive off the room thread, so applying the data waits for
            // the next tick.
            _roomActions.Enqueue(() =>
            {
                for (int i = 0; i < _game.Players.Count; i++)
                {
                    BasePlayerController player = _game.Players[i];
                    // Players without a client, and clients the server has no user for, are left
                    // unchanged.
                    ServerUser user = player.OwnerClient != null ? GetUser(player.OwnerClient) : null;
                    if (user != null)
                    {
                        // ApplyUserData rebuilds the loadouts from scratch, so every client is
                        // sent the new set.
                        ApplyUserData(player, user.Data);
                        SendLoadouts(null, new List<BasePlayerController>() { player });
                    }
                }
            });
        }

        /// <summary>
        /// The player's result, its match statistics and what the backend changed in its
        /// inventory: each change is a path and a value tagged 0 (integer), 1 (number) or 2 (text).
        /// </summary>
        private void SendRoundStats(BasePlayerController player, ServerSubmitUserStatsInfo stats, List<InventoryUpdate> updates)
        {
            // At most 255 updates are sent, so the count fits the byte written below.
            int updateCount = updates != null ? Math.Min(updates.Count, byte.MaxValue) : 0;

            DataWriter msg = BeginMessage((ushort)ArmajetNetworkMessages.MsgRoundStats);
            msg.WriteBool(stats.Won);
            msg.WriteBool(stats.Tied);
            msg.WriteInt32(stats.Kills);
            msg.WriteInt32(stats.Deaths);
            msg.WriteInt32(stats.Assists);
            msg.WriteInt32(stats.Suicides);
            msg.WriteInt32(stats.Medals);
            msg.WriteInt32(stats.Score);
            msg.WriteInt32(stats.Accuracy);
            msg.WriteInt32(stats.Killstreak);
            msg.WriteInt32(stats.ValorDelta);
            msg.WriteBool(stats.HasBounty);
            msg.WriteBool(stats.BountyComplete);
            msg.WriteByte((byte)updateCount);
            for (int i = 0; i < updateCount; i++)
            {
                object amount = updates[i].Amount;
                msg.WriteString(updates[i].Path ?? string.Empty);
                // The type tag takes two bits. For example, a double of 3.5 is sent with tag 1, a
                // null amount as tag 0 with value 0, and a long outside the Int32 range makes
                // Convert.ToInt32 throw an OverflowException.
                if (amount is string)
                {
                    msg.WriteBits(2, 2);
                    msg.WriteString((string)amount);
                }
                else if (amount is double || amount is float || amount is decimal)
                {
                    msg.WriteBits(1, 2);
                    msg.WriteDouble(Convert.ToDouble(amount));
                }
                else
                {
                    msg.WriteBits(0, 2);
                    msg.WriteInt32(amount != null ? Convert.ToInt32(amount) : 0);
                }
            }
            // This sends to the player's own client only; FinishMatch skips players without one.
            EndMessage(player.OwnerClient, msg, QoSChannel.Reliable);
        }

        #endregion
    }
}
