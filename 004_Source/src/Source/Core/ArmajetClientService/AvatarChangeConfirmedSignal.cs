using SYBEVAN.DependencyInjection.Signals;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when an avatar change on the server is confirmed.
	/// </summary>
	public class AvatarChangeConfirmedSignal : Signal<int, int, int>
	{
		// int playerGUID, int avatarSetID, int avatarID
		public AvatarChangeConfirmedSignal() : base() { }
	}
}
