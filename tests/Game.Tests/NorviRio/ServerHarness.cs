using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Neon.Core;
using Neon.Core.Client;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using NetcodeIO.NET;
using NetcodeIO.NET.Utils.IO;
using NorviRio.Core;
using NorviRio.Server;
using Source.Core.StorageServices;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using SYBEVAN.Dispatching;

namespace Game.Tests.NorviRio
{
    /// <summary>
    /// An offline ArmajetServer on 127.0.0.1 with the test static data, the shipped map and entity
    /// manifest, and the clients that connect to it the way the game's client does.
    /// </summary>
    internal sealed class ServerHarness : IDisposable
    {
        public const ulong ProtocolID = 0x4E52UL;

        public readonly byte[] Key = new byte[32];
        public readonly DataService Data;
        public readonly StorageService Storage;
        public readonly CallbackDispatcher Dispatcher = new CallbackDispatcher();
        public readonly Foundation.RecordingLog Log = new Foundation.RecordingLog();
        public readonly string Manifest;
        public readonly string StaticDataFile;
        public ArmajetServer Server;

        /// <summary>
        /// Whether PumpUntil runs the dispatcher, the main loop's work such as scaling rooms.
        /// </summary>
        public bool RunDispatcher = true;

        private readonly List<ServerTestClient> _clients = new List<ServerTestClient>();

        public ServerHarness()
        {
            RandomNumberGenerator.Fill(Key);
            string root = FindRoot();
            Manifest = File.ReadAllText(Path.Combine(root, "004_Source/src/NorviRio/Resources/Neon/EntityManifest.json"));
            StaticDataFile = Path.Combine(root, "tests/Game.Tests/NorviRio/Data/MatchStaticData.json");
            StaticData staticData = JsonConvert.DeserializeObject<StaticData>(File.ReadAllText(StaticDataFile));
            // Custom rooms take their config and limits from playlist 3, which the test data lacks.
            staticData.Playlists.Add(new Playlist { ID = 3, Name = "Custom", Key = "custom", GameModeList = "1", ConfigID = 1, MinPlayers = 1, MaxPlayers = 8, MaxSpectators = 2 });
            Data = new DataService(Log);
            Data.Configure(staticData);
            string resources = Path.Combine(root, "004_Source/src/NorviRio/Resources");
            Storage = new StorageService(resources, resources);
        }

        /// <summary>
        /// Builds the server as the loopback service does: offline, on 127.0.0.1, port 0.
        /// </summary>
        public ArmajetServer Create(int maxConnections, IAPIService api = null, bool offline = true)
        {
            Server = new ArmajetServer(maxConnections, 30, api, Data, offline, "NA", 1, Manifest, ProtocolID, Key,
                "127.0.0.1", string.Empty, 0, 0, null, null, 0, Storage, Dispatcher, Log, null, null);
            return Server;
        }

        public ArmajetRoom Room(int index = 0)
        {
            return (ArmajetRoom)Server.Server.Rooms[index];
        }

        /// <summary>
        /// A client whose connect token carries the user data the loopback service writes.
        /// </summary>
        public ServerTestClient Connect(int userID, int roomID = NorviRioCore.AnyRoomID, string userToken = "", byte[] customGame = null)
        {
            byte[] userData = new byte[256];
            using (var writer = ByteArrayReaderWriter.Get(userData))
            {
                byte[] tokenBytes = Encoding.UTF8.GetBytes(userToken);
                writer.Write(userID);
                writer.Write(tokenBytes.Length);
                writer.Write(tokenBytes);
                writer.Write((ushort)0);
                writer.Write(roomID);
                // A custom room's mode, map, player count, private and spectator flags.
                if (customGame != null)
                {
                    writer.Write(customGame);
                }
            }
            var endpoints = new[] { new IPEndPoint(IPAddress.Loopback, Server.Server.Port) };
            byte[] token = new TokenFactory(ProtocolID, Key).GenerateConnectToken(endpoints, 30, 5, (ulong)userID, (ulong)userID, userData);

            var client = new ServerTestClient(this, userID);
            _clients.Add(client);
            client.Client.Connect(token);
            return client;
        }

        /// <summary>
        /// Runs the dispatcher and every client until done() holds; false after the timeout.
        /// </summary>
        public bool PumpUntil(Func<bool> done, int timeoutMs = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (RunDispatcher) { Dispatcher.Update(); }
                for (int i = 0; i < _clients.Count; i++)
                {
                    _clients[i].Client.PumpMessageQueue();
                }
                if (done()) { return true; }
                Thread.Sleep(5);
            }
            return false;
        }

        public void Dispose()
        {
            for (int i = 0; i < _clients.Count; i++)
            {
                _clients[i].Client.Disconnect();
            }
            if (Server != null)
            {
                for (int i = Server.Server.Rooms.Count - 1; i >= 0; i--)
                {
                    Server.Server.RemoveRoom(Server.Server.Rooms[i]);
                }
                Server.Stop();
            }
        }

        private static string FindRoot()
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
