/*
 * Tests Pathfinder on an inline nav graph: a plain ground route, a failure where no links join two
 * nodes, cost providers that steer the route, the fuel needed for a high climb, and the list of
 * high ground nodes. Each path is checked by mapping every waypoint back to its closest graph
 * node.
 */
using System.Collections.Generic;
using NorviRio.Core;
using NorviRio.Core.Pathfinding;
using Xunit;

namespace Game.Tests.NorviRio
{
    public sealed class WorldPathfindingTests
    {
        /// <summary>
        /// Nodes 0, 1 and 2 form a ground line at y = 0. Node 3 is a flying node above node 1. Node
        /// 4 sits 20 units above node 2 and links only to it. Node 5 has no links at all.
        /// </summary>
        private const string Graph = @"{ ""NavGraph"": [
            { ""ID"": 0, ""Position"": [0, 0], ""Neighbors"": [1, 3] },
            { ""ID"": 1, ""Position"": [10, 0], ""Neighbors"": [0, 2] },
            { ""ID"": 2, ""Position"": [20, 0], ""Neighbors"": [1, 4] },
            { ""ID"": 3, ""Type"": ""Flying"", ""Position"": [10, 5], ""Neighbors"": [0, 2] },
            { ""ID"": 4, ""Position"": [20, 20], ""Neighbors"": [2] },
            { ""ID"": 5, ""Position"": [50, 0], ""Neighbors"": [] } ] }";

        /// <summary>
        /// Adds a penalty of 100 to one chosen node and nothing to any other.
        /// </summary>
        private sealed class AvoidNode : ICustomNodeCostProvider
        {
            public int NodeID;

            public float CalculateNodeCost(GraphNode node)
            {
                return node.NodeID == NodeID ? 100f : 0f;
            }
        }

        /// <summary>
        /// Works only while each waypoint lies nearer its own node than any other node.
        /// </summary>
        private static List<int> Ids(List<PathWaypoint> path, NavGraph graph)
        {
            return path.ConvertAll(w => graph.GetClosestNode(w.Position).NodeID);
        }

        [Fact]
        public void FindsAPathBetweenTwoNodesAndNoneWhereNoLinkJoinsThem()
        {
            Arena arena = WorldArenaTests.LoadMap(Graph);
            var pathfinder = new Pathfinder(arena.NavGraph);
            var path = new List<PathWaypoint>();

            // The start at (0.5, 0) is closest to node 0, and the goal at (19, 0) is closest to
            // node 2.
            Assert.True(pathfinder.FindPath(new Vector2D(0.5f, 0f), new Vector2D(19f, 0f), 1f, path));
            Assert.Equal(new[] { 0, 1, 2 }, Ids(path, arena.NavGraph));
            Assert.True(path[0].IsGround);

            Assert.False(pathfinder.FindPath(new Vector2D(0f, 0f), new Vector2D(50f, 0f), 1f, path));
            // The list already held the earlier path, so a failed search must have emptied it.
            Assert.Empty(path);
        }

        [Fact]
        public void NodeCostProvidersSteerThePathAround()
        {
            Arena arena = WorldArenaTests.LoadMap(Graph);
            var pathfinder = new Pathfinder(arena.NavGraph);
            // By length, the route 0-1-2 is 20 units and 0-3-2 about 22.4, so the penalty of 100
            // on node 1 outweighs the difference of 2.4.
            pathfinder.RegisterNodeCostProvider(new AvoidNode { NodeID = 1 });
            var path = new List<PathWaypoint>();

            pathfinder.FindPath(new Vector2D(0f, 0f), new Vector2D(20f, 0f), 1f, path);

            Assert.Equal(new[] { 0, 3, 2 }, Ids(path, arena.NavGraph));
            // The middle waypoint is the flying node 3, so it is not marked as ground.
            Assert.False(path[1].IsGround);
        }

        [Fact]
        public void ClimbingLinksNeedFuelAndHighGroundIsTheTopGroundedNode()
        {
            Arena arena = WorldArenaTests.LoadMap(Graph);
            var pathfinder = new Pathfinder(arena.NavGraph);
            var path = new List<PathWaypoint>();

            // Reaching node 4 means climbing 20 units from node 2; with fuel 0 the search fails,
            // and with fuel 1 it succeeds.
            Assert.False(pathfinder.FindPath(new Vector2D(0f, 0f), new Vector2D(20f, 20f), 0f, path));
            Assert.True(pathfinder.FindPath(new Vector2D(0f, 0f), new Vector2D(20f, 20f), 1f, path));
            Assert.Equal(4, Ids(path, arena.NavGraph)[path.Count - 1]);

            Assert.Single(pathfinder.HighGroundNodes);
            Assert.Equal(4, pathfinder.HighGroundNodes[0].NodeID);
        }
    }
}
