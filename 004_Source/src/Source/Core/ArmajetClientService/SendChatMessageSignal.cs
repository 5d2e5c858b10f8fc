using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client sends a chat message to the server.
	/// </summary>
	public class SendChatMessageSignal : Signal<string>
	{
		// string text
		public SendChatMessageSignal() : base() { }
	}
}
