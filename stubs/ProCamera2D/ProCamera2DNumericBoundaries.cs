// Stand-in for the ProCamera2D camera asset (not served by any registry): keeps the edges of the screen inside the boundaries that are on; a screen larger than them is centred.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2DNumericBoundaries : BasePC2D, IPostMover
	{
		public bool UseNumericBoundaries = true;
		public bool UseTopBoundary = true;
		public bool UseBottomBoundary = true;
		public bool UseLeftBoundary = true;
		public bool UseRightBoundary = true;
		public float TopBoundary = 10f;
		public float BottomBoundary = -10f;
		public float LeftBoundary = -10f;
		public float RightBoundary = 10f;

		public int PMOrder { get; set; } = 2000;

		protected override void Awake()
		{
			base.Awake();
			ProCamera2D?.AddPostMover(this);
		}

		protected override void OnDestroy()
		{
			ProCamera2D?.RemovePostMover(this);
		}

		public void PostMove(float deltaTime)
		{
			if (!enabled || !UseNumericBoundaries || ProCamera2D == null)
			{
				return;
			}

			Vector2 half = ProCamera2D.ScreenSizeInWorldCoordinates * 0.5f;
			Vector3 position = ProCamera2D._framePosition;
			position.x = Clamp(position.x, half.x, UseLeftBoundary, LeftBoundary, UseRightBoundary, RightBoundary);
			position.y = Clamp(position.y, half.y, UseBottomBoundary, BottomBoundary, UseTopBoundary, TopBoundary);
			ProCamera2D._framePosition = position;
		}

		private static float Clamp(float value, float half, bool useMin, float min, bool useMax, float max)
		{
			if (useMin && useMax && max - min < half * 2f)
			{
				return (min + max) * 0.5f;
			}
			if (useMin && value - half < min)
			{
				value = min + half;
			}
			if (useMax && value + half > max)
			{
				value = max - half;
			}
			return value;
		}
	}
}
