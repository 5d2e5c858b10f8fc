namespace NorviRio.Core
{
	/// <summary>
	/// Client messages that the match server names and hands to the room, on the wire codes of
	/// ArmajetNetworkMessages.
	/// </summary>
	public enum MessageIDs : ushort
	{
		Input = ArmajetNetworkMessages.MsgPlayerInput,
		Chat = ArmajetNetworkMessages.MsgPlayerChat,
		ChatWindow = ArmajetNetworkMessages.MsgChatWindow,
	}
}
