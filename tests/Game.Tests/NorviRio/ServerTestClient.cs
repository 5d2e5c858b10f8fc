/*
 * Connects to the room server as a game client, builds a client-side NorviRioCore once a room is
 * joined, and records the room's replies in public fields that tests poll. The constructor wires
 * the GameClient's callbacks: joining creates Game, spawned game entities are registered with it,
 * and message listeners fill JoinApproved, PlayerID, RoundStats, LoadoutCounts and Chat. Those
 * callbacks fire only while the harness pumps this client's queue, so the fields change during
 * PumpUntil. SelectLoadout, SendInput and the player form of SendChat rely on PlayerID, which only
 * an approved join response sets, so RequestJoin has to be answered first.
 */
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
    /// A game client as ArmajetClientService drives it: a client game made on joining a room, the
    /// spawned entities registered with it, and the room's answers recorded.
    /// </summary>
    internal sealed class ServerTestClient
    {
        public readonly GameClient Client = new GameClient();
        public readonly int UserID;
        public NorviRioCore Game;
        public int RoomID = -1;
        public bool? JoinApproved;
        public JoinGameStatus DenyReason;
        public ushort PlayerID;
        public int RoundStats;
        public bool Failed;
        public List<string> Chat = new List<string>();
        public Dictionary<ushort, int> LoadoutCounts = new Dictionary<ushort, int>();

        private readonly ServerHarness _harness;
        private ushort _inputSequence;

        public ServerTestClient(ServerHarness harness, int userID)
        {
            _harness = harness;
            UserID = userID;
            // The entity table is loaded from the same manifest the harness gives the server, so
            // the entities the server spawns can be built on this side.
            Client.EntityTable.LoadTypes(harness.Manifest);
            Client.DebugLogger = harness.Log;
            Client.OnConnectionFailed += (status, message) => Failed = true;
            Client.OnJoinedRoom += OnJoinedRoom;
            Client.OnEntitySpawned += entity =>
            {
                // Only GameEntity instances go into the client game, where FindPlayerByID and
                // Player can find them.
                if (entity is GameEntity) { Game.Register((GameEntity)entity); }
            };
            Client.AddMessageListener((ushort)ArmajetNetworkMessages.MsgJoinResponse, reader =>
            {
                // The response holds a bool, then either the player's ID when approved or a
                // JoinGameStatus byte when denied.
                JoinApproved = reader.ReadBool();
                if (JoinApproved.Value) { PlayerID = reader.ReadUInt16(); }
                else { DenyReason = (JoinGameStatus)reader.ReadByte(); }
            });
            Client.AddMessageListener((ushort)ArmajetNetworkMessages.MsgRoundStats, reader => RoundStats++);
            Client.AddMessageListener((ushort)ArmajetNetworkMessages.MsgLoadout, reader =>
            {
                int players = reader.ReadUInt16();
                for (int i = 0; i < players; i++)
                {
                    ushort playerID = reader.ReadUInt16();
                    int count = reader.ReadVarInt16();
                    // Each loadout carries two Int32 values that are read and discarded to reach
                    // the next player; for example, a count of 3 skips six ints, and only the
                    // count is kept.
                    for (int j = 0; j < count * 2; j++) { reader.ReadInt32(); }
                    LoadoutCounts[playerID] = count;
                }
            });
            Client.AddMessageListener((ushort)ArmajetNetworkMessages.MsgPlayerChat, reader =>
            {
                // The flag and ID ahead of the text follow the layout SendChat writes; only the
                // text is recorded.
                reader.ReadBool();
                reader.ReadUInt16();
                Chat.Add(reader.ReadString());
            });
        }

        /// <summary>
        /// A room counts as joined once OnJoinedRoom has built Game, before any join request.
        /// </summary>
        public bool InRoom { get { return Game != null; } }

        /// <summary>
        /// This client's player as the client sees it, once a snapshot has brought it.
        /// </summary>
        public BasePlayerController Player { get { return Game != null && JoinApproved == true ? Game.FindPlayerByID(PlayerID) : null; } }

        private void OnJoinedRoom(DataReader.ReaderState state, DataReader reader)
        {
            Game = new NorviRioCore(_harness.Data, _harness.Storage, Client, null, _harness.Log, null);
            // The reader is set to the state given to the callback before the room ID, config ID
            // and tickrate are read in that order.
            reader.SetState(state);
            RoomID = reader.ReadInt32();
            Game.LoadConfig(reader.ReadInt32());
            Game.Tickrate = reader.ReadByte();
        }

        public void RequestJoin(GameTeam team = GameTeam.None)
        {
            DataWriter writer = Client.BeginMessage((ushort)ArmajetNetworkMessages.MsgRequestJoin);
            // The requested team is packed into four bits.
            writer.WriteBits((byte)team, 4);
            Client.EndMessage(writer, QoSChannel.Reliable);
        }

        public void SelectLoadout(int index)
        {
            DataWriter writer = Client.BeginMessage((ushort)ArmajetNetworkMessages.MsgSetActiveLoadout);
            writer.WriteUInt16(PlayerID);
            writer.WriteByte((byte)index);
            Client.EndMessage(writer, QoSChannel.Reliable);
        }

        public void SendChat(string text)
        {
            DataWriter writer = Client.BeginMessage((ushort)ArmajetNetworkMessages.MsgPlayerChat);
            // The flag tells the server whether the PlayerID that follows identifies the sender;
            // without an approved join, the user ID is appended after the text instead.
            writer.WriteBool(JoinApproved == true);
            writer.WriteUInt16(PlayerID);
            writer.WriteString(text);
            if (JoinApproved != true) { writer.WriteUInt16((ushort)UserID); }
            Client.EndMessage(writer, QoSChannel.Reliable);
        }

        /// <summary>
        /// One input of this client's character, in the form the character sends it.
        /// </summary>
        public void SendInput(PlayerInputState input)
        {
            DataWriter writer = Client.BeginMessage((ushort)MessageIDs.Input);
            writer.WriteUInt16(PlayerID);
            writer.WriteVarUInt16(0);
            // The sequence is pre-incremented, so the first input carries 1; it wraps to 0 after
            // 65535.
            writer.WriteUInt16(++_inputSequence);
            input.Serialize(writer);
            // Inputs go unreliably, so tests resend them on each pump until the server reacts.
            Client.EndMessage(writer, QoSChannel.Unreliable);
        }
    }
}
