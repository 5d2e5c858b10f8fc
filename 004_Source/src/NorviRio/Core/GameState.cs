using System;

namespace NorviRio.Core {

  /// <summary>
  /// Represents the state of a game.
  /// </summary>
  public enum GameState : byte {
    /// <summary>
    /// The game is being initialized (i.e. creating the round bots, etc.)
    /// </summary>
    Initializing = 0,
    /// <summary>
    /// The game is ready to start when the StartTime is hit.
    /// </summary>
    Waiting = 1,
    /// <summary>
    /// The game is being set up for play. (i.e. We are waiting for players to respond that they are ready)
    /// </summary>
    Starting = 2,
    /// <summary>
    /// The game is actively being played, players may join and leave but this shouldn't stop the game.
    /// </summary>
    Skirmish = 3,
    /// <summary>
    /// The game cannot continue due to some error
    /// </summary>
    Error = 4,

    // Everything past here is a state that's in the second half of the round, where players *can't* rejoin.
    /// <summary>
    /// The game is actively being played in round mode. Host migration should be prioritized.
    /// </summary>
    Progress = 5,
    /// <summary>
    ///The game has reached a final goal or time against stipulations - Overtime period
    /// </summary>
    Overtime = 6,
    /// <summary>
    /// The game has reached a final goal or time against stipulations - Sudden death period
    /// </summary>
    SuddenDeath = 7,
    /// <summary>
    /// All players are done and the game is now looping round mode
    /// </summary>
    GameOver = 8,
  }

  public static class GameStateExtensions {
    /// <summary>
    /// Whether the state falls into the latter half of the round: one where clients aren't allowed to rejoin.
    /// </summary>
    public static bool IsInProgress(this GameState state) {
      // Progress and later gameplay states, where clients cannot rejoin. GameOver is excluded.
      return state == GameState.Progress || state == GameState.Overtime || state == GameState.SuddenDeath;
    }
    public static bool IsGameplay(this GameState state) {
      // What's happening right now requires player input.
      return state == GameState.Skirmish || state == GameState.Progress || state == GameState.Overtime || state == GameState.SuddenDeath;
    }
    public static bool IsOvertime(this GameState state) {
      return state == GameState.Overtime || state == GameState.SuddenDeath;
    }
    /// <summary>
    /// Maps the state to the matchmaker's phase byte: 0 not started, 1 underway, 2 ended. Skirmish
    /// and Error also report 0.
    /// </summary>
    public static byte ToMatchmakerPhase(this GameState state) {
      if (state.IsInProgress()) {
        return 1; // Starting
      } else if (state == GameState.GameOver) {
        // Round is over!
        return 2; // Ending!
      } else {
        // We'll say the round isn't underway yet.
        return 0; // Not started
      }
    }
  }
}
