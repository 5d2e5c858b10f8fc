using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorviRio.Core.Pathfinding
{
    /// <summary>
    ///     The node that represents a waypoint in the world.
    /// </summary>
    public sealed class GraphNode
    {

        /// <summary>
        ///      The node id.
        /// </summary>
        public int NodeID;
        
        /// <summary>
        ///     Flag to indicate this node is part of terrain.
        /// </summary>
        public bool IsGrounded;
        
        /// <summary>
        ///     Position of the node.
        /// </summary>
        public Vector2D Position;
        
        /// <summary>
        ///     Neighbors of this node. This creates a graph form.
        /// </summary>

        public List<GraphNode> Neighbors;

    }
    /// <summary>
    ///     Navigation graph containing pathfinding data.
    /// </summary>
    public sealed class NavGraph
    {
        /// <summary>
        ///     Public field containing the path graph nodes.
        /// </summary>
        public List<GraphNode> Graph;
        
        /// <summary>
        ///     Get the closes node to the provided position.
        /// </summary>
        /// <param name="position">
        ///     <see cref="Position"/> to get the closes node to from the <see cref="Graph"/>.
        /// </param>
        public GraphNode GetClosestNode(Vector2D position)
        {
            // A null graph throws, but an empty graph returns null.
            if (Graph == null) { throw new InvalidOperationException("Graph is null!"); }
            
            float smallestDistance = float.PositiveInfinity;
            GraphNode closestNode = null;
            
            int count = Graph.Count;
            for (int i = 0; i < count; i++)
            {
                // Squared distances are compared, which gives the same order as real distances
                // without a square root. On ties, the earlier node wins.
                float currentDistance = (Graph[i].Position - position).SquareMagnitude;
                if (currentDistance < smallestDistance)
                {
                    smallestDistance = currentDistance;
                    closestNode = Graph[i];
                }
            }
            
            return closestNode;
        }
        
        
    }
}
