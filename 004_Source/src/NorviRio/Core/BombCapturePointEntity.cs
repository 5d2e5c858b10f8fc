/*
 * Runs a bomb capture point on the server. Each server update it scans the game's pawns for
 * characters carrying the bomb whose owner's team overlaps this point's team. When one is inside
 * the radius, it sends a PlayerCapturedBombMessage to the game mode and clears the carrying flag.
 * The team starts as GameTeam.All, is sent to clients as four bits of net state, and is shown by
 * the client's debug label.
 */
using NorviRio.Data;
using Neon.Core;
using Neon.Core.IO;
using Newtonsoft.Json;

namespace NorviRio.Core {
  public class BombCapturePointEntity : PropEntity<BombCapturePointEntity, BombCapturePointNetState> {

    private GameTeam _team;

    public float CAPTURE_POINT_RADIUS = 2;

    public BombCapturePointEntity() { }

    [JsonIgnore]
    public GameTeam Team {
      get => _team; set {
        _team = value;
      }
    }

    public override void OnStart() {
      base.OnStart();
      Team = GameTeam.All;
    }

    public override void OnServerUpdate(float dt) {
      base.OnServerUpdate(dt);

      var pawns = GameInstance.Pawns;
      for (int i = 0, count = pawns.Count; i < count; i++) {
        var pawn = pawns[i];
        if (!(pawn is CharacterEntity c) || !c.IsCarryingBomb || !this.CompareTeam(c.Owner.Team)) {
          continue;
        }
        float distSqr = (Position - c.Position).SquareMagnitude;
        // Squared distances avoid a square root: with the default radius 2, a carrier must be
        // closer than 2 units (distSqr below 4).
        if (distSqr < CAPTURE_POINT_RADIUS * CAPTURE_POINT_RADIUS) {
          ((ILogicalEntity)GameInstance.GameMode).SendMessage(new PlayerCapturedBombMessage() { Character = c, CapturePoint = this});
          c.IsCarryingBomb = false;
        }
      }
    }

    public override StateType GetEntityState<StateType>(Neon.Core.Server.IServerClient targetClient, bool isInitialState) {
      StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);
      // The mask keeps only the low four bits of the team, so team bits above those are not sent.
      state.Team = (uint)_team & 0xF;
      return state;
    }

    public override void SetEntityState(BombCapturePointNetState state, double timestamp) {
      base.SetEntityState(state, timestamp);
      _team = (GameTeam)state.Team;
    }

    public override void DrawDebugOverlay() {
      base.DrawDebugOverlay();

      if (Context == GameContext.Client) {
        DebugDrawer.DrawLabel(Position.X, Position.Y, _team.ToString());
      }
    }

    public bool CompareTeam(GameTeam team) {
      // Teams act as bit flags, so a point matches every team that shares at least one bit with
      // its own.
      return ((byte)_team & (byte)team) != 0;
    }
  }
}
