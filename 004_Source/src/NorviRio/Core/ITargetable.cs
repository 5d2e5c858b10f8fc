namespace NorviRio.Core
{
	/// <summary>
	/// Something bots can pick as a target; it counts who targets it and how much aggro it draws.
	/// </summary>
	public interface ITargetable
	{
		TargetSlotManager SlotManager { get; }
		float TotalAggro { get; set; }
	}
}
