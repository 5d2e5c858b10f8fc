namespace NorviRio.Core
{
	/// <summary>
	/// Where a pickup spawns, with its first spawn window and its respawn time in seconds.
	/// </summary>
	public class ItemSpawnAnchor : SceneAnchor
	{
		public SpawnItemType ItemType;
		public float MinInitialSpawnTime = 10f;
		public float MaxInitialSpawnTime = 10f;
		public float RespawnTime = 10f;
	}
}
