// Stand-in for Unity's LineRenderer (the engine is not served by any registry): holds its points and colours; draws nothing.
using System;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];

		public Color startColor { get; set; } = Color.white;

		public Color endColor { get; set; } = Color.white;

		public int positionCount
		{
			get => _positions.Length;
			set => Array.Resize(ref _positions, value);
		}

		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
		}
	}
}
