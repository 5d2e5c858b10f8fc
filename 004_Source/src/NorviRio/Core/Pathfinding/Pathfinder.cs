using System.Collections.Generic;

namespace NorviRio.Core.Pathfinding
{
	/// <summary>
	/// A* search over a navigation graph, from the node closest to the start to the node closest
	/// to the goal. A link is travelled at its length plus the registered providers' cost of the
	/// node it enters; a link that climbs is only taken when the fuel can lift that high.
	/// </summary>
	public sealed class Pathfinder
	{
		/// <summary>
		/// Height a link may rise without flying (steps and gentle slopes).
		/// </summary>
		private const float WalkClimbHeight = 1f;

		/// <summary>
		/// Height a full tank (fuel 1) lifts a flyer on one link.
		/// </summary>
		private const float FullTankClimbHeight = 30f;

		/// <summary>
		/// Grounded nodes in the top third of the grounded heights are high ground.
		/// </summary>
		private const float HighGroundFraction = 2f / 3f;

		private readonly NavGraph _graph;
		private readonly List<ICustomNodeCostProvider> _costProviders = new List<ICustomNodeCostProvider>();
		private readonly List<GraphNode> _highGroundNodes = new List<GraphNode>();

		private readonly List<GraphNode> _open = new List<GraphNode>();
		private readonly HashSet<GraphNode> _closed = new HashSet<GraphNode>();
		private readonly Dictionary<GraphNode, float> _costSoFar = new Dictionary<GraphNode, float>();
		private readonly Dictionary<GraphNode, float> _estimate = new Dictionary<GraphNode, float>();
		private readonly Dictionary<GraphNode, GraphNode> _cameFrom = new Dictionary<GraphNode, GraphNode>();

		public Pathfinder(NavGraph graph)
		{
			_graph = graph;
			FindHighGround();
		}

		/// <summary>
		/// Grounded nodes high up in the map, where bots go when they have nothing to chase.
		/// </summary>
		public List<GraphNode> HighGroundNodes
		{
			get { return _highGroundNodes; }
		}

		public void RegisterNodeCostProvider(ICustomNodeCostProvider provider)
		{
			_costProviders.Add(provider);
		}

		/// <summary>
		/// Fills path (cleared first) with the waypoints from the node closest to start to the
		/// node closest to end. fuel is the share of a full tank the traveller has. Returns false,
		/// with an empty path, when no links join the two.
		/// </summary>
		public bool FindPath(Vector2D start, Vector2D end, float fuel, List<PathWaypoint> path)
		{
			path.Clear();

			GraphNode startNode = _graph.GetClosestNode(start);
			GraphNode goalNode = _graph.GetClosestNode(end);
			if (startNode == null || goalNode == null)
			{
				return false;
			}

			float maxClimb = WalkClimbHeight + MathUtils.Max(fuel, 0f) * FullTankClimbHeight;

			_open.Clear();
			_closed.Clear();
			_costSoFar.Clear();
			_estimate.Clear();
			_cameFrom.Clear();

			_open.Add(startNode);
			_costSoFar[startNode] = 0f;
			_estimate[startNode] = Distance(startNode, goalNode);

			while (_open.Count > 0)
			{
				int bestIndex = 0;
				for (int i = 1; i < _open.Count; i++)
				{
					if (_estimate[_open[i]] < _estimate[_open[bestIndex]])
					{
						bestIndex = i;
					}
				}

				GraphNode current = _open[bestIndex];
				_open.RemoveAt(bestIndex);

				if (current == goalNode)
				{
					BuildPath(current, path);
					return true;
				}

				_closed.Add(current);
				if (current.Neighbors == null)
				{
					continue;
				}

				for (int i = 0; i < current.Neighbors.Count; i++)
				{
					GraphNode next = current.Neighbors[i];
					if (next == null || _closed.Contains(next) || next.Position.Y - current.Position.Y > maxClimb)
					{
						continue;
					}

					float cost = _costSoFar[current] + Distance(current, next) + NodeCost(next);
					float known;
					if (_costSoFar.TryGetValue(next, out known) && known <= cost)
					{
						continue;
					}

					if (!_costSoFar.ContainsKey(next))
					{
						_open.Add(next);
					}

					_costSoFar[next] = cost;
					_estimate[next] = cost + Distance(next, goalNode);
					_cameFrom[next] = current;
				}
			}

			return false;
		}

		private float NodeCost(GraphNode node)
		{
			float cost = 0f;
			for (int i = 0; i < _costProviders.Count; i++)
			{
				cost += _costProviders[i].CalculateNodeCost(node);
			}
			return cost;
		}

		private void BuildPath(GraphNode goal, List<PathWaypoint> path)
		{
			GraphNode node = goal;
			while (node != null)
			{
				path.Add(new PathWaypoint(node));
				GraphNode previous;
				node = _cameFrom.TryGetValue(node, out previous) ? previous : null;
			}
			path.Reverse();
		}

		private void FindHighGround()
		{
			if (_graph == null || _graph.Graph == null)
			{
				return;
			}

			float minY = float.MaxValue;
			float maxY = float.MinValue;
			for (int i = 0; i < _graph.Graph.Count; i++)
			{
				GraphNode node = _graph.Graph[i];
				if (node.IsGrounded)
				{
					minY = MathUtils.Min(minY, node.Position.Y);
					maxY = MathUtils.Max(maxY, node.Position.Y);
				}
			}

			if (maxY <= minY)
			{
				return;
			}

			float threshold = minY + (maxY - minY) * HighGroundFraction;
			for (int i = 0; i < _graph.Graph.Count; i++)
			{
				GraphNode node = _graph.Graph[i];
				if (node.IsGrounded && node.Position.Y >= threshold)
				{
					_highGroundNodes.Add(node);
				}
			}
		}

		private static float Distance(GraphNode a, GraphNode b)
		{
			return (a.Position - b.Position).Magnitude;
		}
	}
}
