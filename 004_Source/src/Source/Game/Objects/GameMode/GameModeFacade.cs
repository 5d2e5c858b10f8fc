/*
 * Turns snapshots of the networked game mode entity into client signals. SetEntity stores the
 * entity. For each snapshot, OnPreSnapshotReceived keeps the previous net state and reports host
 * changes, then OnSnapshotReceived compares the entity's current values with that state and fires
 * a signal for each field that differs, or for every field on the first snapshot. Initialize and
 * Dispose hook up PostGameTick, which pushes the game timer each tick.
 */
using System;
using NorviRio.Core;
using NorviRio.Data;
using NeonUnityClient;
using Source.Core.ArmajetClientService;
using Source.Core.WebServices.Data;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Logging;

namespace Source.Game.Objects.GameMode
{
    public class GameModeFacade : IEntityFacade, IInitialize, IDisposable
    {
        [Inject] private ISBMLog Logger { get; set; }

        [Inject] private GameStateChangedSignal GameStateChangedSignal { get; set; }
        [Inject] private RoundChangedSignal RoundChangedSignal { get; set; }
        [Inject] private TeamScoreChangedSignal TeamScoreChangedSignal { get; set; }
        [Inject] private GameTimerChangedSignal GameTimerChangedSignal { get; set; }
        [Inject] private GameModeChangedSignal GameModeChangedSignal { get; set; }
        [Inject] private MapChangedSignal MapChangedSignal { get; set; }
        [Inject] private CustomGameHostChangedSignal CustomGameHostChangedSignal { get; set; }
        [Inject] private PostGameTickSignal PostGameTickSignal { get; set; }
        
        private IGameMode _mode;
        
        /// <summary>
        /// Idle is reported until an entity is set; the score properties read _mode directly and
        /// need SetEntity first.
        /// </summary>
        public GameState CurrentState => _mode != null ? _mode.State : GameState.Idle;
        public int TeamOneScore => _mode.Team1Score;
        public int TeamTwoScore => _mode.Team2Score;

        private int _currentMapID;
        private GameModeNetState _previousNetState;

        public int MapID => _currentMapID;
        
        public void Initialize()
        {
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event += PostGameTick;
            }
        }

        public void Dispose()
        {
            if (PostGameTickSignal != null)
            {
                PostGameTickSignal.Event -= PostGameTick;
            }
        }

        private void PostGameTick(float dt)
        {
            if (_mode != null)
            {
                GameTimerChangedSignal.Fire(_mode.GameTimer);
            }
        }

        public virtual void OnEntityDespawned()
        {
        }

        /// <summary>
        /// On spawn, team scores are pushed only for team-based modes, while OnSnapshotReceived
        /// fires them on change without that check.
        /// </summary>
        public virtual void OnEntitySpawned()
        {
            if (_mode.IsTeamBased)
            {
                TeamScoreChangedSignal.Fire(GameTeam.Team1, _mode.Team1Score);
                TeamScoreChangedSignal.Fire(GameTeam.Team2, _mode.Team2Score);
            }
        }

        public void OnPreSnapshotReceived(Neon.Core.IO.ISerializable prevState, Neon.Core.IO.ISerializable newState)
        {
            // Both casts give null for other types; the new state is dereferenced and must be a
            // GameModeNetState, while a null previous state counts as a host change.
            _previousNetState = prevState as GameModeNetState;
            var newNetState = newState as GameModeNetState;

            if (_previousNetState == null || _previousNetState.CustomGameHostUserID != newNetState.CustomGameHostUserID)
            {
                CustomGameHostChangedSignal?.Fire(newNetState.CustomGameHostUserID);
            }
        }

        public virtual void OnSnapshotReceived()
        {
            // This needs OnPreSnapshotReceived to have stored the previous state for the same
            // snapshot; with no previous state, every signal below fires once.
            var firstTime = _previousNetState == null;
            
            if (firstTime || (uint) _mode.State != _previousNetState.GamePhase)
            {
                // If the state has changed
                _currentMapID = _mode.MapID;
                // The cached map ID was just refreshed on this state change, including a change
                // into GameOver, before any map signal fires.
                GameStateChangedSignal.Fire(_mode.State);
                
                // HACK: It's important to know that we're not going from game over
                // before checking if the map ID changed.  If we do that, it will
                // trigger a flow that goes back to the UI layers and nullify our instance
                // of the game!
                if (_previousNetState != null)
                {
                    var lastFramePhase = (GameState)_previousNetState.GamePhase;
                    if (lastFramePhase == GameState.GameOver && _mode.State != lastFramePhase)
                    {
                        // Example: while in GameOver the map goes from 5 to 7 and the block below
                        // stays silent; the next snapshot leaves GameOver with 7 on both sides, so
                        // this fires MapChanged(7). A change from 5 to 7 in the same snapshot that
                        // leaves GameOver is fired by the block below instead.
                        if (_mode.MapID == _previousNetState.MapID)
                        {
                            MapChangedSignal.Fire(_mode.MapID);
                        }
                    }
                }
            }
            
            if (firstTime || _mode.Round != _previousNetState.Round)
            {
                RoundChangedSignal.Fire(_mode.Round);
            }

            if (firstTime || _mode.ModeInfo.ID != _previousNetState.GameModeID)
            {
                GameModeChangedSignal.Fire(_mode.ModeInfo.ID);
            }
            
            if (firstTime || _mode.MapID != _previousNetState.MapID)
            {
                // Map changes seen while in GameOver are held back here and delivered by the exit
                // check above.
                if (_mode.State != GameState.GameOver)
                {
                    _currentMapID = _mode.MapID;
                    MapChangedSignal.Fire(_mode.MapID);
                }
            }
            
            if (firstTime || _mode.Team1Score != _previousNetState.Team1Score)
            {
                TeamScoreChangedSignal.Fire(GameTeam.Team1, _mode.Team1Score);
            }

            if (firstTime || _mode.Team2Score != _previousNetState.Team2Score)
            {
                TeamScoreChangedSignal.Fire(GameTeam.Team2, _mode.Team2Score);
            }
        }
        
        public void SetEntity(Neon.Core.Entities.INetworkedEntity entity)
        {
            // This is a direct cast, so an entity that is not an IGameMode throws
            // InvalidCastException; SupportsEntityType is the check for that.
            _mode = (IGameMode) entity;
        }

        public bool SupportsEntityType(Type entityType)
        {
            return typeof(IGameMode).IsAssignableFrom(entityType);
        }
    }
}
