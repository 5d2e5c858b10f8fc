namespace NorviRio.Core
{
	/// <summary>
	/// Messages a client sends to the server, on the wire codes of ArmajetNetworkMessages.
	/// </summary>
	public enum MessageSwitch : ushort
	{
		CELL_PLAYER_INPUT = ArmajetNetworkMessages.MsgPlayerInput,
	}
}
