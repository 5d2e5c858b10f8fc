namespace NorviRio.Core
{
	/// <summary>
	/// An entity that belongs to a player.
	/// </summary>
	public interface IOwnableEntity
	{
		/// <summary>
		/// The player that owns this entity, or null.
		/// </summary>
		BasePlayerController Owner { get; }
	}
}
