using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// Factory used to create a armory pilot skin entries
	/// </summary>
	public sealed class ArmorySkinEntryFactory : MonoFactory<ArmoryWeaponEntry>
	{
		public ArmorySkinEntryFactory( ArmoryWeaponEntry prefab, int initialSize = 10 ) : base(
			prefab, initialSize ) { }
	}
}
