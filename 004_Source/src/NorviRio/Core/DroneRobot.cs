/*
 * Steers a flying robot on the server around the arena's navigation graph. With no target, or once
 * near it, the drone picks a random graph node, preferring nodes ahead of its last heading, and
 * fills _path through Pathfinder. Later updates accelerate it toward the current waypoint, damp
 * its velocity and push it away from obstacles found by a forward sweep. OnStart must run first
 * because it creates the pathfinder, and SimulatePhysics then moves the drone by the resulting
 * velocity.
 */
using NorviRio.Core;
using NorviRio.Core.Pathfinding;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace NorviRio.Core
{
    public class DroneRobot : SentryRobot
    {
        /// <summary>
        /// Seconds the drone may go without line of sight to its current waypoint before it drops
        /// its target; compared against differences of Engine.NetworkTime.
        /// </summary>
        public const float NO_LOS_NODE_TIMEOUT = 3;

        protected override AwardKillType KillType => AwardKillType.DroneDestroyed;

        public float MovementSpeedMax = 10;
        public float MovementAccel = 5;

        private GraphNode _pathTarget;
        private List<PathWaypoint> _path = new List<PathWaypoint>();
        private List<GraphNode> _tempCandidates = new List<GraphNode>();
        private int _currentPathIdx;
        private Vector2D _lastMoveDir;
        private double _lastNodeVisibleTime;
        private Pathfinder _pathfinder;

        public override INetworkedEntity Clone()
        {
            return CloneEntity<DroneRobot>();
        }

        public override CloneType CloneEntity<CloneType>()
        {
            var obj = base.CloneEntity<CloneType>();

            var drone = obj as DroneRobot;
            drone.MovementSpeedMax = MovementSpeedMax;
            drone.MovementAccel = MovementAccel;

            return obj;
        }

        /// <summary>
        /// Runs the base setup first, then clears the ghosting that the base turns on: the base
        /// timer only counts while grounded, and this drone's update keeps setting _grounded to
        /// false.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _pathTarget = null;
            _pathfinder = new Pathfinder(GameInstance.GameArena.NavGraph);

            _ghosted = false;
        }

        public override void Reset()
        {
            _path.Clear();
            _currentPathIdx = 0;

            base.Reset();
        }

        /// <summary>
        /// Halves every applied force, so a push of (4, 0) reaches the base as (2, 0).
        /// </summary>
        public override void AddForce(Vector2D force)
        {
            base.AddForce(force * 0.5f);
        }

        public override void OnServerUpdate(float dt)
        {
            base.OnServerUpdate(dt);

            if (GameInstance.GameArena.NavGraph.Graph.Count == 0)
            {
                return;
            }

            // Re-plans when there is no target or the drone is within 2 units of it. Squared
            // lengths avoid a square root, so an offset of (1, 1) gives 2 < 4 and triggers a new
            // pick.
            if (_pathTarget == null || ((_pathTarget.Position - Position).SquareMagnitude < 2f*2f))
            {
                GetTargetCandidates();
                // The graph is non-empty here, so GetTargetCandidates leaves at least one node and
                // the random index is in range.
                _pathTarget = _tempCandidates[GameInstance.RNG.Next(_tempCandidates.Count)];

                _path.Clear();
                _pathfinder.FindPath(Position, _pathTarget.Position, 1000, _path);
                _currentPathIdx = 0;
                if (_path.Count == 0)
                {
                    // No route to this node; a new target is picked on the next update.
                    _pathTarget = null;
                    return;
                }
                // FindPath filled at least one waypoint here, so index 0 is in range.
                _lastMoveDir = (_path[_currentPathIdx].Position - Position).Normalized;
                _lastNodeVisibleTime = Engine.NetworkTime;
            }
            else
            {
                if (_path.Count > 0)
                {
                    var target = _path[_currentPathIdx].Position;
                    if (_path[_currentPathIdx].IsGround)
                    {
                        target.Y += 1; //adjust 1 unit above ground
                    }

                    Vector2D losPt;
                    // Each update with line of sight refreshes the clock; if the waypoint was last
                    // seen at time 10, the target is dropped at time 13 or later.
                    if (CheckLOS(Position, target, out losPt))
                    {
                        _lastNodeVisibleTime = Engine.NetworkTime;
                    }
                    else
                    {
                        if (Engine.NetworkTime - _lastNodeVisibleTime >= NO_LOS_NODE_TIMEOUT)
                        {
                            //we timed out on this node, pick a new target
                            _pathTarget = null;
                            return;
                        }
                    }
                    
                    var moveVector = target - Position;

                    var moveDir = moveVector.Normalized;
                    var relativeSpeed = Vector2D.Dot(_velocity, moveDir);

                    // Speed gain along moveDir is the smaller of the remaining headroom and this
                    // step's acceleration: max 10, current 8, accel 5 and dt 0.1 give min(2, 0.5)
                    // = 0.5. Above the cap the value turns negative and slows the drone.
                    var deltaSpeed = MathUtils.Min(MovementSpeedMax - relativeSpeed, MovementAccel * dt);

                    if (_velocity.SquareMagnitude > float.Epsilon)
                    {
                        RayHit2D hit;
                        var start = Position;
                        var end = Position + _velocity.Normalized * 10;
                        if (GameInstance.GameArena.SweepCircle(ref start, ref end, CollisionRadius, -1,
                            out hit))
                        {
                            const float outRange = 10;
                            // Closer hits push harder, with a squared falloff: a hit 2 units away
                            // gives nearness 0.8 and a push of 0.64 * 5 * dt along the surface
                            // normal.
                            float nearness = 1-hit.Distance / outRange;
                            _velocity += hit.Normal * nearness * nearness * 5f * dt;
                        }
                    }

                    // Drag removes 80% of the velocity per second; with dt 0.1 the velocity keeps
                    // 92%.
                    _velocity += _velocity * -0.8f * dt;
                    _velocity += moveDir * deltaSpeed;
                    _grounded = false;

                    if ((target - Position).SquareMagnitude < 2f * 2f)
                    {
                        // Within 2 units of a waypoint the drone moves on to the next one. Past
                        // the end it holds the last waypoint until the check at the top re-plans.
                        _currentPathIdx++;
                        if (_currentPathIdx >= _path.Count)
                        {
                            //we completed a path, but we aren't at the target yet
                            _currentPathIdx = _path.Count - 1;
                        }

                        _lastMoveDir = (_path[_currentPathIdx].Position - Position).Normalized;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the base movement: sweeps by velocity * dt and, on contact, reflects the
        /// velocity about the surface normal so the drone bounces instead of stopping.
        /// </summary>
        protected override void SimulatePhysics(float dt)
        {
            _physics.SimpleSweep(_velocity * dt);
            if (_physics.Collided)
            {
                _velocity = Vector2D.Reflect(_velocity, _physics.SurfaceNormal);
            }
        }

        public override void DrawDebugOverlay()
        {
            base.DrawDebugOverlay();

            DebugDrawer.SetColor(1f, 1f, 0f, 1f);
            if (_path.Count > 0)
            {
                var target = _path[_currentPathIdx].Position;
                if (_path[_currentPathIdx].IsGround)
                {
                    target = target + new Vector2D(0, 1);
                }
                DebugDrawer.DrawCircle(target.X, target.Y, 0.5f);
            }

            if (_velocity.SquareMagnitude > float.Epsilon)
            {
                var dir = _velocity.Normalized;
                DebugDrawer.DrawRay(Position.X, Position.Y, dir.X, dir.Y);
            }

            DebugDrawer.SetColor(1f, 0f, 1f, 1f);
            if (_pathTarget != null)
            {
                DebugDrawer.DrawCircle(_pathTarget.Position.X, _pathTarget.Position.Y, 1f);
            }
        }

        public override void Release()
        {
            ObjectPool<DroneRobot>.Return(this);
        }

        /// <summary>
        /// Keeps nodes whose direction from the drone has a dot product of at least -0.1 with
        /// _lastMoveDir. A node straight behind scores -1 and is skipped, while one to the side
        /// scores 0 and is kept. If every node is behind, all nodes become candidates.
        /// </summary>
        private void GetTargetCandidates()
        {
            _tempCandidates.Clear();
            var graph = GameInstance.GameArena.NavGraph;
            for (int i = 0; i < graph.Graph.Count; i++)
            {
                var node = graph.Graph[i];
                var dir = (node.Position - Position).Normalized;
                const float cosTimed = -0.1f;
                if (Vector2D.Dot(_lastMoveDir, dir) < cosTimed)
                {
                    continue;
                }

                _tempCandidates.Add(node);
            }

            if (_tempCandidates.Count == 0)
            {
                _tempCandidates.AddRange(graph.Graph);
            }
        }
    }
}
