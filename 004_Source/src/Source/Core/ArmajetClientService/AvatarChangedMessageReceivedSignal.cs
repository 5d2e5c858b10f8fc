using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client receives the id of an avatar that a player just changed to.
	/// </summary>
	public class AvatarChangedMessageReceivedSignal : Signal<int, int, int, int>
	{
		// int oldAvatarID, int oldAvatarSetID, int avatarID, int avatarSetID
		public AvatarChangedMessageReceivedSignal() : base() { }
	}
}
