namespace NorviRio.Core
{
	/// <summary>
	/// Makes a character invisible for a while.
	/// </summary>
	public struct InvisibilityMessage
	{
		/// <summary>
		/// Seconds the invisibility lasts.
		/// </summary>
		public float Duration;
	}
}
