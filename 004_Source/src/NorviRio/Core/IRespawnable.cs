namespace NorviRio.Core
{
	/// <summary>
	/// Something that comes back after it dies.
	/// </summary>
	public interface IRespawnable
	{
		double ScheduleRespawnTime { get; }
		void Respawn();
	}
}
