using UnityEngine;

namespace NorviRio.Core.Pathfinding
{
    /// <summary>
    ///     The node that represents a waypoint in the world.
    /// </summary>
    public struct PathWaypoint
    {
        
        /// <summary>
        ///     Flag to indicate this node is part of terrain.
        /// </summary>
        public bool IsGround;
        
        /// <summary>
        ///     Position of the node.
        /// </summary>
        public Vector2D Position;
        
        public PathWaypoint(GraphNode node)
        {
            // The waypoint copies the node's flag and position; the neighbor links are not kept.
            IsGround = node.IsGrounded;
            Position = node.Position;
        }   
    }
}
