using Neon.Core.GameEngine;

namespace NorviRio.Core
{
	/// <summary>
	/// The state of one item spawn slot: the pickup it holds and when the next one is due.
	/// </summary>
	public struct ItemSpawner
	{
		public GameEntityReference<PickupBase> ItemRef;
		public double TimerStarted;
		public double ScheduledSpawnTime;
		public bool HadPickup;
		public ItemSpawnAnchor SourceAnchor;
	}
}
