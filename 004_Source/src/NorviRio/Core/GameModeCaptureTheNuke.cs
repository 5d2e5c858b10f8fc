/*
 * Runs a team mode built around a single bomb that spawns at a random tagged anchor, is carried by
 * players and is scored by capturing it at capture points. Two references hold the shared state:
 * _bombInstance for the loose pickup and _bombCarrier for whoever holds it. GameTick treats the
 * bomb as gone only when both resolve to null, and spawns a new one once that has lasted
 * BOMB_SPAWN_TIME seconds. The grab, drop and capture message handlers update these references,
 * and each one broadcasts the event to clients with the player's ID. OnStart has to run first to
 * collect the spawn anchors and, on the server, create the capture point entities that OnDestroy
 * later removes.
 */
using NorviRio.Data;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using System;
using System.Collections.Generic;

namespace NorviRio.Core
{
    /// <summary>
    /// A CaptureTheFlag-like mode where players need to capture the nuke (bomb) to score.
    /// </summary>
    public class GameModeCaptureTheNuke : GameModeTeamBase<GameModeCaptureTheNuke, GameModeNetState>, IMessageHandler<DropBombMessage>, IMessageHandler<PlayerGrabbedBombMessage>, IMessageHandler<PlayerCapturedBombMessage>
    {
        public GameModeCaptureTheNuke()
        {
        }

        /// <summary>
        /// Seconds of network time that must pass with neither a loose bomb nor a carrier before
        /// GameTick spawns a new bomb, measured from _timeLastHadBomb.
        /// </summary>
        public const float BOMB_SPAWN_TIME = 10.0f;

        /// <summary>
        /// Passed to SetResetTime on every bomb pickup created by a drop.
        /// </summary>
        public const float BOMB_DESTROY_TIME = 5.0f;

        /// <summary>
        /// Anchors tagged "BombSpawn", collected in OnStart in every context; SpawnBomb picks one
        /// of them at random.
        /// </summary>
        List<SceneAnchor> _bombSpawns = new List<SceneAnchor>();
        /// <summary>
        /// Filled only on the server; each anchor yields one capture point entity, in the same
        /// order, in _bombCapturePoints.
        /// </summary>
        List<BombCaptureAnchor> _bombCaptureAnchors = new List<BombCaptureAnchor>();
        List<BombCapturePointEntity> _bombCapturePoints = new List<BombCapturePointEntity>();
        /// <summary>
        /// The bomb pickup currently in the world, replaced whenever SpawnBomb or a drop creates a
        /// new pickup. Assigning a new empty reference is how the handlers clear this and
        /// _bombCarrier.
        /// </summary>
        GameEntityReference<BombPickup> _bombInstance = new GameEntityReference<BombPickup>();
        GameEntityReference<CharacterEntity> _bombCarrier = new GameEntityReference<CharacterEntity>();
        /// <summary>
        /// Network time of the last tick that had a bomb or carrier, or of entering Progress; the
        /// respawn delay counts from here.
        /// </summary>
        double _timeLastHadBomb;
        public override bool OvertimeIsSuddenDeath => true;

        public void ReceiveMessage(PlayerCapturedBombMessage message)
        {
            // Clearing the carrier lets GameTick see no bomb, as long as no loose pickup exists.
            // The next bomb then appears BOMB_SPAWN_TIME after the last tick that still had a
            // carrier: last seen at t=100.0, respawn on the first tick after t=110.0.
            _bombCarrier = new GameEntityReference<CharacterEntity>();
            AddScore(message.Character.Owner.Team);

            // tell all of the CapturePoints to switch to the capturing player's team
            if (message.CapturePoint.Team == GameTeam.All)
            {
                // Anything other than Team1 maps the others to Team1. If Team1 captures at a
                // neutral point, that point becomes Team1 and every other point becomes Team2.
                // Points that already belong to a team skip this reassignment.
                var teamCap = message.Character.Owner.Team;
                var teamOther = teamCap == GameTeam.Team1 ? GameTeam.Team2 : GameTeam.Team1;
                for (int i = 0; i < _bombCapturePoints.Count; i++)
                {
                    if (_bombCapturePoints[i] == message.CapturePoint)
                    {
                        _bombCapturePoints[i].Team = teamCap;
                    }
                    else
                    {
                        _bombCapturePoints[i].Team = teamOther;
                    }
                }
            }

            // Clients learn of the capture through a reliable ordered message that carries the
            // capturing player's ID as a UInt16.
            var capSoundMessage = Engine.ServerContext.BeginMessage(MessageTypes.OnBombCaptured);
            capSoundMessage.WriteUInt16(message.Character.Owner.PlayerID);
            Engine.ServerContext.EndMessage(capSoundMessage, QoSChannel.ReliableOrdered);
        }

