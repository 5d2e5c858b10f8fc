using System.Collections.Generic;
using System.Text;
using NorviRio.Data;
using Newtonsoft.Json;

namespace NorviRio.Core {
  /// <summary>
  /// Team assignment and random shuffling for two-team modes. Humans are balanced by level, bots
  /// fill in alternately afterwards.
  /// </summary>
  public class GameModeTeamBase<T, U> : GameModeBase<T, U> where T : GameModeTeamBase<T, U>, new() where U : GameModeNetState, new() {
    private struct ShuffledPlayer {
      public readonly BasePlayerController Player;
      public readonly float ShiftedLevel;

      public ShuffledPlayer(BasePlayerController player, float shiftedLevel) {
        Player = player;
        ShiftedLevel = shiftedLevel;
      }
    }

    // Halfway through LevelRange.
    private const float ShufflingLevelShiftMultiplier = 0.5f;

    private List<ShuffledPlayer> _tempPlayerShuffleQueue = new List<ShuffledPlayer>();
    private List<BasePlayerController> _tempBotShuffleQueue = new List<BasePlayerController>();

    public GameModeTeamBase()
      : base() { }

    [JsonIgnore]
    public override bool IsTeamBased => true;

    public override void OnPlayerAdded(BasePlayerController player) {
      base.OnPlayerAdded(player);

      if(GameInstance.IsCustom) {
        HandleCustomGameTeamPreference(player);
      } else {
        player.Team = GetTeamForPlayer(player);
      }
    }

    /// <summary>
    /// A requested team of 0 means auto-select. A requested team that already holds half the
    /// playlist's max players is overridden by auto-assignment. Any other requested team value is
    /// kept as it is.
    /// </summary>
    private void HandleCustomGameTeamPreference(BasePlayerController player) {
      var game = GameInstance;
      if((byte)player.Team == 0) {
        // If we're set to auto-select, do so.
        player.Team = GetTeamForPlayer(player);
        return;
      } else if (game.Playlist != null) {
        // Get the max player on any given team.
        int halfMaxPlayers = game.Playlist.MaxPlayers / 2;
        // Validate that the team isn't over max players.
        GetTeamCounts(out int team1TotalPlayerCount, out int team2TotalPlayerCount, out int team1BotCount, out int team2BotCount, player);
        if(player.Team == GameTeam.Team1) {
          // The joining player is excluded from the count, so with MaxPlayers 10 the request is
          // refused once five others are on Team1.
          if(team1TotalPlayerCount >= halfMaxPlayers) {
            // No room in the requested team, so auto-assign.
            player.Team = GetTeamForPlayer(player);
          }
        } else if(player.Team == GameTeam.Team2) {
          if(team2TotalPlayerCount >= halfMaxPlayers) {
            // No room in the requested team, so auto-assign.
            player.Team = GetTeamForPlayer(player);
          }
        }
      } else {
        Logger.LogWarning($"{nameof(HandleCustomGameTeamPreference)} called when game has no playlist! Auto assigning team");
        player.Team = GetTeamForPlayer(player);
      }
    }

    public override void Reset() {
      _tempPlayerShuffleQueue?.Clear();
      _tempBotShuffleQueue?.Clear();
      base.Reset();
    }

