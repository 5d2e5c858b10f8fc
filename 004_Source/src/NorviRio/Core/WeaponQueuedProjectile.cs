namespace NorviRio.Core
{
	/// <summary>
	/// A shot that a weapon has queued to fire at a scheduled time.
	/// </summary>
	public struct WeaponQueuedProjectile
	{
		public float AngleOffset;
		public float Force;
		public float ShootAngle;
		public Vector2D ShootPos;
		public double ScheduledFireTime;
		public float SimDelayTime;
		public byte ShotID;
	}
}
