using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when the client receives medal award messages from the server.
	/// </summary>
	public class GameMedalSignal : Signal<AwardMedalType, int>
	{
		// AwardMedalType awardType, int playerID
		public GameMedalSignal() : base() { }
	}
}
