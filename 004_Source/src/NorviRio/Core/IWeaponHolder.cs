using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// Something that holds and fires weapons.
	/// </summary>
	public interface IWeaponHolder
	{
		Weapon EquippedWeaponInfo { get; }
		WeaponContext EquippedWeaponContext { get; }
	}
}
