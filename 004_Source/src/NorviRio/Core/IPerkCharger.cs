namespace NorviRio.Core
{
	/// <summary>
	/// Something that charges its owner's perk.
	/// </summary>
	public interface IPerkCharger : IMessageHandler<FillPerkChargeMessage>
	{
		bool CanChargePerk { get; }
		float PerkCharge { get; }
	}
}
