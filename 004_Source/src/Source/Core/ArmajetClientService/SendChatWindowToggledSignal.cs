using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when chat is toggled between global and team chat by the client.
	/// </summary>
	public sealed class SendChatWindowToggledSignal : Signal<bool>
	{
		//bool global 
		public SendChatWindowToggledSignal() : base() { }
	}
}
