namespace NorviRio.Core
{
	/// <summary>
	/// Raised when a damageable takes a hit, with the damage it took.
	/// </summary>
	public delegate void TookDamageHandler(DamageMessage damage);
}
