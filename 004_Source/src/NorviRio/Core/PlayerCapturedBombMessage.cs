namespace NorviRio.Core
{
	/// <summary>
	/// Tells the game mode that a character brought the bomb to a capture point.
	/// </summary>
	public struct PlayerCapturedBombMessage
	{
		public CharacterEntity Character;
		public BombCapturePointEntity CapturePoint;
	}
}
