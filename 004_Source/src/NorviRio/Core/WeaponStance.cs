namespace NorviRio.Core
{
	/// <summary>
	/// How a weapon is held, by the stance ID of its weapon type in the static data.
	/// </summary>
	public static class WeaponStance
	{
		public const int BULLET = 1;
		public const int ROCKET = 2;
		public const int BOMB = 3;
	}
}
