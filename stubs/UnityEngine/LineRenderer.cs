// Stand-in for Unity's LineRenderer (the engine is not served by any registry): holds its points and colours; draws nothing.
using System;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];

		public Color startColor { get; set; } = Color.white;

		public Color endColor { get; set; } = Color.white;

		public float startWidth { get; set; } = 1f;

		public float endWidth { get; set; } = 1f;

		public bool useWorldSpace { get; set; } = true;

		public int positionCount
		{
			get => _positions.Length;
			set => Array.Resize(ref _positions, value);
		}

		public void SetPosition(int index, Vector3 position) => _positions[index] = position;

		public Vector3 GetPosition(int index) => _positions[index];

		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
		}

		public int GetPositions(Vector3[] positions)
		{
			int count = Math.Min(positions.Length, _positions.Length);
			Array.Copy(_positions, positions, count);
			return count;
		}
	}
}
