using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NorviRio.Data;
using Neon.Core;
using Neon.Core.GameEngine;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Core {
  public class BombPickup : PickupBase {

    public const int EXPLOSION_PROJECTILE_ID = 1013;

    public GameTeam Team;
    private GameEntityReference<CharacterEntity> _lastHolder;

    // Pulled from the database
    protected Source.Core.WebServices.Data.Weapon _explosion;
    // Pulled from the table
    protected ProjectileEntity _projectileTemplate;

    private double _targetResetTime;
    private bool _exploded;

    private List<BombCapturePointEntity> _bombCapturePoints = new List<BombCapturePointEntity>();

    public BombPickup()
      : base() {
      _pickupType = SpawnItemType.Bomb;
    }

    public override void Release() {
      ObjectPool<BombPickup>.Return(this);
    }

    public override void Reset() {
      _lastHolder = new GameEntityReference<CharacterEntity>(null);
      _targetResetTime = 0;
      base.Reset();
    }

    public override void OnStart() {
      base.OnStart();

      // Get the info the database has for our bomb explosion and where to find our entity.
      _explosion = GameInstance.GameData.GetWeapon(EXPLOSION_PROJECTILE_ID);
      _projectileTemplate = Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate");
      _exploded = false;
    }

    public override void OnServerUpdate(float dt) {
      base.OnServerUpdate(dt);
      if (_exploded) {
        return;
      }

      // A reset time of 0 means no countdown is running. Once the time passes, the bomb explodes
      // and sets _exploded, which stops all later updates.
      if (_targetResetTime > 0) {
        // If we're supposed to reset...
        if (Engine.NetworkTime >= _targetResetTime) {
          // BLOW UP
          ExplodeBomb();
        }
      }

      if (GameInstance.GameArena.KillHeightAnchor != null) {
        // Kill over a certain height, so the bomb does not fall out of bounds.
        if (Position.Y < GameInstance.GameArena.KillHeightAnchor.Position.Y) {
          // Below the kill height the bomb despawns right away, without exploding.
          OnPickupDespawn();
          Engine.ServerContext.Despawn(this);
          Destroy();
        }
      }

      CharacterEntity c = _lastHolder.Get();
      if (c != null) {
        // If applicable, check if this bomb has been brought to the right capture point.
        _bombCapturePoints.Clear();
        GameInstance.GetEntitiesOfType<BombCapturePointEntity>(_bombCapturePoints);
        for (int i = 0; i < _bombCapturePoints.Count; i++) {
          if (!c.Owner.CompareTeam(_bombCapturePoints[i].Team)) {
            // Not friendly; don't try, since we're waiting for our player to respawn.
            continue;
          }
          float distSqr = (_bombCapturePoints[i].Position - Position).SquareMagnitude;
          // Uses a squared distance of 2, about 1.41 units, and not the capture point's own
          // radius.
          if (distSqr < 2) {
            // Capture point acknolwedges that points should be given.
            ((ILogicalEntity)GameInstance.GameMode).SendMessage(new PlayerCapturedBombMessage() { Character = c, CapturePoint = _bombCapturePoints[i] });
            // AND DESPAWN.
            Engine.ServerContext.Despawn(this);
            Destroy();
            return;
          }
        }
      }
    }

    public override CloneType CloneEntity<CloneType>() {
      BombPickup p = base.CloneEntity<BombPickup>();
      p.Team = Team;
      return p as CloneType;
    }

    public override bool CanPickUp(IPlayableEntity pawn) {
      if (_exploded) {
        return false;
      }

      // Pawns on the bomb's own team cannot pick it up.
      if (pawn is IOwnableEntity o && o.Owner.CompareTeam(Team)) {
        return false;
      }
      if (pawn is CharacterEntity c && !c.CanPickUpBomb) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// The despawn is set 1 second after the explosion, so the explosion can fire before the entity
    /// is removed.
    /// </summary>
    public void SetResetTime(float time) {
      DespawnTime = Engine.NetworkTime + time + 1;
      _targetResetTime = Engine.NetworkTime + time;
    }

    public void SetHolder(CharacterEntity holder) {
      _lastHolder = new GameEntityReference<CharacterEntity>(holder);
    }

    public override void OnPickedUp(IPlayableEntity pawn) {
      base.OnPickedUp(pawn);
      ((ILogicalEntity)pawn).SendMessage<GrabBombMessage>(new GrabBombMessage());
    }

    private void ExplodeBomb() {
      FireProjectile(true, _explosion);

      // Messy way to do this lmao; wanted to put this in the weapon system but.
      DataWriter writer = Engine.ServerContext.BeginMessage((ushort)AlertMessages.OnBombExploded);
      writer.WriteUInt32(NetworkID.Value);
      Engine.ServerContext.EndMessage(writer, QoSChannel.ReliableOrdered);

      _exploded = true;
    }

    [SuppressMessage("Code Smell", "S1066:Collapsible \"if\" statements should be merged", Justification = "<Pending>")]
    protected void FireProjectile(bool isServer, Source.Core.WebServices.Data.Weapon weaponInfo) {
      if (isServer) {
        ProjectileEntity proj = GameInstance.Instantiate<ProjectileEntity>(_projectileTemplate);
        Vector2D pos = Position;
        // The explosion is credited to the last holder's owner, or to no one if there was no
        // holder.
        BasePlayerController playerController = _lastHolder.Get()?.Owner;
        proj.Position = pos;
        proj.SetWeaponInfo(weaponInfo);
        proj.IsDoubleDamage = false;
        proj.Fire(playerController, Angle, 1, false, false);
      }
    }
  }
}
