namespace NorviRio.Core
{
	/// <summary>
	/// The kinds of pickup an item spawn anchor or a pickup can hold; sent over the wire as a number.
	/// </summary>
	public enum SpawnItemType
	{
		Health,
		Shields,
		Ammo,
		DoubleDamage,
		Invisibility,
		PerkCharge,
		Bomb,
		FuelCell
	}
}
