namespace NorviRio.Core
{
	/// <summary>
	/// Something that carries shields that can be refilled.
	/// </summary>
	public interface IShieldable : IMessageHandler<FillShieldsMessage>
	{
		bool IsFullShields { get; }
		float ShieldPercent { get; }
	}
}
