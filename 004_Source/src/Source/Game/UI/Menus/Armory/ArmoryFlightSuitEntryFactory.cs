using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// Factory used to create armory wearable flight suit entries
	/// </summary>
	public sealed class ArmoryFlightSuitEntryFactory : MonoFactory<ArmoryWeaponEntry>
	{
		public ArmoryFlightSuitEntryFactory( ArmoryWeaponEntry prefab, int initialSize = 10 ) : base(
			prefab, initialSize ) { }
	}
}