        /// <summary>
        /// A drop creates a fresh pickup rather than reusing an old entity. When DropFromPawn is
        /// null, the position keeps whatever Instantiate gave it, while the velocity still comes
        /// from the message.
        /// </summary>
        public void ReceiveMessage(DropBombMessage message)
        {
            BombPickup bombPickup = GameInstance.Instantiate<BombPickup>("NeutralBombPickup");
            if (message.DropFromPawn != null)
                bombPickup.Position = message.DropFromPawn.Position;
            bombPickup.Velocity = message.Velocity;
            bombPickup.Sleeping = false;
            bombPickup.SetResetTime(BOMB_DESTROY_TIME);
            bombPickup.Duration = 0f;
            bombPickup.SetHolder(message.DropFromPawn);
            Engine.ServerContext.Spawn(bombPickup);

            // The new pickup becomes the bomb instance and the carrier is cleared, so GameTick
            // still counts the bomb as present and keeps resetting _timeLastHadBomb.
            _bombCarrier = new GameEntityReference<CharacterEntity>();
            _bombInstance = new GameEntityReference<BombPickup>(bombPickup);

            // broadcast that the bomb was dropped
            if (message.DropFromPawn != null)
            {

                // Sent only when a pawn is known, because the message needs the owner's player ID.
                DataWriter dropSoundMessage = Engine.ServerContext.BeginMessage(MessageTypes.OnBombDropped);
                dropSoundMessage.WriteUInt16(message.DropFromPawn.Owner.PlayerID);
                Engine.ServerContext.EndMessage(dropSoundMessage, QoSChannel.ReliableOrdered);
            }

        }
        public void ReceiveMessage(PlayerGrabbedBombMessage message)
        {
            // Only the carrier is recorded; _bombInstance is left unchanged here.
            _bombCarrier = new GameEntityReference<CharacterEntity>(message.Character);


            DataWriter grabSoundMessage = Engine.ServerContext.BeginMessage(MessageTypes.OnBombGrabbed);
            grabSoundMessage.WriteUInt16(message.Character.Owner.PlayerID);
            Engine.ServerContext.EndMessage(grabSoundMessage, QoSChannel.ReliableOrdered);
        }
        public override void OnStart()
        {
            base.OnStart();
            
            // The lists are cleared before being filled so that a repeated OnStart does not
            // duplicate anchors or capture points.
            _bombSpawns.Clear();
            GameInstance.GameArena.FindAnchorsWithTag("BombSpawn", _bombSpawns);
            if (_bombSpawns.Count == 0)
            {
                // The mode keeps running with no bomb spawns, and SpawnBomb then returns without
                // spawning anything.
                Logger.LogError("Map has no bomb spawns!");
            }

            if (Context == GameContext.Server)
            {
                _bombCaptureAnchors.Clear();
                GameInstance.GameArena.FindAnchorsOfType<BombCaptureAnchor>(_bombCaptureAnchors);
                _bombCapturePoints.Clear();
                for(int i = 0; i < _bombCaptureAnchors.Count; i++)
                {
                    // One capture point per anchor, placed at the anchor's position and networked
                    // through Spawn.
                    var point = GameInstance.Instantiate<BombCapturePointEntity>("BombCapturePoint");
                    point.Position = _bombCaptureAnchors[i].Position;
                    _bombCapturePoints.Add(point);
                    Engine.ServerContext.Spawn(point);
                }
            }
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (Context == GameContext.Server)
            {
                for (int i = 0; i < _bombCapturePoints.Count; i++)
                {
                    // Each point is despawned from the network before being destroyed, and the
                    // list is emptied afterwards so a later OnStart starts fresh.
                    Engine.ServerContext.Despawn(_bombCapturePoints[i]);
                    _bombCapturePoints[i].Destroy();
                }
                _bombCapturePoints.Clear();
            }
        }
        protected override void OnStateChanged(GameState newState)
        {
            base.OnStateChanged(newState);
            if (newState == GameState.Progress)
            {
                //reset the spawn timer whenever the mode is starting to be played
                _timeLastHadBomb = Engine.NetworkTime;
            }
            //despawn any bomb that might be on the map when the game is over
            if (!newState.IsInProgress())
            {
                // Leaving the in-progress states removes only a loose bomb; _bombCarrier is left
                // unchanged.
                BombPickup bomb = _bombInstance.Get();
                if (bomb != null)
                {
                    Engine.ServerContext.Despawn(bomb);
                    bomb.Destroy();
                }
            }
        }
        public override void GameTick(float dt)
        {
            base.GameTick(dt);
            // The bomb counts as absent only when neither a loose pickup nor a carrier resolves.
            bool noBomb = _bombInstance.Get() == null && _bombCarrier.Get() == null;

            if (noBomb)
            {
                if (Engine.NetworkTime > _timeLastHadBomb + BOMB_SPAWN_TIME)
                {
                    SpawnBomb();
                }
            }
            else
            {
                // While the bomb exists, the timestamp keeps moving forward, so the spawn delay
                // always counts from the last moment a bomb existed.
                _timeLastHadBomb = Engine.NetworkTime;
            }
        }
        void SpawnBomb()
        {
            if (_bombSpawns.Count == 0)
            {
                return;
            }
            Logger.Log("Spawning bomb");
            // The anchor index comes from the game's shared RNG.
            var index = GameInstance.RNG.Next(0, _bombSpawns.Count);
            var spawn = _bombSpawns[index];
            BombPickup bombPickup = GameInstance.Instantiate<BombPickup>("NeutralBombPickup");
            bombPickup.Position = spawn.Position;
            Engine.ServerContext.Spawn(bombPickup);
            // Storing the reference makes the next GameTick see a bomb and stop the respawn
            // countdown.
            _bombInstance = new GameEntityReference<BombPickup>(bombPickup);
        }
    }
}
