using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Neon.Core.IO;
using Neon.Core.Server;
using Neon.Debug;
using NorviRio.Core;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;

namespace Game.Tests.NorviRio
{
    /// <summary>
    /// A NorviRioCore server game on the shipped map and entity manifest, with the test static
    /// data, in a MatchRoom with one connected client. Ticks run at the game's 30 Hz step.
    /// </summary>
    internal sealed class MatchHarness
    {
        // The playlist that NeonService.ConnectToFTUELoopback starts the tutorial with.
        public const int TrainingPlaylistID = 7;
        public const int QuickPlayPlaylistID = 1;
        public const int MapID = 2;
        public const int RifleID = 1;
        public const int LauncherID = 2;

        public readonly GameServer Server;
        public readonly MatchRoom Room;
        public readonly DataService Data;
        public readonly NorviRioCore Game;
        public readonly MatchClient Client;

        public MatchHarness(int modeID, int playlistID = QuickPlayPlaylistID, string staticDataFile = "tests/Game.Tests/NorviRio/Data/MatchStaticData.json")
        {
            string root = FindRoot();
            ConsoleLogger logger = new ConsoleLogger();

            Server = new GameServer(8, "127.0.0.1", 0, 1UL, new byte[32]);
            Server.EntityTable.LoadTypes(File.ReadAllText(Path.Combine(root, "004_Source/src/NorviRio/Resources/Neon/EntityManifest.json")));
            Room = new MatchRoom(Server);
            Room.DebugLogger = logger;

            Data = new DataService(logger);
            Data.Configure(JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(Path.Combine(root, staticDataFile))));

            string resources = Path.Combine(root, "004_Source/src/NorviRio/Resources");
            Game = new NorviRioCore(Data, new StorageService(resources, resources), Room, logger, null);
            Game.AvailableBots = new List<BotData>(Data.Bots);
            Game.Bots = new List<BotPlayerController>();
            Game.LoadPlaylist(playlistID);
            Game.LoadMap(MapID);
            Game.InitGameMode(Data.GetGameMode(modeID));
            Game.InitMapVoting();

            Client = new MatchClient(1);
            Room.AddClient(Client);
        }

        public IGameMode Mode { get { return Game.GameMode; } }

        /// <summary>
        /// Adds a bot with a rifle in both loadout slots and the super speed perk, as the room does
        /// for a bot slot.
        /// </summary>
        public BotPlayerController AddBot(GameTeam team = GameTeam.None)
        {
            BotData source = Game.AvailableBots[0];
            Game.AvailableBots.RemoveAt(0);
            BotPlayerController template = Game.Engine.EntityTable.FindByName<BotPlayerController>("BotController");
            BotPlayerController bot = Game.CreatePlayer(template, source.Name, 0, 0, 0, source.UserID, team);
            bot.SourceBot = source;
            bot.Loadouts.Add(new LoadoutInfo(Data.GetWeapon(RifleID), Data.GetWeapon(RifleID)));
            bot.EquippedPerk = Data.GetPerk((int)PerkType.SuperSpeed);
            Game.Bots.Add(bot);
            Game.Spawn(bot);
            return bot;
        }

        /// <summary>
        /// Adds a player owned by the test client, with the rifle and launcher loadout, as the room
        /// does when a client joins.
        /// </summary>
        public BasePlayerController AddHuman(GameTeam team = GameTeam.None)
        {
            BasePlayerController template = Game.Engine.EntityTable.FindByName<BasePlayerController>("PlayerController");
            BasePlayerController human = Game.CreatePlayer(template, "Human", 0, 0, 0, 100, team, Client);
            human.Loadouts.Add(new LoadoutInfo(Data.GetWeapon(RifleID), Data.GetWeapon(LauncherID)));
            human.EquippedPerk = Data.GetPerk((int)PerkType.SuperSpeed);
            Game.Spawn(human);
            return human;
        }

        /// <summary>
        /// Picks the human's first loadout and spawns its character, as the room does when the
        /// client chooses a loadout.
        /// </summary>
        public CharacterEntity SpawnHuman(BasePlayerController human)
        {
            human.SelectLoadout(0);
            Game.RespawnAll();
            return (CharacterEntity)human.ControlledEntity;
        }

        /// <summary>
        /// Runs until the mode is in Progress.
        /// </summary>
        public void StartProgress()
        {
            Game.EnableLoadTesting = true;
            if (!RunUntil(() => Mode.State == GameState.Progress, 30f))
            {
                throw new InvalidOperationException("The match did not reach Progress but stayed in " + Mode.State);
            }
        }

        /// <summary>
        /// Deals the killer's rifle damage to the victim, enough to kill it.
        /// </summary>
        public void Kill(CharacterEntity victim, BasePlayerController killer)
        {
            victim.ReceiveMessage(new DamageMessage(victim.Health + 100, 0f, false, killer, null, Data.GetWeapon(RifleID), Vector2D.Zero));
        }

        /// <summary>
        /// Sends one input of the human's client to the server, in the form its character sends it.
        /// </summary>
        public void SendInput(BasePlayerController human, ushort sequence, PlayerInputState input)
        {
            DataWriter writer = DataWriter.Get();
            writer.WriteUInt16(human.PlayerID);
            writer.WriteVarUInt16(0);
            writer.WriteUInt16(sequence);
            input.Serialize(writer);
            writer.Flush();
            ByteBuffer buffer = writer.BaseWriter.InternalBuffer;
            byte[] bytes = new byte[buffer.Length];
            Array.Copy(buffer.InternalBuffer, bytes, buffer.Length);
            writer.Dispose();
            Room.HandleMessage(Client, (ushort)GameMessageType.ClientInput, DataReader.Get(bytes, bytes.Length));
        }

        /// <summary>
        /// Runs the game for the given number of seconds of game time.
        /// </summary>
        public void Run(float seconds)
        {
            int ticks = (int)Math.Ceiling(seconds / Game.Timestep);
            for (int i = 0; i < ticks; i++)
            {
                Game.Tick(Game.Timestep);
            }
        }

        /// <summary>
        /// Ticks until the condition holds or the game time runs out; true if it held.
        /// </summary>
        public bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            int ticks = (int)Math.Ceiling(maxSeconds / Game.Timestep);
            for (int i = 0; i < ticks; i++)
            {
                if (condition()) { return true; }
                Game.Tick(Game.Timestep);
            }
            return condition();
        }

        internal static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            if (dir == null) { throw new DirectoryNotFoundException("Game.csproj not found above " + AppContext.BaseDirectory); }
            return dir.FullName;
        }
    }
}
