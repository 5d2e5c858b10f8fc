using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using NorviRio.Core.Pathfinding;
using SYBEVAN.Logging;

namespace NorviRio.Core
{
	/// <summary>
	/// The static world of a match: the map's collision polygons, its anchors (spawns, items, jump
	/// pads, kill height...) and its navigation graph, read from a map file by LoadScene.
	/// </summary>
	/// <remarks>
	/// A map file is UTF-8 JSON:
	/// { "Name": "...", "CameraSpawnPosition": [x, y],
	///   "Colliders": [ { "Name": "...", "Group": 0, "Points": [[x, y], ...] } ],
	///   "Anchors": [ { "Type": "PlayerSpawnAnchor", "Name": "...", "Tag": "...", "Position": [x, y], ...fields of the type } ],
	///   "NavGraph": [ { "ID": 0, "Type": "Grounded", "Position": [x, y], "Neighbors": [1, 2] } ] }
	/// Anchor types are SceneAnchor, PlayerSpawnAnchor (Team), ItemSpawnAnchor (ItemType, RespawnTime,
	/// MinInitialSpawnTime, MaxInitialSpawnTime), KillHeightAnchor, BombCaptureAnchor and JumpAnchor
	/// (Angle, Force). Neighbor links are one way, as the editor's waypoints hold them.
	/// </remarks>
	public sealed class Arena : ICircleSweepTest, IRaycastable
	{
		private readonly List<PolygonCollider> _colliders = new List<PolygonCollider>();
		private readonly List<SceneAnchor> _anchors = new List<SceneAnchor>();
		private readonly List<JumpAnchor> _jumpers = new List<JumpAnchor>();
		private readonly NavGraph _navGraph = new NavGraph { Graph = new List<GraphNode>() };
		private AABB2D _bounds;

		public ISBMLog Logger { get; set; }

		public string Name { get; private set; }

		/// <summary>
		/// The box around all of the map's geometry.
		/// </summary>
		public AABB2D Bounds
		{
			get { return _bounds; }
		}

		public NavGraph NavGraph
		{
			get { return _navGraph; }
		}

		/// <summary>
		/// The map's kill height, or null when it has none.
		/// </summary>
		public KillHeightAnchor KillHeightAnchor { get; private set; }

		public Vector2D? CameraSpawnPosition { get; private set; }

		/// <summary>
		/// Replaces the current scene with the one in data.
		/// </summary>
		public void LoadScene(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			JObject scene = JObject.Parse(Encoding.UTF8.GetString(data));

			_colliders.Clear();
			_anchors.Clear();
			_jumpers.Clear();
			KillHeightAnchor = null;

			Name = (string)scene["Name"] ?? string.Empty;
			JToken camera = scene["CameraSpawnPosition"];
			CameraSpawnPosition = camera != null && camera.Type != JTokenType.Null ? ReadVector(camera) : (Vector2D?)null;

			JArray colliders = scene["Colliders"] as JArray;
			if (colliders != null)
			{
				foreach (JToken collider in colliders)
				{
					JArray pointTokens = (JArray)collider["Points"];
					Vector2D[] points = new Vector2D[pointTokens.Count];
					for (int i = 0; i < points.Length; i++)
					{
						points[i] = ReadVector(pointTokens[i]);
					}
					_colliders.Add(new PolygonCollider((string)collider["Name"] ?? string.Empty, (int?)collider["Group"] ?? 0, points));
				}
			}

			JArray anchors = scene["Anchors"] as JArray;
			if (anchors != null)
			{
				foreach (JToken anchor in anchors)
				{
					AddAnchor(ReadAnchor(anchor));
				}
			}

			// The graph object stays the same, so pathfinders made before a reload see the new nodes.
			_navGraph.Graph = ReadNavGraph(scene["NavGraph"] as JArray);

			_bounds = new AABB2D();
			for (int i = 0; i < _colliders.Count; i++)
			{
				if (i == 0)
				{
					_bounds = _colliders[i].Bounds;
				}
				else
				{
					_bounds.Encompass(_colliders[i].Bounds);
				}
			}

			if (Logger != null)
			{
				Logger.Log("Arena {0} loaded: {1} colliders, {2} anchors, {3} nav nodes", Name, _colliders.Count, _anchors.Count, _navGraph.Graph.Count);
			}
		}

		/// <summary>
		/// Adds every anchor of type T (or derived from it) to results.
		/// </summary>
		public void FindAnchorsOfType<T>(List<T> results) where T : SceneAnchor
		{
			for (int i = 0; i < _anchors.Count; i++)
			{
				T anchor = _anchors[i] as T;
				if (anchor != null)
				{
					results.Add(anchor);
				}
			}
		}

		/// <summary>
		/// Adds every anchor whose tag is exactly tag to results.
		/// </summary>
		public void FindAnchorsWithTag(string tag, List<SceneAnchor> results)
		{
			for (int i = 0; i < _anchors.Count; i++)
			{
				if (string.Equals(_anchors[i].Tag, tag, StringComparison.Ordinal))
				{
					results.Add(_anchors[i]);
				}
			}
		}

