using SYBEVAN.DependencyInjection.Factories;

namespace Source.Game.UI.Menus.Armory
{
	/// <summary>
	/// Factory used to create armory pilot entries
	/// </summary>
	public sealed class ArmoryPilotEntryFactory : MonoFactory<PilotEntry>
	{
		public ArmoryPilotEntryFactory( PilotEntry prefab, int initialSize = 10 ) : base (
			prefab, initialSize ) { }
	}
}