    /// <summary>
    /// Custom games return before the base shuffle runs, so their teams are never touched.
    /// </summary>
    public override void ShuffleTeams() {
      // Don't shuffle teams for custom games.
      if(GameInstance.IsCustom) {
        return;
      }

      base.ShuffleTeams();

      // Balance the teams, based on the lowest and highest player(range).
      var players = GameInstance.Players;
      // The random jitter is at most half the spread of human levels. With levels 4 to 20 the
      // range is 16, so each player gets up to 8 added, and players within 8 levels of each other
      // can swap order.
      float shiftMultiplier = CalculateHumanLevelRange(players) * ShufflingLevelShiftMultiplier;

      // Put humans at random points in the queue based on their level (higher levels are at the front).
      _tempPlayerShuffleQueue.Clear();
      _tempBotShuffleQueue.Clear();
      var rng = GameInstance.RNG;
      for (int j = 0; j < players.Count; j++) {
        var p = players[j];
        if (p.IsHuman) {
          // The jitter is never negative, so it can only move a player later in the ascending
          // queue.
          float shiftedLevel = (float)(p.LevelID + rng.NextDouble() * shiftMultiplier);
          var shuffledPlayer = new ShuffledPlayer(p, shiftedLevel);
          int insertIndex = 0;
          for (int i = 0; i < _tempPlayerShuffleQueue.Count; i++) {
            // The scan stops at the first entry with a strictly higher value. Equal values go
            // after existing ones, which keeps the queue sorted ascending by shifted level.
            if (_tempPlayerShuffleQueue[i].ShiftedLevel > shuffledPlayer.ShiftedLevel) {
              break;
            }
            insertIndex += 1;
          }
          _tempPlayerShuffleQueue.Insert(insertIndex, shuffledPlayer);
        } else {
          _tempBotShuffleQueue.Add(p);
        }
      }

      // Roll a dice to see which team to go to first.
      bool isTeam1 = rng.NextDouble() < 0.5;
      for (; _tempPlayerShuffleQueue.Count > 0;) {
        var picked = _tempPlayerShuffleQueue[0];
        _tempPlayerShuffleQueue.RemoveAt(0);
        picked.Player.SwitchTeam(isTeam1 ? GameTeam.Team1 : GameTeam.Team2);
        isTeam1 = !isTeam1;
      }
      // Bots continue the same alternation where the humans stopped. An odd number of humans
      // therefore gives the smaller side the first bot.
      for (; _tempBotShuffleQueue.Count > 0;) {
        var picked = _tempBotShuffleQueue[0];
        _tempBotShuffleQueue.RemoveAt(0);
        picked.SwitchTeam(isTeam1 ? GameTeam.Team1 : GameTeam.Team2);
        isTeam1 = !isTeam1;
      }
    }

    /// <summary>
    /// Only humans are counted. With no humans the result is int.MinValue minus int.MaxValue, which
    /// wraps to 1 in unchecked arithmetic, but the shuffle has no one to jitter in that case.
    /// </summary>
    private static float CalculateHumanLevelRange(List<BasePlayerController> players) {
      int lowest = int.MaxValue;
      int highest = int.MinValue;
      for (int i = 0; i < players.Count; i++) {
        if (!players[i].IsHuman) {
          continue;
        }
        if (players[i].LevelID > highest) {
          highest = players[i].LevelID;
        }
        if (players[i].LevelID < lowest) {
          lowest = players[i].LevelID;
        }
      }
      return highest - lowest;
    }

    /// <summary>
    /// A GoalLimit of 0 means the game never ends on score.
    /// </summary>
    public override bool IsGoalReached() {
      if (ModeInfo.GoalLimit == 0) {
        // No goal limit.
        return false;
      }
      return Team1Score >= ModeInfo.GoalLimit || Team2Score >= ModeInfo.GoalLimit;
    }

    public override bool IsTied() {
      return Team1Score == Team2Score;
    }

    /// <summary>
    /// Adds to the base weight for each living ally. Allies within 5 units give up to 10, falling
    /// to 0 at 5 units. Allies between 5 and 50 units give distSqr / 100, from 0.25 up to 25.
    /// Anyone farther adds 0.5.
    /// </summary>
    public override float GetSpawnWeight(BasePlayerController player, PlayerSpawnAnchor spawnAnchor) {
      float weight = base.GetSpawnWeight(player, spawnAnchor);

      float penalty = 0;
      for (int i = 0; i < GameInstance.Players.Count; i++) {
        var otherPlayer = GameInstance.Players[i];
        if (otherPlayer == player) {
          // Don't ruin the spawn weight based on ourselves.
          continue;
        }
        if (otherPlayer.ControlledEntity == null) {
          continue;
        }
        if (otherPlayer.ControlledEntity is IDamageable hp && !hp.IsAlive) {
          // Player is in the process of respawning.
          continue;
        }
        if (!otherPlayer.CompareTeam(player)) {
          // OBVIOUSLY don't count enemies.
          continue;
        }
        float distSqr = (otherPlayer.ControlledEntity.Position - spawnAnchor.Position).SquareMagnitude;
        if (distSqr < 25) {
          //  Allies within 5 units add a large positive penalty to our weight
          penalty += (1 - distSqr * 0.2f) * 10f;
        } else if (distSqr < 2500) {
          //  and allies within 50 add a small penalty.
          penalty += distSqr * 0.01f;
        } else {
          // Outside of 50 units, there is also a negligible penalty for all allies that are alive: respawn arbitrarily.
          penalty += 0.5f;
        }
      }

      return penalty + weight;
    }