		/// <summary>
		/// Adds the jump anchors that lie inside bounds to results.
		/// </summary>
		public void QueryJumpers(List<JumpAnchor> results, AABB2D bounds)
		{
			for (int i = 0; i < _jumpers.Count; i++)
			{
				if (bounds.Contains(_jumpers[i].Position))
				{
					results.Add(_jumpers[i]);
				}
			}
		}

		/// <summary>
		/// Casts a ray from rayStart to rayEnd against the geometry in the mask's groups and
		/// returns the nearest hit.
		/// </summary>
		public bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit)
		{
			return SweepCircle(ref rayStart, ref rayEnd, 0f, mask, out hit);
		}

		/// <summary>
		/// Sweeps a circle from sweepStart to sweepEnd against the geometry in the mask's groups
		/// and returns the nearest hit.
		/// </summary>
		public bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, out RayHit2D hit)
		{
			hit = new RayHit2D();
			bool found = false;

			for (int i = 0; i < _colliders.Count; i++)
			{
				RayHit2D candidate;
				if (_colliders[i].SweepCircle(ref sweepStart, ref sweepEnd, radius, mask, out candidate)
					&& (!found || candidate.Distance < hit.Distance))
				{
					hit = candidate;
					found = true;
				}
			}

			return found;
		}

		private void AddAnchor(SceneAnchor anchor)
		{
			_anchors.Add(anchor);

			if (anchor is JumpAnchor)
			{
				_jumpers.Add((JumpAnchor)anchor);
			}
			else if (anchor is KillHeightAnchor && KillHeightAnchor == null)
			{
				KillHeightAnchor = (KillHeightAnchor)anchor;
			}
		}

		private static SceneAnchor ReadAnchor(JToken token)
		{
			string type = (string)token["Type"] ?? "SceneAnchor";
			SceneAnchor anchor;
			switch (type)
			{
				case "SceneAnchor":
					anchor = new SceneAnchor();
					break;
				case "PlayerSpawnAnchor":
					anchor = new PlayerSpawnAnchor
					{
						Team = ReadEnum(token["Team"], GameTeam.All)
					};
					break;
				case "ItemSpawnAnchor":
					anchor = new ItemSpawnAnchor
					{
						ItemType = ReadEnum(token["ItemType"], SpawnItemType.Health),
						RespawnTime = (float?)token["RespawnTime"] ?? 10f,
						MinInitialSpawnTime = (float?)token["MinInitialSpawnTime"] ?? 10f,
						MaxInitialSpawnTime = (float?)token["MaxInitialSpawnTime"] ?? 10f
					};
					break;
				case "KillHeightAnchor":
					anchor = new KillHeightAnchor();
					break;
				case "BombCaptureAnchor":
					anchor = new BombCaptureAnchor();
					break;
				case "JumpAnchor":
					anchor = new JumpAnchor
					{
						Angle = (float?)token["Angle"] ?? 0f,
						Force = (float?)token["Force"] ?? 10f
					};
					break;
				default:
					throw new FormatException("Unknown anchor type: " + type);
			}

			anchor.Position = ReadVector(token["Position"]);
			anchor.Name = (string)token["Name"] ?? string.Empty;
			anchor.Tag = (string)token["Tag"] ?? string.Empty;
			return anchor;
		}

		private static List<GraphNode> ReadNavGraph(JArray nodes)
		{
			List<GraphNode> graph = new List<GraphNode>();
			if (nodes == null)
			{
				return graph;
			}

			Dictionary<int, GraphNode> byID = new Dictionary<int, GraphNode>();
			foreach (JToken token in nodes)
			{
				GraphNode node = new GraphNode
				{
					NodeID = (int)token["ID"],
					IsGrounded = ReadEnum(token["Type"], NavWaypointType.Grounded) == NavWaypointType.Grounded,
					Position = ReadVector(token["Position"]),
					Neighbors = new List<GraphNode>()
				};
				byID.Add(node.NodeID, node);
				graph.Add(node);
			}

			foreach (JToken token in nodes)
			{
				GraphNode node = byID[(int)token["ID"]];
				JArray neighbors = token["Neighbors"] as JArray;
				if (neighbors == null)
				{
					continue;
				}

				foreach (JToken neighborID in neighbors)
				{
					GraphNode neighbor;
					if (!byID.TryGetValue((int)neighborID, out neighbor))
					{
						throw new FormatException(string.Format("Nav node {0} links to missing node {1}", node.NodeID, (int)neighborID));
					}
					node.Neighbors.Add(neighbor);
				}
			}

			return graph;
		}

		private static Vector2D ReadVector(JToken token)
		{
			return new Vector2D((float)token[0], (float)token[1]);
		}

		private static T ReadEnum<T>(JToken token, T defaultValue) where T : struct
		{
			if (token == null || token.Type == JTokenType.Null)
			{
				return defaultValue;
			}

			if (token.Type == JTokenType.Integer)
			{
				return (T)Enum.ToObject(typeof(T), (int)token);
			}

			return (T)Enum.Parse(typeof(T), (string)token);
		}
	}
}
