using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal fired after joining a game room and successfully loading all it's entities. This is essentially signalling that the Connected signal is safe.
	/// </summary>
	public sealed class PostJoinRoomSignal : Signal
	{}
}
