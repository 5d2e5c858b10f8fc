using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client receives kill streak/spree messages from the server.
	/// </summary>
	public class GameKillAwardSignal : Signal<AwardKillType, int, int>
	{
		// AwardKillType awardType, int killerID, int victimID
		public GameKillAwardSignal() : base() { }
	}
}
