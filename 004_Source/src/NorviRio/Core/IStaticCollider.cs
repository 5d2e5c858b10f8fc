namespace NorviRio.Core
{
	/// <summary>
	/// A collider of the arena's fixed geometry (as opposed to characters and robots).
	/// </summary>
	public interface IStaticCollider : ICollider
	{
	}
}
