// Stand-in for the ProCamera2D camera asset (not served by any registry): the values of one kind of shake.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ShakePreset : ScriptableObject
	{
		public float Duration = 0.5f;
		public Vector2 Strength = new Vector2(10f, 10f);
		public int Vibrato = 10;
		public float Randomness = 0.1f;
		public float InitialAngle = -1f;
		public Vector3 Rotation;
		public float Smoothness = 0.1f;
		public bool IgnoreTimeScale;
	}
}
