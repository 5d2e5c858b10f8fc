namespace NorviRio.Core
{
	/// <summary>
	/// Alerts the server sends to clients, on the wire codes of ArmajetNetworkMessages.
	/// </summary>
	public enum AlertMessages : ushort
	{
		OnKillStreak = ArmajetNetworkMessages.MsgSpreeBegin,
		OnKillStreakEnded = ArmajetNetworkMessages.MsgSpreeEnd,
		OnBombExploded = ArmajetNetworkMessages.MsgBombReset,
		OnFuelCellSpawnScheduled = ArmajetNetworkMessages.MsgScheduleFuelCellSpawn,
	}
}
