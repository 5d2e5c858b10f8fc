namespace NorviRio.Core
{
	/// <summary>
	/// Game mode events the server sends to clients, on the wire codes of ArmajetNetworkMessages.
	/// </summary>
	public static class MessageTypes
	{
		public const ushort OnBombGrabbed = (ushort)ArmajetNetworkMessages.MsgBombPickedUp;
		public const ushort OnBombDropped = (ushort)ArmajetNetworkMessages.MsgBombDropped;
		public const ushort OnBombCaptured = (ushort)ArmajetNetworkMessages.MsgBombScored;
		public const ushort SetFuelSpawnTime = (ushort)ArmajetNetworkMessages.MsgScheduleFuelCellSpawn;
	}
}
