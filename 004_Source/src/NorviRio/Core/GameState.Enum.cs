using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// Represents the different states a game level can be in
	/// </summary>
	public enum GameState : int
	{
		/// <summary>
		/// Values are implicit, 0 to 6 in declared order, and default(GameState) is Idle. Inserting
		/// a member shifts every later value.
		/// </summary>
		Idle,			// Game is idle.
		Skirmish,		// Game is in pre-game skirmish mode.
		Starting,		// Game is starting up.
		Progress,		// Normal game progress is going on, game will end after a certain score or time period.
		Overtime,		// Normal game progress ran out, game will end based on score.
		SuddenDeath,	// Players that did not respawn have been resurrected.
		GameOver,		// The game has ended and results are viewable.
	}

	/// <summary>
	/// This event is invoked when the GameManager/GameServer
	/// changes state.  Useful for listening for time events or 
	/// starting/stopping game logic based on state.
	/// </summary>
	/// <param name="previous">The previous state</param>
	/// <param name="current">The new state</param>
	public delegate void GameStateHandler(GameState previous, GameState current);
}
