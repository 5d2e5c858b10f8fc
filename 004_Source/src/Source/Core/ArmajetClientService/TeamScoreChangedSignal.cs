using SYBEVAN.DependencyInjection.Signals;
using NorviRio.Core;

namespace Source.Core.ArmajetClientService
{
	/// <summary>
	/// A signal that is fired when one of the teams' scores change.
	/// </summary>
	public class TeamScoreChangedSignal : Signal<GameTeam, int>
	{
		// GameTeam team, int score
		public TeamScoreChangedSignal() : base() { }
	}
}
