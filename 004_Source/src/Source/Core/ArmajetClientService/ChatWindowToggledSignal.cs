using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when chat is toggled between global and team chat by the client.
	/// </summary>
	public sealed class ChatWindowToggledSignal : Signal<BasePlayerController, bool>
	{
		//BasePlayerController who, bool global 
		public ChatWindowToggledSignal() : base() { }
	}
}
