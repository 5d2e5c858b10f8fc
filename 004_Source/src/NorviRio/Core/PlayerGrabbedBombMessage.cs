namespace NorviRio.Core
{
	/// <summary>
	/// Tells the game mode which character now carries the bomb.
	/// </summary>
	public struct PlayerGrabbedBombMessage
	{
		public CharacterEntity Character;
	}
}
