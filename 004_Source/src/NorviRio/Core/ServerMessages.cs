namespace NorviRio.Core
{
	/// <summary>
	/// Character events the server sends to clients, on the wire codes of ArmajetNetworkMessages.
	/// </summary>
	public static class ServerMessages
	{
		public const ushort CHARACTER_HIT = (ushort)ArmajetNetworkMessages.MsgPlayerDamage;
		public const ushort CHARACTER_JUMPOVERRIDE = (ushort)ArmajetNetworkMessages.MsgJumperHit;
		public const ushort PERK_CHARGEUPDATE = (ushort)ArmajetNetworkMessages.MsgPerkActivated;
	}
}
