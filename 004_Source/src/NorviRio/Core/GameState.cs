using System;

namespace NorviRio.Core {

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
    /// Maps the state to the matchmaker's phase byte: 0 not started, 1 underway, 2 ended. Idle,
    /// Skirmish and Starting report 0.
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
