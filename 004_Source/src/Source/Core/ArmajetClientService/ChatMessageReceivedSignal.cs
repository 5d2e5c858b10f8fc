using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client receives a chat message from the server.
	/// </summary>
	public sealed class ChatMessageReceivedSignal : Signal<BasePlayerController, string, string, ushort>
	{
		// BasePlayerController who, string clanName, string chatMessage, ushort type 
		public ChatMessageReceivedSignal() : base() { }
	}
}
