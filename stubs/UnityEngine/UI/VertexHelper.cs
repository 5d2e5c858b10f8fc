// Stand-in for Unity's VertexHelper (the engine is not served by any registry): the mesh a graphic builds; nothing is drawn, so only clearing it is asked for.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		private readonly List<Vector3> _positions = new List<Vector3>();
		private readonly List<int> _indices = new List<int>();

		public void Clear()
		{
			_positions.Clear();
			_indices.Clear();
		}
	}
}
