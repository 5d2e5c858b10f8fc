using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// Factory used to create armory weapon entries
	/// </summary>
	public sealed class ArmoryWeaponEntryFactory : MonoFactory<ArmoryWeaponEntry>
	{
		public ArmoryWeaponEntryFactory( ArmoryWeaponEntry prefab, int initialSize = 10 ) : base (
			prefab, initialSize ) { }
	}
}
