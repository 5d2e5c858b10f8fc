// Stand-in for Unity's VertexHelper (the engine is not served by any registry): collects the vertices and triangles a graphic builds.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		private readonly List<Vector3> _positions = new List<Vector3>();
		private readonly List<Color32> _colors = new List<Color32>();
		private readonly List<Vector2> _uvs = new List<Vector2>();
		private readonly List<int> _indices = new List<int>();

		public int currentVertCount => _positions.Count;

		public int currentIndexCount => _indices.Count;

		public void Clear()
		{
			_positions.Clear();
			_colors.Clear();
			_uvs.Clear();
			_indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			_positions.Add(position);
			_colors.Add(color);
			_uvs.Add(uv0);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			_indices.Add(idx0);
			_indices.Add(idx1);
			_indices.Add(idx2);
		}
	}
}