    private void LogTeams() {
      var team1Builder = new StringBuilder("Team 1: ");
      var team2Builder = new StringBuilder("Team 2: ");
      for (int i = 0; i < GameInstance.Players.Count; i++) {
        var player = GameInstance.Players[i];
        if (player.CompareTeam(GameTeam.Team1)) {
          team1Builder.Append(player.Name + " ");
        } else {
          team2Builder.Append(player.Name + " ");
        }
      }

      Logger.Log($"-------------------------------------------------");
      Logger.Log($"{team1Builder}");
      Logger.Log($"{team2Builder}");
      Logger.Log($"-------------------------------------------------");
    }

    /// <summary>
    /// Priority order: fewest total players, then the team with more bots when totals are equal,
    /// then a clanmate's team, then lower total human Valor, then a coin flip.
    /// </summary>
    public virtual GameTeam GetTeamForPlayer(BasePlayerController player) {
      GetTeamCounts(out int team1TotalPlayerCount, out int team2TotalPlayerCount, out int team1BotCount,
        out int team2BotCount, player);

      if(team1TotalPlayerCount != team2TotalPlayerCount) {
        return team1TotalPlayerCount < team2TotalPlayerCount ? GameTeam.Team1 : GameTeam.Team2;
      } else if(team1BotCount != team2BotCount) {
        // Prefer team with the bot player, if there's a bot.
        return team1BotCount > team2BotCount ? GameTeam.Team1 : GameTeam.Team2;
      }

      if (player.ClanID != 0) {
        // If we have a clan, try to find one that matches to put us on that team.
        for (int i = 0; i < GameInstance.Players.Count; i++) {
          if (GameInstance.Players[i] != player && GameInstance.Players[i].ClanID == player.ClanID) {
            // Returns the first clanmate found, even one whose team is not yet set.
            return GameInstance.Players[i].Team;
          }
        }
      }

      // Split teams for balancing reasons.
      int team1Valor = 0;
      int team2Valor = 0;
      for (int i = 0; i < GameInstance.Players.Count; i++) {
        var p = GameInstance.Players[i];
        if (p.IsHuman) {
          if (p.Team == GameTeam.Team1) {
            team1Valor += p.Valor;
          } else {
            team2Valor += p.Valor;
          }
        }
      }
      if (team1Valor != team2Valor) {
        return team1Valor < team2Valor ? GameTeam.Team1 : GameTeam.Team2;
      }

      // We could not determine a team for this player, so roll the dice randomly.
      return GameInstance.RNG.Next(0, 2) == 0 ? GameTeam.Team1 : GameTeam.Team2;
    }

    /// <summary>
    /// Players on neither Team1 nor Team2 are not counted.
    /// </summary>
    private void GetTeamCounts(out int team1TotalPlayerCount, out int team2TotalPlayerCount, out int team1BotCount, out int team2BotCount, BasePlayerController playerToIgnore = null) {
      team1TotalPlayerCount = 0;
      team2TotalPlayerCount = 0;
      team1BotCount = 0;
      team2BotCount = 0;
      var players = GameInstance.Players;
      int count = players.Count;
      for (int i = 0; i < count; i++) {
        var p = players[i];

        if (p == playerToIgnore) {
          // Don't count the given player; they might be moving teams.
          continue;
        }

        if (p.Team == GameTeam.Team1) {
          team1TotalPlayerCount += 1;
          if (!p.IsHuman) {
            team1BotCount += 1;
          }
        } else if (p.Team == GameTeam.Team2) {
          team2TotalPlayerCount += 1;
          if (!p.IsHuman) {
            team2BotCount += 1;
          }
        }
      }
    }

  }
}
