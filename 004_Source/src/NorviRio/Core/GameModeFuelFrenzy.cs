/*
 * Runs a team mode where fuel cells drop from one spawner anchor on a timer, and a team's score
 * tracks the cells it holds: a grab adds one and a drop subtracts the dropped count. Reaching
 * GoalLimit with a lead does not end the match, because IsGoalReached is always false. Instead,
 * ProgressTick moves to Overtime with a 17-second timer; OvertimeTick restarts that timer when the
 * lead changes and returns to Progress on a tie or when both teams fall below the limit.
 * _numFuelCellsSpawned goes up per spawn and down per despawn message, so timed spawning stops
 * while 25 cells are counted. On the server, OnStart creates the spawner entity, and
 * OnStateChanged resets the counter at Starting and drops the opening cells.
 */
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.IO;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorviRio.Core
{
    /// <summary>
    /// Specific game mode behaviour for the Fuel Frenzy game mode.
    /// </summary>
    public class GameModeFuelFrenzy : GameModeTeamBase<GameModeFuelFrenzy, Data.GameModeNetState>, IMessageHandler<PlayerGrabbedFuelCellMsg>,
                                                                                                   IMessageHandler<PlayerDroppedFuelCellMsg>,
                                                                                                   IMessageHandler<FuelCellDespawnedMsg>
    {
        public GameModeFuelFrenzy() : base()
        {
        }

        /// <summary>
        /// Seconds between timed spawns; also added to the current time in the SetFuelSpawnTime
        /// broadcast.
        /// </summary>
        public const float FuelCellSpawnInterval = 8.0f;
        /// <summary>
        /// Cap on _numFuelCellsSpawned; TickSpawnFuelCells stops spawning at this count.
        /// </summary>
        private const int NumTotalFuelCells = 25;
        private const float OvertimeDuration = 17; // seconds
        private const int CellSpawnCountStart = 2; // how many cells to spawn when the match/overtime starts
        /// <summary>
        /// A dropped cell's horizontal speed is random within plus or minus this value, and its
        /// vertical speed is PickupSpawnForceY.
        /// </summary>
        private const float PickupSpawnForceX = 2f;
        private const float PickupSpawnForceY = 10f;
        private const string FuelCellPickupName = "FuelCellPickup";

        /// <summary>
        /// First anchor tagged "FuelSpawn"; when it is null, cells drop at Vector2D.Zero.
        /// </summary>
        private SceneAnchor _fuelSpawner;
        /// <summary>
        /// Server-only spawner instance placed at the anchor and removed in OnDestroy.
        /// </summary>
        private FuelCellSpawnerEntity _fuelSpawnerEntity;
        /// <summary>
        /// Live cell count: +1 in SpawnFuelCell, -1 per FuelCellDespawnedMsg, reset to 0 on
        /// entering Starting.
        /// </summary>
        private int _numFuelCellsSpawned;
        private double _timeLastFuelSpawned;
        /// <summary>
        /// Lets the opening cells drop only when Progress follows Starting directly, not when
        /// Progress resumes from Overtime.
        /// </summary>
        private GameState _prevState;
        /// <summary>
        /// The team that led when Overtime last began or restarted; OvertimeTick compares the
        /// current leader against it.
        /// </summary>
        private GameTeam _winningTeam;
        
        [JsonIgnore]
        public override bool SilentOvertime => true;
        [JsonIgnore]
        public override bool HasTeamCountdown => true;
        [JsonIgnore]
        public override int CountdownDuration => 15;


        public void ReceiveMessage(PlayerGrabbedFuelCellMsg msg)
        {
            // Messages naming any team other than Team1 or Team2 change no score.
            if (msg.Team == GameTeam.Team1)
            {
                Team1Score++;
            }
            else if (msg.Team == GameTeam.Team2)
            {
                Team2Score++;
            }
        }

        public void ReceiveMessage(PlayerDroppedFuelCellMsg msg)
        {
            if (msg.Team == GameTeam.Team1)
            {
                // Subtracts the whole count at once: a Team1 carrier dropping 3 cells lowers
                // Team1Score by 3.
                Team1Score -= msg.Count;
            }
            else if (msg.Team == GameTeam.Team2)
            {
                Team2Score -= msg.Count;
            }
        }

        public void ReceiveMessage(FuelCellDespawnedMsg msg)
        {
            // Frees a slot under NumTotalFuelCells so TickSpawnFuelCells can spawn again.
            _numFuelCellsSpawned--;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Reset in every context; the spawner is set up only on the server, and only the first
            // tagged anchor is used when there are several.
            _prevState = GameState.Idle;
            _winningTeam = GameTeam.None;

            if (Context == GameContext.Server)
            {
                List<SceneAnchor> fuelSpawners = new List<SceneAnchor>();
                GameInstance.GameArena.FindAnchorsWithTag("FuelSpawn", fuelSpawners);
                if (fuelSpawners.Count == 0)
                {
                    Logger.LogError("No fuel spawners found on map!");
                    _fuelSpawner = null;
                }
                else
                {
                    _fuelSpawner = fuelSpawners[0];

                    // The entity found by name serves as a template that Instantiate copies.
                    var fuelSpawnerEntity = Engine.EntityTable.FindByName<FuelCellSpawnerEntity>(
                        "FuelCellSpawner");

                    // The spawner is copied from the template found by name; it is not networked
                    // until its position is set and Spawn is called.
                    _fuelSpawnerEntity = GameInstance.Instantiate(fuelSpawnerEntity);
                    _fuelSpawnerEntity.Position = _fuelSpawner.Position;
                    Engine.ServerContext.Spawn(_fuelSpawnerEntity);
                }
            }
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (Context == GameContext.Server)
            {
                if (_fuelSpawnerEntity != null)
                {
                    // Despawned before destruction and then nulled, so a second OnDestroy skips
                    // this block.
                    Engine.ServerContext.Despawn(_fuelSpawnerEntity);
                    _fuelSpawnerEntity.Destroy();
                    _fuelSpawnerEntity = null;
                }
            }
        }

        public override bool FilterSpawnPoint(BasePlayerController player, PlayerSpawnAnchor spawnAnchor)
        {
            // Players may spawn only at anchors of their own team that also pass the base filter.
            return base.FilterSpawnPoint(player, spawnAnchor) && player.Team == spawnAnchor.Team;
        }

        protected override void OnStateChanged(GameState newState)
        {
            base.OnStateChanged(newState);

            if (newState == GameState.Starting)
            {
                // Counter and timer reset here so a new match starts with no cells counted and a
                // fresh spawn delay.
                _numFuelCellsSpawned = 0;
                _timeLastFuelSpawned = Engine.NetworkTime;
            }
            else if (newState == GameState.Progress && _prevState == GameState.Starting)
            {
                // Drops the opening cells at once, then resets the timer so the next timed cell
                // comes FuelCellSpawnInterval seconds later.
                for (int i = 0; i < CellSpawnCountStart; i++)
                {
                    SpawnFuelCell();
                }
                _timeLastFuelSpawned = Engine.NetworkTime; // reset spawn timer
            }

            // Updated last so the Progress check above still sees the state that came before.
            _prevState = newState;
        }

        public override void OnServerUpdate(float dt)
        {
            // The per-state tick runs before base.OnServerUpdate in the same update.
            if (State == GameState.Progress)
            {
                ProgressTick(dt);
            }
            else if (State == GameState.Overtime)
            {
                OvertimeTick(dt);
            }

            base.OnServerUpdate(dt);
        }

        public override bool IsGoalReached()
        {
            return false; // goal is not reached here because this mode enters overtime when a team reaches the score limit
        }

        private void ProgressTick(float dt)
        {
            TickSpawnFuelCells();

            // Equal scores never start Overtime, even at the limit. With GoalLimit 10, a 10 to 8
            // score sets Team1 as _winningTeam, and Overtime ends 17 seconds later.
            if (Team1Score != Team2Score)
            {
                if (Team1Score >= ModeInfo.GoalLimit || Team2Score >= ModeInfo.GoalLimit)
                {
                    _winningTeam = Team1Score > Team2Score ? GameTeam.Team1 : GameTeam.Team2;

                    _gameTimer = Engine.NetworkTime + OvertimeDuration; // reset timer to count down overtime duration
                    _timePhaseStarted = Engine.NetworkTime;
                    NotifyGameStateChange(GameState.Overtime);
                }
            }
        }

        private void OvertimeTick(float dt)
        {
            TickSpawnFuelCells();

            // if somehow both teams tie their own scores, or go back below the score limit, resume regular progress
            if (Team1Score == Team2Score || (Team1Score < ModeInfo.GoalLimit && Team2Score < ModeInfo.GoalLimit))
            {
                // Returning to Progress restarts the full regular time limit instead of resuming
                // the old clock; TimeLimit 5 gives 300 seconds from now.
                _gameTimer = Engine.NetworkTime + ModeInfo.TimeLimit * 60f; // 60s per minute
                _timePhaseStarted = Engine.NetworkTime;
                NotifyGameStateChange(GameState.Progress);
            }
            else
            {
                // if the NEW winning team is now different than before, reset the overtime timer
                // because in FFS mode, the team that scores the most during overtime wins the game
                var curWinningTeam = Team1Score > Team2Score ? GameTeam.Team1 : GameTeam.Team2;
                // If Overtime began with Team1 ahead 12 to 10 and Team2 then leads 13 to 12, Team2
                // becomes _winningTeam and gets a fresh 17 seconds.
                if (curWinningTeam != _winningTeam)
                {
                    _winningTeam = curWinningTeam;
                    _gameTimer = Engine.NetworkTime + OvertimeDuration; // reset timer
                    _timePhaseStarted = Engine.NetworkTime;
                }
            }
        }

        protected override bool FilterSpawnAnchor(ItemSpawnAnchor spawnAnchor)
        {
            // Item anchors for Invisibility and DoubleDamage are excluded, and every other item
            // type is allowed.
            switch (spawnAnchor.ItemType)
            {
                case SpawnItemType.Invisibility:
                case SpawnItemType.DoubleDamage:
                    return false;
                default:
                    return true;
            }
        }

        private void TickSpawnFuelCells()
        {
            // At most one cell per call, and only while under the cap and after the interval has
            // passed since the last spawn.
            if (_numFuelCellsSpawned < NumTotalFuelCells && Engine.NetworkTime > _timeLastFuelSpawned + FuelCellSpawnInterval)
            {
                SpawnFuelCell();
            }
        }

        private void SpawnFuelCell()
        {
            // The count and timestamp advance even when there is no spawner anchor, since the cell
            // then drops at the origin.
            _numFuelCellsSpawned++;
            _timeLastFuelSpawned = Engine.NetworkTime;
            if (_fuelSpawner != null)
            {
                DropPickup(FuelCellPickupName, _fuelSpawner.Position);
            }
            else
            {
                DropPickup(FuelCellPickupName, Vector2D.Zero);
            }

            // No need to signal the next fuel spawns time if none are left.
            if (_numFuelCellsSpawned < NumTotalFuelCells)
            {
                // Sends the next spawn time as an absolute network time: a spawn at t=50 sends 58.
                var nextFuelSpawnMsg = Engine.ServerContext.BeginMessage(MessageTypes.SetFuelSpawnTime);
                nextFuelSpawnMsg.WriteDouble(Engine.NetworkTime + FuelCellSpawnInterval);
                Engine.ServerContext.EndMessage(nextFuelSpawnMsg, QoSChannel.ReliableOrdered);
            }
        }

        private void DropPickup(string name, Vector2D position)
        {
            var fuelCell = GameInstance.Instantiate<PickupBase>(name);
            fuelCell.Position = position;
            // NextDouble()*2-1 maps the random value to a signed range, which is then scaled by
            // PickupSpawnForceX; 0.75 gives (1.5-1)*2 = 1.0 to the side, with 10 upward.
            fuelCell.Velocity = new Vector2D(((float)GameInstance.RNG.NextDouble()*2 - 1) * PickupSpawnForceX, PickupSpawnForceY);
            fuelCell.Sleeping = false;
            fuelCell.DespawnTime = -1d;
            fuelCell.WasDropped = false;
            Engine.ServerContext.Spawn(fuelCell);
        }
    }
}
