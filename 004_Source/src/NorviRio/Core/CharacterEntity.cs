using System.Collections.Generic;
using System.Threading;
using NorviRio.Core.Utils;
using NorviRio.Data;
using Neon.Core;
using Neon.Core.Entities;
using Neon.Core.GameEngine;
using Neon.Core.Server;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
/// <summary>
/// The message handlers declared here are the entry points for pickups and damage, and the
/// collision interfaces are answered from the main simulation context's circle.
/// </summary>
public class CharacterEntity : PlayableEntity<CharacterEntity, CharacterEntityNetState, CharacterEntity.InputFrameMeta, CharacterEntity.CharacterEntityFrame>,
    IDamageable, IShieldable, ICollider, IFlyingEntity, IWeaponHolder, IRespawnable, IPerkCharger, ITargetable, ICircleTestable, IAimingEntity,
    IMessageHandler<FillHealthMessage>, IMessageHandler<FillShieldsMessage>, IMessageHandler<FillPerkChargeMessage>,
    IMessageHandler<DoubleDamageMessage>, IMessageHandler<InvisibilityMessage>, IMessageHandler<GrabBombMessage>, IMessageHandler<GrabFuelCellMessage>,
    IMessageHandler<DamageMessage>,
    ICircleSweepTest, IRaycastable, IPointTestable, IMoveableEntity, ILogicalEntity, INetworkedEntity
{
    /// <summary>
    /// One snapshot of the predicted state per input frame. GetFrame and SetFrame move it to and
    /// from the main context, StoreFrame and ReadFrame map it to the net state, and
    /// InterpolateFrame and CompareDesync work on pairs of it. Dead is filled by GetFrame and
    /// ReadFrame but SetFrame does not apply it.
    /// </summary>
    public struct CharacterEntityFrame
    {
        public Vector2D Position;
        public Vector2D Velocity;
        public bool Dead;
        public float JetFuel;
        public bool WasGrounded;
        public bool WasSliding;
        public bool WasTouchingJumper;
        public bool IsCarryingBomb;
        public bool IsStunned;
        public bool IsSuperspeed;
        public bool IsGhosted;
        public float LookAngle;
    }

    /// <summary>
    /// Extra data kept beside each stored input frame. StorePush adds pushes to AddForce, and
    /// UpdateContext adds it to velocity only on replay frames, so a push replays at the frame
    /// where it first happened.
    /// </summary>
    public struct InputFrameMeta
    {
        public Vector2D AddForce;
    }

    // Empirically determined net variables
    private const float DesyncThreshold               = 0.0001f;
    /// <summary>
    /// Also a squared length: a force longer than 10 units (10² = 100) clears WasGrounded in
    /// AddForce and in the queued-force step, so large pushes lift the character off the ground.
    /// </summary>
    private const float ForceUngroundSquaremagnitude  = 100.0f;
    private const float CeilingSlideBoost             = 1.0f;
    private const float JumpHorzBoost                 = 0.25f;
    private const float JumpVertReduction             = 0.25f;
    private const float VelocityDampener              = 10.0f;
    private const float CeilingDampener               = 5.0f;
    private const float VerticalSpeedLimitMultiplier  = 3.0f;
    private const float GravityFallMultiplier         = 0.5f;
    private const float DodgeSpeedLimitMultiplier     = 2.0f;
    private const float StunWeight                    = 2.0f;
    private const float BombWeight                    = 1.5f;
    /// <summary>
    /// Weights are summed in GetTotalWeight and subtracted from speeds, so this negative weight
    /// raises the limits: a weapon weight of 1 with superspeed gives -1, and ModifySpeed(10, -1)
    /// returns 11.
    /// </summary>
    private const float SuperspeedWeight              = -2.0f;
    /// <summary>
    /// After damage, a health value at or below -50 marks the character as gibbed when the damage
    /// allows gibbing: 30 health taking 90 damage ends at -60 and gibs.
    /// </summary>
    private const int   GibHealthThreshold            = -50;
    /// <summary>
    /// OnServerUpdate keeps the character ghosted for this many seconds after _scheduleRespawnTime,
    /// which Respawn sets to the spawn moment.
    /// </summary>
    private const float SpawnGhostTime                = 1.5f;
    /// <summary>
    /// GetEntityState reports IsDodging for this many seconds after _timeDodged.
    /// </summary>
    private const float DodgeStateTime                = 0.2f;
    /// <summary>
    /// Compared against GameInstance.RNG.NextDouble() with &lt;=, and only after the gib,
    /// falling-speed and weapon checks in the damage handler have passed.
    /// </summary>
    private const float JetpackDeathChance            = 0.2f; // 20%
    /// <summary>
    /// Compared with squared distances to other players' entities, so no square root is needed.
    /// </summary>
    private const float JetpackDeathMinSqrDistance    = 9.0f; // 3 units, less sqrt
    /// <summary>
    /// After damage with SelfHeal active, regeneration resumes after this delay instead of the
    /// config HealthRegenDelay.
    /// </summary>
    private const float SelfHealRegenDelay            = 2.0f;
    /// <summary>
    /// Scales the per-second regeneration in OnServerUpdate while SelfHeal is active.
    /// </summary>
    private const float SelfHealRegenMultiplier       = 2.0f;
    /// <summary>
    /// Ignite sets the burn to end this many seconds later, and every ignite restarts the
    /// countdown, so repeated heat while burning keeps the fire going.
    /// </summary>
    private const float IgnitionTime                  = 2.0f;
    /// <summary>
    /// The two airstrike weapon IDs are passed straight to GameInstance.StartAirstrike by
    /// ApplyPerk.
    /// </summary>
    private const int   AirstrikeRocketWeaponID       = 1004;
    private const int   AirstrikeNapalmWeaponID       = 1019;
    /// <summary>
    /// DropPickup gives a dropped item half the character's velocity plus a random X in [-5, 5] and
    /// a Y of 8 + [-4, 4], that is [4, 12]; bomb drops use only the X spread and a flat 8.
    /// </summary>
    private const float PickupDropVelocityInheritance = 0.5f;
    private const float PickupDropExplosionForceX     = 5.0f;
    private const float PickupDropExplosionForceY     = 8.0f;
    private const float PickupDropExplosionForceYRand = 4.0f;
    /// <summary>
    /// Upward velocity is damped in ApplyInput once the character is within 4 units of the arena's
    /// top bound.
    /// </summary>
    private const float MapCeilingY                   = 4f;
    /// <summary>
    /// Speed of a thrown bomb along the aim direction when the fire button is released while
    /// holding it.
    /// </summary>
    private const float BombThrowForce                = 15f;
    /// <summary>
    /// Share of the character's velocity given to the jetpack-death projectile in
    /// SpawnJetpackDeath.
    /// </summary>
    private const float JetpackDeathVelocityInheritance = 0.25f;
    /// <summary>
    /// When the owner's consecutive deaths reach 3, Respawn adds 50 shield through
    /// FillShieldsMessage on top of ShieldSpawn, capped at MaxShield.
    /// </summary>
    private const int   PityShieldDeathThreshold      = 3;
    private const int   PityShieldAmount              = 50;
    /// <summary>
    /// Self damage is scaled and truncated to int: a 40-damage self hit becomes 30. The push is
    /// doubled in the same branch.
    /// </summary>
    private const float SelfHitDamageMultiplier       = 0.75f;
    private const float SelfHitForceMultiplier        = 2.0f;
    /// <summary>
    /// Set as both weapon contexts' Multiplier while TriggerHappy is active and reported by
    /// WeaponRegenMultiplier.
    /// </summary>
    private const float TriggerHappyRechargeMultiplier = 0.6f;

    /// <summary>
    /// Looked up in GameData by SpawnJetpackDeath.
    /// </summary>
    public const int JETPACK_DEATH_WEAPON_ID = 1001;
    /// <summary>
    /// Angles are in degrees; Respawn picks one of these two by which half of the arena the spawn
    /// point is in.
    /// </summary>
    public const float FACING_RIGHT_ANGLE = 0f;
    public const float FACING_LEFT_ANGLE = 180f;
    
    // Tuning parameters
    public float GroundFriction;
    /// <summary>
    /// GroundFriction above and AirFriction are decelerations in units per second per second,
    /// picked by WasGrounded in ApplyFriction and GetDecelerationDistance.
    /// </summary>
    public float AirFriction;
    /// <summary>
    /// In degrees; ApplySliding converts it to radians and lowers it to 65% while already sliding.
    /// </summary>
    public float SlopeSlideThreshold;
    public float SlopeSlideFactorGround;
    public float SlopeSlideFactorCeiling;
    public float MaxStepDown;
    /// <summary>
    /// Seconds for a desync correction blend: _correctionT grows by dt / CorrectionTime, so 0.25 s
    /// at dt = 1/60 takes 15 frames. It must not be zero.
    /// </summary>
    public float CorrectionTime;
    public float MaxInterpolationDistance;

    /// <summary>
    /// While ignited, UpdateIgnition deals FlameDamageAmount each time FlameDamageInterval seconds
    /// have built up.
    /// </summary>
    public int   FlameDamageAmount;
    public float FlameDamageInterval;
    /// <summary>
    /// GetWeaponOffset returns ShootVerticalOffset for bullet and rocket stances and
    /// ThrowVerticalOffset for bomb stances, as the shot origin's height above the center.
    /// </summary>
    public float ShootVerticalOffset;
    public float ThrowVerticalOffset;

    /// <summary>
    /// Cleared in PreUpdate and set near the end of ProcessInputFrame; AddForce applies a force at
    /// once when it is set and queues the force otherwise.
    /// </summary>
    private bool _updatedThisFrame;
    /// <summary>
    /// The main context holds the real simulated state. The secondary one is only stepped during a
    /// correction blend, carrying on the prediction that was replaced.
    /// </summary>
    private SimContext _mainContext;
    private SimContext _secondaryContext;
    /// <summary>
    /// Blend factor from 0 to 1 between the secondary and main context positions.
    /// </summary>
    private float _correctionT;
    /// <summary>
    /// Reused for every jumper query so ApplyJumpers does not allocate each frame.
    /// </summary>
    private List<JumpAnchor> _tempJumpAnchors = new List<JumpAnchor>();
    private double _timeDied;

    /// <summary>
    /// Last processed input. UpdateWeapon uses it to spot the fire-release edge, GetEntityState
    /// sends its movement flags, and on other players' clients SetEntityState fills it for
    /// extrapolation.
    /// </summary>
    private PlayerInputState _prevInput;
    /// <summary>
    /// Aim angle from the last input processed while not ghosted; GetShootPos uses it.
    /// </summary>
    private float _currentAimAngle;
    /// <summary>
    /// Shared by both weapon contexts and reseeded with the shot ID in GetNextShotID, in OnStart,
    /// and when the owner adopts the server's shot sequence.
    /// </summary>
    private IRandom _rng = new XORShiftRNG(100u);
    
    // Assets (does not synchronized)
    private WeaponContext _primaryWeaponContext;
    private WeaponContext _secondaryWeaponContext;
    /// <summary>
    /// False selects the primary weapon context and true the secondary.
    /// </summary>
    private bool _selectedWeapon;
    private ProjectileEntity _projectileTemplate;
    /// <summary>
    /// Filled in OnStart from named entity templates; ApplyPerk looks up the robot perks here.
    /// </summary>
    private Dictionary<PerkType, SentryRobotBase> _robotTemplateMap;

    // Networked states
    private float _health;
    private bool  _isGib;
    private int   _shield;
    /// <summary>
    /// Filled to MaxSuperShield by the SuperShield perk and drained before the normal shield.
    /// </summary>
    private int   _superShield;
    private float _jetFuel;
    /// <summary>
    /// Network time after which fuel regenerates; each ConsumeFuel call pushes it forward.
    /// </summary>
    private double _fuelRegenTime;
    /// <summary>
    /// Network time after which health regeneration may run; every hit that reaches health pushes
    /// it forward.
    /// </summary>
    private double _healthRegenTime;
    /// <summary>
    /// After a death this is the time to respawn; after OnStart or Respawn it is the spawn moment,
    /// which CanTakeDamage and the ghost window measure from.
    /// </summary>
    private double _scheduleRespawnTime;
    /// <summary>
    /// Heat builds toward 1 and is cleared once _ignitionTimer passes without new heat.
    /// </summary>
    private float _ignitionHeat;
    private double _ignitionTimer;
    private float _flameDamageTimer;
    private bool  _isIgnited;
    private GameEntityReference<BasePlayerController> _ignitionInstigator;
    /// <summary>
    /// Held as entity references and resolved with Get when needed.
    /// </summary>
    private GameEntityReference<BasePlayerController> _killer;
    private Weapon                _killerWeapon;
    private Weapon                _ignitionWeapon;
    /// <summary>
    /// Network time when the stun ends; checked after each simulated frame.
    /// </summary>
    private double _stunRemoveTimer;
    private bool _isGhosted;
    private bool _hasDoubleDamage;
    private bool _hasSuperShield;
    private bool _hasSelfHeal;
    private bool _hasTriggerHappy;
    private double _doubleDamageExpireTime;
    private PerkType _activePerk;
    private double _activePerkExpireTime;
    private bool _isInvisible;
    private double _invisibleExpireTime;
    /// <summary>
    /// A byte, so the sequence wraps from 255 to 0.
    /// </summary>
    private byte  _shotID;
    /// <summary>
    /// Starts at -100 so CanDodge is true right after spawn.
    /// </summary>
    private double _timeDodged;

    /// <summary>
    /// Read from the arena's top bound in OnStart and used for ceiling damping.
    /// </summary>
    private float _arenaCeilingY;
    private Vector2D _groundNormal;

    /// <summary>
    /// Forces that arrive before this frame's input is processed are summed here and added after
    /// the step.
    /// </summary>
    private bool _hasQueuedForceAdd;
    private Vector2D _queuedForceAdd = Vector2D.Zero;

    private TargetSlotManager _slots = new TargetSlotManager();

    // Serialized tuning parameters
    [Newtonsoft.Json.JsonIgnore]
    public bool AllowHealthRecharge = true;
    [Newtonsoft.Json.JsonIgnore]
    public int MinHealth;
    [Newtonsoft.Json.JsonIgnore]
    public bool SuppressRespawn;
    [Newtonsoft.Json.JsonIgnore]
    public bool DisableSelfDamage;
    [Newtonsoft.Json.JsonIgnore]
    public bool DisableAddForce;
    [Newtonsoft.Json.JsonIgnore]
    public bool InfiniteJetpack;
    /// <summary>
    /// Time of the latest local shot. SetEntityState only adopts the server's shot sequence once
    /// this is older than its latency allowance.
    /// </summary>
    private double _timeLastModifiedShootCount;
    private bool _isJetpackDeath;
    /// <summary>
    /// Starts at -1 so a bomb can be picked up from the start; CanPickUpBomb needs more than 1
    /// second since the last throw.
    /// </summary>
    private double _timeThrewBomb;
    /// <summary>
    /// One is added per GrabFuelCellMessage with no limit; all are dropped on death and sent to
    /// clients as a byte.
    /// </summary>
    private int _fuelCellsCarried;

    // Events
    public event TookDamageHandler OnTookDamage;


    // Accessors
    [Newtonsoft.Json.JsonIgnore]
    public bool CanTakeDamage
    {
        get 
        {
            // On the server in the FTUE mode damage is always allowed. Otherwise the character
            // must be alive and past spawn invincibility: respawned at t = 10 with
            // SpawnInvincibility 2, hits count from t = 12.
            if (Context == GameContext.Server && GameInstance.GameMode is GameModeFTUE)
                return true;
            // Uses >=, so damage is accepted from the exact end of the invincibility window.
            return IsAlive && Engine.NetworkTime >= _scheduleRespawnTime + GameInstance.Config.SpawnInvincibility; 
        }
    }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsAlive { get { return _health > 0.0f; } }
    [Newtonsoft.Json.JsonIgnore]
    public GameTeam Team { get { return Owner?.Team ?? GameTeam.None; } }
    [Newtonsoft.Json.JsonIgnore]
    public double TimeDied { get { return _timeDied; } }
    [Newtonsoft.Json.JsonIgnore]
    public float HealthPercent { get { return _health / GameInstance.Config.HealthMax; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsFullHealth { get { return _health >= GameInstance.Config.HealthMax; } }
    [Newtonsoft.Json.JsonIgnore]
    public float ShieldPercent { get { return _shield / GameInstance.Config.ShieldMax; } }
    [Newtonsoft.Json.JsonIgnore]
    public float SuperShieldPercent { get { return (float)_superShield / (float)MaxSuperShield; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsFullShields { get { return _shield >= GameInstance.Config.ShieldMax; } }

    [Newtonsoft.Json.JsonIgnore]
    public override Vector2D Velocity
    {
        // Reads and writes the main context, so the velocity seen by others is the predicted one
        // rather than a blended one.
        get { return _mainContext.Velocity; }
        set { _mainContext.Velocity = value; }
    }
    [Newtonsoft.Json.JsonIgnore]
    public Vector2D ContextPosition { get { return _mainContext.Character.Position; } }
    [Newtonsoft.Json.JsonIgnore]
    public float CurrentFuelPercent { get { return _jetFuel / GameInstance.Config.FuelMax; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsGrounded { get { return _mainContext.WasGrounded; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsTouchingCeiling { get { return _mainContext.Character.HitCeiling; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool HasTouchedJumper { get { return _mainContext.WasTouchingJumper; } }
    /// <summary>
    /// Set on the client by ApplyJumpers when a jumper is first touched.
    /// </summary>
    public JumpAnchor TouchedJumper { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public bool CanChargePerk
    {
        get
        {
            if (_activePerk != PerkType.None)
                return false; // Don't allow recharge if the player has an active perk
            if (Owner.CanUsePerk())
                return false; // Don't allow recharge if the player can activate a perk
            return true;
        }
    }
    [Newtonsoft.Json.JsonIgnore]
    public PlayerInputState InputState { get { return _prevInput; } }
    [Newtonsoft.Json.JsonIgnore]
    public Weapon EquippedWeaponInfo { get { return EquippedWeaponContext.WeaponInfo; } }
    /// <summary>
    /// Returns 0 when the equipped context has no weapon.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int EquippedWeaponID { get { return EquippedWeaponInfo != null ? EquippedWeaponInfo.ID : 0; } }
    /// <summary>
    /// Picks by _selectedWeapon, which UpdateWeapon sets from input and SetEntityState sets on
    /// other players' clients.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public WeaponContext EquippedWeaponContext { get { return _selectedWeapon ? _secondaryWeaponContext : _primaryWeaponContext; } }
    [Newtonsoft.Json.JsonIgnore]
    public WeaponContext PrimaryWeaponContext { get { return _primaryWeaponContext; } }
    [Newtonsoft.Json.JsonIgnore]
    public Weapon PrimaryWeapon { get { return _primaryWeaponContext.WeaponInfo; } }
    [Newtonsoft.Json.JsonIgnore]
    public WeaponContext SecondaryWeaponContext { get { return _secondaryWeaponContext; } }
    [Newtonsoft.Json.JsonIgnore]
    public Weapon SecondaryWeapon { get { return _secondaryWeaponContext.WeaponInfo; } }
    [Newtonsoft.Json.JsonIgnore]
    public int Health { get { return (int)_health; } set { _health = value; } }
    [Newtonsoft.Json.JsonIgnore]
    public int Shield { get { return _shield; } }
    [Newtonsoft.Json.JsonIgnore]
    public int SuperShield { get { return _superShield; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsIgnited { get { return _isIgnited; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsStunned { get { return _mainContext.IsStunned; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsGhosted { get { return _isGhosted; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool DoubleDamageEnabled { get { return _hasDoubleDamage; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool SuperSpeedEnabled { get { return _mainContext.IsSuperspeed; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool SuperShieldEnabled { get { return _hasSuperShield; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool SelfHealEnabled { get { return _hasSelfHeal; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool TriggerHappyEnabled { get { return _hasTriggerHappy; } }
    [Newtonsoft.Json.JsonIgnore]
    public float WeaponRegenMultiplier { get { return _hasTriggerHappy ? TriggerHappyRechargeMultiplier : 1.0f; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsCarryingBomb { get { return _mainContext.IsCarryingBomb; } set { _mainContext.IsCarryingBomb = false; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool IsInvisible { get { return _isInvisible; } }
    [Newtonsoft.Json.JsonIgnore]
    public float PerkCharge { get { return Owner?.PerkCharge ?? 0f; } }
    [Newtonsoft.Json.JsonIgnore]
    public float TotalAggro { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public TargetSlotManager SlotManager { get { return _slots; } }
    [Newtonsoft.Json.JsonIgnore]
    public byte ShotID { get { return _shotID; } }
    [Newtonsoft.Json.JsonIgnore]
    public int MaxShield { get { return (int)GameInstance.Config.ShieldMax; } }
    /// <summary>
    /// Twice MaxShield, which is the config shield maximum cast to int.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int MaxSuperShield { get { return MaxShield * 2; } }
    [Newtonsoft.Json.JsonIgnore]
    public Vector2D GroundNormal { get { return _groundNormal; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool ForceJetpackDeath { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public bool CanDodge { get { return Engine.NetworkTime > _timeDodged + GameInstance.Config.DodgeInterval; } }
    [Newtonsoft.Json.JsonIgnore]
    public bool CanPickUpBomb { get { return Engine.NetworkTime > _timeThrewBomb + 1.0; } }
    [Newtonsoft.Json.JsonIgnore]
    public double ScheduleRespawnTime { get { return _scheduleRespawnTime; } }
    [Newtonsoft.Json.JsonIgnore]
    public float DodgeRechargeTime { get { return GameInstance.Config.DodgeInterval; } }
    [Newtonsoft.Json.JsonIgnore]
    public int FuelCells { get { return _fuelCellsCarried; } }
    [Newtonsoft.Json.JsonIgnore]
    public BasePlayerController Killer { get { return _killer.Get(); } }
    [Newtonsoft.Json.JsonIgnore]
    public Weapon KillerWeapon { get { return _killerWeapon; } }

    /// <summary>
    /// Sets the carry flag in the main context only and tells the game mode who has the bomb.
    /// </summary>
    public void ReceiveMessage(GrabBombMessage msg)
    {
        _mainContext.IsCarryingBomb = true;
        GameInstance.GameMode.SendMessage(new PlayerGrabbedBombMessage { Character = this });
    }

    /// <summary>
    /// Adds one carried cell and reports the grab for the owner's team.
    /// </summary>
    public void ReceiveMessage(GrabFuelCellMessage msg)
    {
        _fuelCellsCarried++;
        GameInstance.GameMode.SendMessage(new PlayerGrabbedFuelCellMsg { Team = Owner.Team });
    }

    /// <summary>
    /// Reworks the message's fields in place through a fixed pipeline: zero the hit for god mode or
    /// invincibility, push, adjust friendly and self hits, broadcast the hit, then apply heat and
    /// stun, shields, health and finally death. Because dmg is edited as it goes, each step sees
    /// the previous steps' changes.
    /// </summary>
    public void ReceiveMessage(DamageMessage dmg)
    {
        // A character whose Owner was cleared ignores hits entirely, including the push.
        if (Owner == null)
            return; // Dead character, do not process message

        // Only damage and stun are cleared here; the push below still applies, so invincible
        // characters are knocked back.
        if (Owner.GodMode || !CanTakeDamage)
        {
            dmg.Damage = 0;
            dmg.StunFactor = 0f;
        }

        // The push is added before friendly-fire handling, so teammates' shots still move the
        // character.
        AddForce(dmg.ForcePush);

        if (dmg.Instigator != null && Owner.CompareTeam(dmg.Instigator))
        {
            // Handle friendly fire
            if (Owner != dmg.Instigator) // Possible to receive projectiles as a friendly
            {
                // Zero out damage/stun for friendlies, do not bother with any effects or messages
                // Keep push to allow for chain reactions
                dmg.Damage = 0;
                dmg.StunFactor = 0f;
            }
            else
            {
                // Same-team hits from the owner are self hits: damage is scaled and truncated,
                // e.g. 40 becomes 30.
                dmg.Damage = (int)(dmg.Damage * SelfHitDamageMultiplier);
                dmg.ForcePush *= SelfHitForceMultiplier;
            }
        }

        // Covers hits with no player behind them, such as the kill volume or flames with no
        // instigator, and self hits.
        if (dmg.Instigator == null || dmg.Instigator == Owner) // Hit by non-player or by self
        {
            if (DisableSelfDamage) 
            {
                dmg.Damage = 0;
                dmg.StunFactor = 0f;
            }
        }

        // Sent before the alive check and even when damage was zeroed, so clients hear about every
        // hit. Receivers must read the fields in exactly this order; relative projectile position
        // is quantized to 0.1 and push to 0.01.
        var msgData = Engine.ServerContext.BeginMessage(ServerMessages.CHARACTER_HIT);
        msgData.WriteVarUInt16((ushort)dmg.Damage);
        msgData.WriteBool(true);
        msgData.WriteUInt16(Owner.PlayerID);
        msgData.WriteBool(dmg.Instigator != null);
        if (dmg.Instigator != null)
            msgData.WriteUInt16(dmg.Instigator.PlayerID);
        msgData.WriteBool(dmg.Projectile != null);
        if (dmg.Projectile != null)
        {
            msgData.WriteUInt32(dmg.Projectile.NetworkID.Value);
            Vector2D relPos = dmg.Projectile.Position - Position;
            msgData.WriteSingle(relPos.X, 0.1f);
            msgData.WriteSingle(relPos.Y, 0.1f);
        }
        msgData.WriteSingle(dmg.ForcePush.X, 0.01f);
        msgData.WriteSingle(dmg.ForcePush.Y, 0.01f);
        // Tags the hit with the last input sequence the server played for this character, which
        // the client uses to place it in its prediction.
        msgData.WriteUInt16(_serverLastPlayedInputSequence.Value); // For clientside prediction
        Engine.ServerContext.EndMessage(msgData, QoSChannel.SequencedOverOrdered);

        // A dying or dead character still gets the push and hit message but no heat, stun, shield
        // or health changes.
        if (_health <= 0f)
            return; // Dying/dead, do not process other stuff

        // Cleared after the broadcast, so the message still names the player while heat,
        // statistics and kill credit do not go to them.
        if (dmg.Instigator == Owner)
            dmg.Instigator = null; // Self damage doesn't count (but still applies to self)
        if (dmg.Heat > float.Epsilon)
            ApplyHeat(dmg.Heat, dmg.WeaponInfo, dmg.Instigator);
        if (dmg.StunFactor > float.Epsilon)
            ApplyStun(dmg.StunFactor);

        // Zero or negative damage stops here, after heat and stun were applied.
        if (dmg.Damage <= 0)
            return; // Don't damage
        
        // Damage is applied first to super shields, then to normal shield, then finally to health
        // EMPs bypass shields, and if the entity is not dead/gibbed, it drops to 0 health at the minimum

        if (dmg.StunFactor > float.Epsilon)
        {
            // EMP blasts reset shield to 0 without taking damage
            ConsumeFuel(GameInstance.Config.FuelMax);
            // This branch leaves dmg.Damage at full value, so a stunning hit drains all fuel,
            // wipes both shields and then hits health in full.
            _shield = 0;
            _superShield = 0;
        }
        else
        {
            // Superdamage pool
            _superShield -= dmg.Damage;
            // Worked example: super shield 20, shield 30, damage 45. The super shield goes to -25,
            // so 25 carries on and it resets to 0; the shield drops to 5 and the remaining damage
            // becomes 0, so the check below returns.
            if (_superShield < 0)
            {
                dmg.Damage = -_superShield;
                _superShield = 0;
            }
            else
            {
                dmg.Damage = 0;
            }

            // Normal shield
            _shield -= dmg.Damage;
            if (_shield < 0)
            {
                dmg.Damage = -_shield;
                _shield = 0;
            }
            else
            {
                dmg.Damage = 0;
            }
        }

        if (dmg.Damage == 0)
            return; // Shields absorbed damage

        _health -= dmg.Damage; // Apply to health
        // Clamps after the subtraction, so a nonzero MinHealth can stop the character from dying.
        if (MinHealth != 0)
            _health = MathUtils.Max(_health, MinHealth);
        if (OnTookDamage != null)
            OnTookDamage(dmg);
        if (dmg.Instigator != null)
        {
            // Update statistics
            Owner.UpdateDamageList(dmg.Instigator);
            dmg.Instigator.UpdateVictimList(Owner);
        }

        float healthRegenDelay;
        if (_hasSelfHeal)
            healthRegenDelay = SelfHealRegenDelay;
        else
            healthRegenDelay = GameInstance.Config.HealthRegenDelay;
        // Every hit that reaches health restarts the regeneration wait, 2 seconds with SelfHeal or
        // the config delay otherwise.
        _healthRegenTime = Engine.NetworkTime + healthRegenDelay;
        if (_health <= 0f)
        {
            // Set before health is clamped to 0 below, so the overkill amount is what decides
            // gibbing.
            _isGib = dmg.CanGib && _health <= GibHealthThreshold;
            bool shouldHandleDeath = !(GameInstance.GameMode is GameModeFTUE);
            // Jetpack deaths are only considered outside the FTUE mode and for damage from a
            // non-exploding weapon, so kill-volume hits with no weapon never cause one.
            if (shouldHandleDeath && dmg.WeaponInfo != null && !dmg.WeaponInfo.IsExploding)
            {
                // Try to spawn a jetpack-death projectile
                if (ForceJetpackDeath)
                {
                    // The forced path skips the gib, speed, chance and clearance checks and always
                    // cancels the gib.
                    _isGib = false;
                    SpawnJetpackDeath();
                }
                else if (!_isGib && 
                    Velocity.Y > -1f &&
                    GameInstance.RNG.NextDouble() <= JetpackDeathChance)
                {
                    // Verify a clear death circle
                    Vector2D lineStart = Position;
                    // Casts a ray 5 units straight up; any collider hit cancels the jetpack death.
                    Vector2D lineEnd = lineStart + new Vector2D(0f, 5f);
                    RayHit2D validDeathHit;
                    if (!GameInstance.GameArena.Raycast(ref lineStart, ref lineEnd, CollisionUtils.ALL_COLLIDERS, out validDeathHit)) // Inside ceiling, do not allow death
                    {
                        bool validDeath = true;
                        var players = GameInstance.Players;
                        // Another player with a controlled entity within 3 units cancels it too.
                        // The owner's own entry is skipped by player ID.
                        for (int i = 0; i < players.Count; i++)
                        {
                            var otherPlayer = players[i];
                            if (otherPlayer.PlayerID == Owner.PlayerID)
                                continue;
                            if (otherPlayer.ControlledEntity == null)
                                continue;
                            float sqrDistance = (Position - otherPlayer.ControlledEntity.Position).SquareMagnitude;
                            if (sqrDistance < JetpackDeathMinSqrDistance)
                            {
                                validDeath = false;
                                break;
                            }
                        }

                        if (validDeath)
                        {
                            // Don't notify about this death instant - de-sync resolution will take care of it
                            SpawnJetpackDeath();
                        }
                    }
                }
            }

            // Health is clamped to 0 once the gib flag has captured the overkill, so the net state
            // never carries a negative value.
            _health = 0f;

            // Handle charge shot death
            WeaponContext lastWeaponContext = EquippedWeaponContext;
            // If the equipped weapon charges shots, firing is stopped and the context updated with
            // zero time so a held charge is released, then each queued projectile is fired with
            // the weapon's base force.
            if (lastWeaponContext.WeaponInfo.ShootCharge > 0f)
            {
                lastWeaponContext.SetFire(false);
                lastWeaponContext.Update(0f); // Force a charge release
                WeaponQueuedProjectile charge;
                while (lastWeaponContext.DequeueProjectile(out charge))
                {
                    charge.Force = lastWeaponContext.WeaponInfo.ForceBase;
                    FireProjectile(Context == GameContext.Server, EquippedWeaponContext.WeaponInfo, charge);
                }
            }

            if (_hasDoubleDamage)
            {
                // The dropped pickup carries the original expiry time and the seconds left, so the
                // next holder gets only the remainder.
                DropPickup("DoubleDamagePickup", _doubleDamageExpireTime, (float)(_doubleDamageExpireTime - Engine.NetworkTime));
                _hasDoubleDamage = false;
            }

            if (_mainContext.IsCarryingBomb)
            {
                // The bomb gets a random sideways speed in [-5, 5] and an upward speed of 8, then
                // the carry flag is cleared.
                GameInstance.GameMode.SendMessage(new DropBombMessage{ 
                    DropFromPawn = this, 
                    Velocity = new Vector2D(((float)GameInstance.RNG.NextDouble() * 2.0f - 1.0f) * PickupDropExplosionForceX, PickupDropExplosionForceY) 
                });
                _mainContext.IsCarryingBomb = false;
            }

            // Fuel cells are dropped as pickups and the count is reset before the death is
            // reported.
            DropFuelCells();

            GameInstance.NotifyPlayerDeath(new PlayerDeathInfo
            {
                // We don't drop pickups here - that is handled in the client by extrapolating input
                // Neither do we notify the character about player deaths, the client begins extrapolating a player as soon as they die
                // The de-sync resolution doesn't have enough information to predict the damage from a death, so don't bother waiting that long
                Victim = Owner,
                Instigator = dmg.Instigator,
                Projectile = dmg.Projectile,
                WeaponInfo = dmg.WeaponInfo
            });
            // Killer and weapon are kept so GetEntityState can send them to the owner.
            _killer = new GameEntityReference<BasePlayerController>(dmg.Instigator);
            _killerWeapon = dmg.WeaponInfo;
            // The respawn delay comes from the game mode for this owner; OnServerUpdate respawns
            // once NetworkTime reaches it.
            _scheduleRespawnTime = Engine.NetworkTime + GameInstance.GameMode.GetRespawnTime(Owner);
            _timeDied = Engine.NetworkTime;
            // DisableActivePerk does not clear _activePerk; Respawn does that.
            if (_activePerk != PerkType.None)
                DisableActivePerk();

            // Marks the character grounded, which also keeps later grounded-based movement
            // branches stable while dead.
            _mainContext.WasGrounded = true; // Lock character to the ground, allowing them to play a death animation
        }
    }

    /// <summary>
    /// Does nothing at or above HealthMax and clamps the sum: at 90 of 100, an amount of 25 gives
    /// 100.
    /// </summary>
    public void ReceiveMessage(FillHealthMessage msg)
    {
        if (_health >= GameInstance.Config.HealthMax)
            return;

        _health += msg.Amount;
        if (_health > GameInstance.Config.HealthMax)
            _health = GameInstance.Config.HealthMax;
    }

    /// <summary>
    /// Only the normal shield is filled, capped at MaxShield; the super shield is untouched.
    /// </summary>
    public void ReceiveMessage(FillShieldsMessage msg)
    {
        if (_shield >= MaxShield)
            return;
        
        _shield += msg.Amount;
        if (_shield > MaxShield)
            _shield = MaxShield;
    }

    public void ReceiveMessage(FillPerkChargeMessage msg)
    {
        Owner.AddPerkCharge(msg.Amount);
    }

    /// <summary>
    /// A second pickup while active is ignored, so the expiry is not extended.
    /// </summary>
    public void ReceiveMessage(DoubleDamageMessage msg)
    {
        if (_hasDoubleDamage)
            return; // Already has double damage        
        
        _hasDoubleDamage = true;
        _doubleDamageExpireTime = Engine.NetworkTime + msg.Duration;
    }
    /// <summary>
    /// A second pickup while invisible is ignored, so the expiry is not extended.
    /// </summary>
    public void ReceiveMessage(InvisibilityMessage msg)
    {
        if (_isInvisible)
            return; // Already has invisibility
        
        _isInvisible = true;
        _invisibleExpireTime = Engine.NetworkTime + msg.Duration;
    }

    public override void SetOwner(BasePlayerController owner)
    {
        base.SetOwner(owner);
        // The look is taken from the owner's avatar when ownership changes.
        VisualID = owner.AvatarID;
    }
    /// <summary>
    /// Applies a frame to the main context only; Dead is not applied, and health comes from the net
    /// state instead.
    /// </summary>
    protected override void SetFrame(CharacterEntityFrame frame)
    {
        _mainContext.Character.Position = frame.Position;
        _mainContext.Velocity = frame.Velocity;
        _mainContext.WasGrounded = frame.WasGrounded;
        _mainContext.WasSliding = frame.WasSliding;
        _mainContext.WasTouchingJumper = frame.WasTouchingJumper;
        _mainContext.IsStunned = frame.IsStunned;
        _mainContext.IsCarryingBomb = frame.IsCarryingBomb;
        _mainContext.IsSuperspeed = frame.IsSuperspeed;
        _isGhosted = frame.IsGhosted;
        _jetFuel = frame.JetFuel;
        Angle = frame.LookAngle;
    }
    /// <summary>
    /// Dead is derived from health, since the frame itself holds no health value.
    /// </summary>
    protected override CharacterEntityFrame GetFrame()
    {
        return new CharacterEntityFrame
        {
            Position = _mainContext.Character.Position,
            Velocity = _mainContext.Velocity,
            JetFuel = _jetFuel,
            Dead = !IsAlive,
            WasGrounded = _mainContext.WasGrounded,
            WasSliding = _mainContext.WasSliding,
            WasTouchingJumper = _mainContext.WasTouchingJumper,
            IsStunned = _mainContext.IsStunned,
            IsCarryingBomb = _mainContext.IsCarryingBomb,
            IsSuperspeed = _mainContext.IsSuperspeed,
            IsGhosted = _isGhosted,
            LookAngle = Angle
        };
    }
    protected override void StoreFrame(CharacterEntityFrame frame, CharacterEntityNetState state)
    {
        // The look angle is wrapped before storing so the net state always gets a wrapped angle.
        state.Angle = MathUtils.WrapAngle(frame.LookAngle);
        state.PosX = frame.Position.X;
        state.PosY = frame.Position.Y;
        state.VelX = frame.Velocity.X;
        state.VelY = frame.Velocity.Y;
        state.Fuel = frame.JetFuel;
        state.WasGrounded = frame.WasGrounded;
        state.WasSliding = frame.WasSliding;
        state.WasTouchingJumper = frame.WasTouchingJumper;
        state.IsStunned = frame.IsStunned;
        state.IsCarryingBomb = frame.IsCarryingBomb;
        state.IsSuperspeed = frame.IsSuperspeed;
        state.IsGhosted = frame.IsGhosted;

        // Owner has their own correction, so send the correct data instead of the active sim results
        state.CorrectionPosX = frame.Position.X;
        state.CorrectionPosY = frame.Position.Y;
        state.CorrectionVelX = frame.Velocity.X;
        state.CorrectionVelY = frame.Velocity.Y;
    }
    /// <summary>
    /// The owning client reads the correction fields and other clients the regular ones; Dead is
    /// true only when the sent health byte is 0.
    /// </summary>
    protected override CharacterEntityFrame ReadFrame(CharacterEntityNetState state)
    {
        float posX = state.PosX;
        float posY = state.PosY;
        float velX = state.VelX;
        float velY = state.VelY;
        if (state.IsOwner)
        {
            posX = state.CorrectionPosX;
            posY = state.CorrectionPosY;
            velX = state.CorrectionVelX;
            velY = state.CorrectionVelY;
        }
        return new CharacterEntityFrame
        {
            Position = new Vector2D(posX, posY),
            Velocity = new Vector2D(velX, velY),
            JetFuel = state.Fuel,
            Dead = state.Health == 0,
            WasGrounded = state.WasGrounded,
            WasSliding = state.WasSliding,
            WasTouchingJumper = state.WasTouchingJumper,
            IsStunned = state.IsStunned,
            IsCarryingBomb = state.IsCarryingBomb,
            IsSuperspeed = state.IsSuperspeed,
            IsGhosted = state.IsGhosted,
            LookAngle = state.Angle
        };
    }

    /// <summary>
    /// Health, shields and gib state are set before the base call so that any frame processing in
    /// it already sees the new values. Ghosted characters skip interpolation, so a spawn shows as a
    /// jump rather than a slide across the map.
    /// </summary>
    public override void SetEntityState(CharacterEntityNetState state, double timestamp)
    {
        // Apply these first - ensures not interpolated incorrectly
        _health = state.Health;
        _isGib = state.IsGibbed;
        _shield = state.Shield;
        _superShield = state.SuperShield;
        _isJetpackDeath = state.IsJetpackDeath;
        SkipInterpolation = state.IsGhosted;

        base.SetEntityState(state, timestamp);

        _isIgnited = state.OnFire;
        _hasDoubleDamage = state.IsDoubleDamage;
        _hasSuperShield = state.IsSuperShield;
        _hasSelfHeal = state.IsSuperHealth;
        _hasTriggerHappy = state.IsTriggerHappy;
        _isInvisible = state.IsInvisible;
        _fuelCellsCarried = state.NumCarriedFuelCells;

        // Of all perks, only TriggerHappy is mirrored from the state; when the state says it is
        // off, whatever perk is active locally is disabled and cleared.
        if (state.IsTriggerHappy && _activePerk != PerkType.TriggerHappy)
        {
            _activePerk = PerkType.TriggerHappy;
            ApplyPerk(GameInstance.GameData.GetPerk((int)PerkType.TriggerHappy));
        }
        else if (!state.IsTriggerHappy && _activePerk != PerkType.None)
        {
            DisableActivePerk();
            _activePerk = PerkType.None;
        }

        VisualID = state.VisualID;

        // Update weapons if either one changes
        int stateWeaponID = state.PrimaryWeaponID;
        if (_primaryWeaponContext.WeaponInfo == null || 
            stateWeaponID != _primaryWeaponContext.WeaponInfo.ID)
            SetWeapon(GameInstance.GameData.GetWeapon(stateWeaponID), true);
        stateWeaponID = state.SecondaryWeaponID;
        if (_secondaryWeaponContext.WeaponInfo == null || 
            stateWeaponID != _secondaryWeaponContext.WeaponInfo.ID)
            SetWeapon(GameInstance.GameData.GetWeapon(stateWeaponID), false);
        
        if (IsOwner)
        {
            _scheduleRespawnTime = state.RespawnTime;
            _stunRemoveTimer = state.StunRemoveTime;

            // Apply server information about weapon state (ammo counts, overheating, etc)
            // Assume ~1/2 RTT delay on network updates, add a little extra time compensation for server processing time / ticks etc etc
            float deltaTime = Engine.ClientContext.RTT * 0.001f;
            deltaTime += 0.5f;
            _primaryWeaponContext.UpdateAmmo(state.PrimaryAmmo, timestamp - deltaTime);
            _secondaryWeaponContext.UpdateAmmo(state.SecondaryAmmo, timestamp - deltaTime);

            // The server's shot sequence is only adopted when no local shot was fired within that
            // allowance, so a sequence the owner just advanced is not replaced by an older server
            // value. Adopting it reseeds the shared RNG.
            if (timestamp > _timeLastModifiedShootCount + deltaTime && 
                _shotID != state.ShotSequence)
            {
                _shotID = state.ShotSequence;
                _rng.SetSeed(_shotID);
            }

            ushort killerID = state.KillerID;
            // A killer ID of 0 means no killer player; a killer weapon ID of 0 means no weapon.
            if (killerID != 0) 
            {
                _killer = new GameEntityReference<BasePlayerController>(GameInstance.FindPlayerByID(killerID));
            }
            else 
            {
                _killer = new GameEntityReference<BasePlayerController>(null);
            }

            if (state.KillerWeaponID != 0)
                _killerWeapon = GameInstance.GameData.GetWeapon((int)state.KillerWeaponID);
            else
                _killerWeapon = null;
        }
        else
        {
            // Other players get only movement, fire, weapon choice and overheat, which are enough
            // to extrapolate and animate them.
            _prevInput.MoveLeft = state.MoveLeft;
            _prevInput.MoveRight = state.MoveRight;
            _prevInput.MoveUp = state.Jetpacking;
            _prevInput.Fire = state.IsWeaponFiring;
            _shotID = state.ShotSequence;

            _selectedWeapon = state.SelectedWeapon;
            // Only relevant weapon states are received
            EquippedWeaponContext.IsOverheated = state.IsWeaponOverheated;
        }
    }

    /// <summary>
    /// Byte and ushort casts truncate, so health is rounded up first: 0.2 health sends 1 and reads
    /// as alive, since ReadFrame treats only 0 as dead.
    /// </summary>
    public override StateType GetEntityState<StateType>(IServerClient targetClient, bool isInitialState)
    {
        StateType state = base.GetEntityState<StateType>(targetClient, isInitialState);

        state.Health = (byte)MathUtils.Ceil(_health);
        state.IsGibbed = _isGib;
        state.IsJetpackDeath = _isJetpackDeath;
        state.Shield = (byte)_shield;
        state.SuperShield = (byte)_superShield;
        state.VisualID = (ushort)VisualID;
        state.PrimaryAmmo = (ushort)_primaryWeaponContext.AmmoRemaining;
        state.SecondaryAmmo = (ushort)_secondaryWeaponContext.AmmoRemaining;
        state.PrimaryWeaponID = (ushort)(_primaryWeaponContext.WeaponInfo != null ? _primaryWeaponContext.WeaponInfo.ID : 0);
        state.SecondaryWeaponID = (ushort)(_secondaryWeaponContext.WeaponInfo != null ? _secondaryWeaponContext.WeaponInfo.ID : 0);
        state.SelectedWeapon = _selectedWeapon;
        state.RespawnTime = _scheduleRespawnTime;
        state.StunRemoveTime = _stunRemoveTimer;
        state.OnFire = _isIgnited;
        state.ShotSequence = _shotID;
        state.MoveLeft = _prevInput.MoveLeft;
        state.MoveRight = _prevInput.MoveRight;
        state.IsWeaponFiring = _prevInput.Fire;
        state.IsWeaponOverheated = EquippedWeaponContext.IsOverheated;
        // Jetpacking is only reported while fuel remains, not just while up is held.
        state.Jetpacking = _prevInput.MoveUp && _jetFuel > float.Epsilon;
        state.IsDodging = Engine.NetworkTime < _timeDodged + DodgeStateTime;
        state.CanDodge = CanDodge;
        state.IsDoubleDamage = _hasDoubleDamage;
        state.IsSuperShield = _hasSuperShield;
        state.IsSuperHealth = _hasSelfHeal;
        state.IsTriggerHappy = _hasTriggerHappy;
        state.IsInvisible = _isInvisible;

        // A living character's velocity is only sent to its owner; other clients get zero.
        if (state.Health > 0 && !IsOwnedBy(targetClient))
        {
            state.VelX = 0f;
            state.VelY = 0f;
        }

        state.NumCarriedFuelCells = (byte)_fuelCellsCarried;
        BasePlayerController killerPlayer = _killer.Get();
        state.KillerID = (killerPlayer != null) ? killerPlayer.PlayerID : (ushort)0;
        state.KillerWeaponID = _killerWeapon != null ? (ushort)_killerWeapon.ID : (ushort)0;

        return state;
    }
    /// <summary>
    /// Adds a push to the meta of a past frame so replays of that frame include it. If no meta is
    /// stored for that frame number, the push is dropped.
    /// </summary>
    public void StorePush(ushort pastFrameNumber, Vector2D push)
    {
        InputFrameMeta meta;
        if (GetMeta((SequenceNumber)pastFrameNumber, out meta))
        {
            meta.AddForce += push;
            StoreMeta((SequenceNumber)pastFrameNumber, meta);
        }
    }
    /// <summary>
    /// Velocity is derived from the two positions, not from the frames: positions 0 and 1 over a
    /// 0.1 s duration give 10. Fuel is set to the maximum, and flags come from the newer frame.
    /// </summary>
    protected override CharacterEntityFrame InterpolateFrame(CharacterEntityFrame lhs, CharacterEntityFrame rhs,
        float duration, float t)
    {
        Vector2D lhsPos = lhs.Position;
        Vector2D rhsPos = rhs.Position;
        Vector2D velocity = (rhsPos - lhsPos) / duration;

        float fuelMax = GameInstance.Config.FuelMax;
        CharacterEntityFrame outFrame = new CharacterEntityFrame
        {
            Position = Vector2D.Lerp(lhsPos, rhsPos, t),
            Velocity = velocity,
            JetFuel = fuelMax,
            Dead = rhs.Dead,
            WasGrounded = rhs.WasGrounded,
            WasSliding = rhs.WasSliding,            
            WasTouchingJumper = rhs.WasTouchingJumper,
            IsStunned = rhs.IsStunned,
            IsCarryingBomb = rhs.IsCarryingBomb,
            IsSuperspeed = rhs.IsSuperspeed,
            IsGhosted = rhs.IsGhosted,
            LookAngle = MathUtils.LerpAngle(lhs.LookAngle, rhs.LookAngle, t)
        };
        return outFrame;
    }

    /// <summary>
    /// Never reports a desync while a correction blend is running or when the character is dead.
    /// Position and velocity are compared by squared distance; fuel and look angle are not
    /// compared.
    /// </summary>
    protected override bool CompareDesync(CharacterEntityFrame lhs, CharacterEntityFrame rhs)
    {
        if (_isSimulatingCorrection)
            return false;

        return (
            (lhs.Position - rhs.Position).SquareMagnitude >= DesyncThreshold ||
            (lhs.Velocity - rhs.Velocity).SquareMagnitude >= DesyncThreshold ||

            lhs.WasGrounded != rhs.WasGrounded ||
            lhs.WasSliding != rhs.WasSliding ||
            lhs.WasTouchingJumper != rhs.WasTouchingJumper ||
            lhs.IsStunned != rhs.IsStunned ||
            lhs.IsCarryingBomb != rhs.IsCarryingBomb ||
            lhs.IsSuperspeed != rhs.IsSuperspeed
        ) && IsAlive;
    }

    /// <summary>
    /// The main context takes the correct state at once, while the secondary one restarts from the
    /// prediction that was wrong. ProcessInputFrame then steps both and blends from the secondary
    /// toward the main.
    /// </summary>
    protected override void OnDesync(CharacterEntityFrame prevState, CharacterEntityFrame correctState)
    {
        base.OnDesync(prevState, correctState);

        _mainContext.Character.Position = correctState.Position;
        _mainContext.Velocity = correctState.Velocity;
        _mainContext.WasGrounded = correctState.WasGrounded;
        _mainContext.WasSliding = correctState.WasSliding;
        _mainContext.WasTouchingJumper = correctState.WasTouchingJumper;
        _mainContext.IsStunned = correctState.IsStunned;
        _mainContext.IsCarryingBomb = correctState.IsCarryingBomb;
        _mainContext.IsSuperspeed = correctState.IsSuperspeed;
        _jetFuel = correctState.JetFuel;

        // Simulate the predicted state to smooth it out
        _secondaryContext.Character.Position = prevState.Position;
        _secondaryContext.Velocity = prevState.Velocity;
        _secondaryContext.WasGrounded = prevState.WasGrounded;
        _secondaryContext.WasSliding = prevState.WasSliding;
        _secondaryContext.WasTouchingJumper = prevState.WasTouchingJumper;
        _secondaryContext.IsStunned = prevState.IsStunned;
        _secondaryContext.IsCarryingBomb = prevState.IsCarryingBomb;
        _secondaryContext.IsSuperspeed = prevState.IsSuperspeed;

        _isSimulatingCorrection = true;
        _correctionT = 0f;
    }
    /// <summary>
    /// While ghosted, the client clears fire, weapon switch and movement before sending input.
    /// </summary>
    protected override void ClientModifyInputFrame(ref PlayerInputState input)
    {
        base.ClientModifyInputFrame(ref input);

        if (_isGhosted)
        {
            input.Fire = false;
            input.IsSecondary = false;
            input.MoveLeft = false;
            input.MoveRight = false;
            input.MoveUp = false;
        }
    }

    /// <summary>
    /// Order matters: the context step uses the old _prevInput, weapons run next and compare
    /// against it for the bomb throw, and only then is _prevInput replaced. Weapons and perks are
    /// skipped on replay frames and while dead, and perks only start on the server.
    /// </summary>
    protected override void ProcessInputFrame(PlayerInputState input, ref InputFrameMeta meta, float dt, bool isReplay)
    {
        UpdateContext(_mainContext, input, _prevInput, dt, isReplay, ref meta);
        // The stun is removed after the step, so it still adds weight during the frame in which it
        // ends.
        if (_mainContext.IsStunned && Engine.NetworkTime >= _stunRemoveTimer)
            _mainContext.IsStunned = false;
        if (IsAlive) 
        {
            UpdateWeapon(input, ref meta, isReplay, dt);
            if (!isReplay) 
            {
                if (Context == GameContext.Server)
                {
                    // Perk activation
                    if (input.UsePerk && Owner.CanUsePerk()) 
                    {
                        Perk perk = Owner.UsePerk();
                        if (perk != null) 
                        {
                            // Activate the perk
                            PerkType type = (PerkType)perk.ID;
                            if (type != PerkType.None) 
                            {
                                _activePerk = type;
                                _activePerkExpireTime = Engine.NetworkTime + perk.DurationTime;

                                ApplyPerk(perk);

                                // Human owners get an empty perk-charge message so their client
                                // updates the charge display.
                                if (Owner.IsHuman) 
                                {
                                    var perkChargeData = Engine.ServerContext.BeginMessage(ServerMessages.PERK_CHARGEUPDATE);
                                    Engine.ServerContext.EndMessage(Owner.OwnerClient, perkChargeData, QoSChannel.ReliableOrdered);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Worked example with CorrectionTime 0.2 and dt 0.05: the blend uses 0, 0.25, 0.5 and 0.75
        // on four frames, then the flag clears and the next frame uses the main position directly.
        // Ghosted characters skip the blend.
        if (_isSimulatingCorrection && !IsGhosted) 
        {
            UpdateContext(_secondaryContext, input, _prevInput, dt, isReplay, ref meta);
            // Position is blended between main and "secondary" context during correction
            Position = Vector2D.Lerp(_secondaryContext.Character.Position, _mainContext.Character.Position, _correctionT);
            _correctionT += dt / CorrectionTime;

            if (_correctionT >= 1f)
                _isSimulatingCorrection = false;
        }
        else 
        {
            _isSimulatingCorrection = false;
            Position = _mainContext.Character.Position;
        }

        _prevInput = input;
        _updatedThisFrame = true;

        // Queued forces go into both contexts so a running blend stays consistent, and a large one
        // unsticks the character from the ground.
        if (_hasQueuedForceAdd) 
        {
            bool groundCheck = _queuedForceAdd.SquareMagnitude > ForceUngroundSquaremagnitude;

            if (groundCheck)
            {
                _mainContext.WasGrounded = false;
                _secondaryContext.WasGrounded = false;
            }

            _mainContext.Velocity += _queuedForceAdd;
            _secondaryContext.Velocity += _queuedForceAdd;
            _hasQueuedForceAdd = false;
            _queuedForceAdd = Vector2D.Zero;
        }
    }

    /// <summary>
    /// Uses the last aim angle and the main context position, not the blended entity position.
    /// </summary>
    public Vector2D GetShootPos(Weapon weaponInfo, out float angle)
    {
        angle = _currentAimAngle;

        return GetShootOffset(weaponInfo, angle) + _mainContext.Character.Position;
    }

    /// <summary>
    /// Starts at the weapon's height offset above center and follows the aim direction to the edge
    /// of the character's circle. The radius is shrunk by an epsilon so the point stays just
    /// inside.
    /// </summary>
    public Vector2D GetShootOffset(Weapon weaponInfo, float angle)
    {
        return ProjectRayOntoCircle(
            new Vector2D(0f, GetWeaponOffset(weaponInfo)),
            Vector2D.Rotate(new Vector2D(1f, 0f), angle),
            _mainContext.Character.Radius - float.Epsilon
        );
    }

    /// <summary>
    /// Pre-increments, so the first shot gets 1 and shot 255 is followed by 0. Stores the time for
    /// the check in SetEntityState and reseeds the shared RNG with the new ID.
    /// </summary>
    public byte GetNextShotID()
    {
        byte retval = ++(_shotID);
        _timeLastModifiedShootCount = Engine.NetworkTime;

        // Seed our RNG
        _rng.SetSeed(retval);

        return retval;
    }
    
    public override void Reset()
    {
        // Weapon contexts are dropped here and rebuilt in OnStart.
        _primaryWeaponContext = null;
        _secondaryWeaponContext = null;
        SuppressRespawn = false;
        base.Reset();
    }
    /// <summary>
    /// Restores a freshly spawned state. The simulation contexts are built before the weapon
    /// contexts, and the character starts ghosted with _scheduleRespawnTime at now, so the ghost
    /// window and spawn invincibility run from the start.
    /// </summary>
    public override void OnStart()
    {
        base.OnStart();
        _health = GameInstance.Config.HealthSpawn;
        _jetFuel = GameInstance.Config.FuelMax;
        _shield = 0;
        _superShield = 0;
        _prevInput = default(PlayerInputState);
        _isGib = false;
        _isJetpackDeath = false;
        _isGhosted = true;
        _selectedWeapon = false;

        // Both contexts get their own controller at the current position, so stepping one does not
        // move the other.
        _mainContext = new SimContext(new CharacterController2D(GameInstance.GameArena, GameInstance.Config.PlayerSize), Position);
        _secondaryContext = new SimContext(new CharacterController2D(GameInstance.GameArena, GameInstance.Config.PlayerSize), Position);

        // Templates are looked up by name; a missing robot template leaves a null entry, which
        // SpawnRobot skips.
        _projectileTemplate = Engine.EntityTable.FindByName<ProjectileEntity>("ProjectileTemplate");
        _robotTemplateMap = new Dictionary<PerkType, SentryRobotBase>();
        _robotTemplateMap.Add(PerkType.DroneMachinegun, Engine.EntityTable.FindByName<SentryRobotBase>("DroneMachineGun"));
        _robotTemplateMap.Add(PerkType.DroneLightning, Engine.EntityTable.FindByName<SentryRobotBase>("DroneLightning"));
        _robotTemplateMap.Add(PerkType.DroneRocket, Engine.EntityTable.FindByName<SentryRobotBase>("DroneRocket"));
        _robotTemplateMap.Add(PerkType.DroneFlame, Engine.EntityTable.FindByName<SentryRobotBase>("DroneFlame"));
        _robotTemplateMap.Add(PerkType.SentryMachinegun, Engine.EntityTable.FindByName<SentryRobotBase>("SentryMachineGun"));
        _robotTemplateMap.Add(PerkType.SentryRailgun, Engine.EntityTable.FindByName<SentryRobotBase>("SentryRailgun"));
        _robotTemplateMap.Add(PerkType.SentryRocket, Engine.EntityTable.FindByName<SentryRobotBase>("SentryRocket"));

        // Both weapon contexts share _rng, so reseeding it on each shot affects whichever weapon
        // fires.
        _primaryWeaponContext = new WeaponContext(GameInstance, this, _rng);
        _secondaryWeaponContext = new WeaponContext(GameInstance, this, _rng);

        GameInstance.RegisterCollider(this);

        _scheduleRespawnTime = Engine.NetworkTime;
        _ignitionHeat = 0f;
        _ignitionTimer = 0.0;
        _isIgnited = false;
        _isInvisible = false;
        _hasDoubleDamage = false;
        _hasSuperShield = false;
        _hasSelfHeal = false;
        _hasTriggerHappy = false;
        _mainContext.IsCarryingBomb = false;
        _secondaryContext.IsCarryingBomb = false;
        _timeThrewBomb = -1.0;
        _timeDodged = -100.0;
        _arenaCeilingY = GameInstance.GameArena.Bounds.Max.Y;

        VisualID = 1;
        _shotID = 0;
        _rng.SetSeed(_shotID);

        // Serialized properties
        AllowHealthRecharge = true;
        MinHealth = 0;
        InfiniteJetpack = false;
        SuppressRespawn = false;
        DisableSelfDamage = false;
        DisableAddForce = false;
        TouchedJumper = null;
        _fuelCellsCarried = 0;

        _slots.Clear();
    }
    /// <summary>
    /// On the server, a held double-damage pickup and a carried bomb are dropped when the character
    /// is destroyed.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        GameInstance.UnregisterCollider(this);
        if (_hasDoubleDamage && Context == GameContext.Server)
            DropPickup("DoubleDamagePickup", _doubleDamageExpireTime, (float)(_doubleDamageExpireTime - Engine.NetworkTime));
        if (_mainContext.IsCarryingBomb && Context == GameContext.Server)
        {
            GameInstance.GameMode.SendMessage(new DropBombMessage{
                DropFromPawn = this,
                Velocity = new Vector2D(((float)GameInstance.RNG.NextDouble() * 2.0f - 1.0f) * PickupDropExplosionForceX, PickupDropExplosionForceY)
            });
        }
    }

    /// <summary>
    /// Copies only the tuning fields listed here; runtime state is set up by OnStart.
    /// </summary>
    public override CloneType CloneEntity<CloneType>()
    {
        CloneType dup = base.CloneEntity<CloneType>();

        dup.GroundFriction = GroundFriction;
        dup.AirFriction = AirFriction;
        dup.SlopeSlideThreshold = SlopeSlideThreshold;
        dup.SlopeSlideFactorGround = SlopeSlideFactorGround;
        dup.SlopeSlideFactorCeiling = SlopeSlideFactorCeiling;
        dup.MaxStepDown = MaxStepDown;
        dup.CorrectionTime = CorrectionTime;
        dup.ShootVerticalOffset = ShootVerticalOffset;
        dup.ThrowVerticalOffset = ThrowVerticalOffset;
        dup.FlameDamageAmount = FlameDamageAmount;
        dup.FlameDamageInterval = FlameDamageInterval;
        return dup;
    }
    public override void PreUpdate(float dt)
    {
        base.PreUpdate(dt);
        // Cleared at the start of each update, so forces that arrive before the input frame is
        // processed get queued.
        _updatedThisFrame = false;
    }
    public override void OnClientUpdate(float dt)
    {
        base.OnClientUpdate(dt);

        // Other players' characters follow the main context unless a correction blend is setting
        // Position.
        if (!IsOwner && !_isSimulatingCorrection)
        {
            // Interpolate position
            Position = _mainContext.Character.Position;
        }

        // Weapon contexts are reset on every client update while dead.
        if (!IsAlive)
        {
            _primaryWeaponContext.Reset();
            _secondaryWeaponContext.Reset();
        }
    }
    /// <summary>
    /// Repeats the last movement flags and current angle with no firing, dodge or down input. The
    /// default meta and the non-replay flag mean no stored pushes are applied.
    /// </summary>
    protected override void ProcessClientExtrapolatedInput(float dt)
    {
        var simulatedInput = new PlayerInputState
        {
            // We assume the player stays in their state - direction and movement
            MoveLeft = _prevInput.MoveLeft,
            MoveRight = _prevInput.MoveRight,
            MoveUp = _prevInput.MoveUp,
            Angle = Angle
        };
        StoredInputFrame inputFrame = new StoredInputFrame
        {
            Input = simulatedInput,
            DT = dt
        };
        if (_isSimulatingCorrection && !IsGhosted) 
        {
            UpdateContext(_mainContext, inputFrame.Input, _prevInput, dt, false, ref inputFrame.Meta);
            UpdateContext(_secondaryContext, inputFrame.Input, _prevInput, dt, false, ref inputFrame.Meta);
            Position = Vector2D.Lerp(_secondaryContext.Character.Position, _mainContext.Character.Position, _correctionT);
            _correctionT += dt / CorrectionTime;

            if (_correctionT >= 1f)
                _isSimulatingCorrection = false;
        }
        else
        {
            _isSimulatingCorrection = false;
            UpdateContext(_mainContext, inputFrame.Input, _prevInput, dt, false, ref inputFrame.Meta);
            Position = _mainContext.Character.Position;
        }
    }
    public override void OnServerUpdate(float dt)
    {
        base.OnServerUpdate(dt);

        // Dead characters are not ghosted and respawn once their scheduled time arrives, unless
        // SuppressRespawn is set.
        if (!IsAlive) 
        {
            _isGhosted = false;

            if (Engine.NetworkTime >= _scheduleRespawnTime && !SuppressRespawn) 
            {
                Respawn();
            }
        }
        else
        {
            // Respawning at t = 20 keeps the character ghosted until t = 21.5.
            _isGhosted = (Engine.NetworkTime - _scheduleRespawnTime) < SpawnGhostTime;
            UpdateIgnition(dt);

            if (_hasDoubleDamage && Engine.NetworkTime >= _doubleDamageExpireTime)
                _hasDoubleDamage = false;
            if (_isInvisible && Engine.NetworkTime >= _invisibleExpireTime)
                _isInvisible = false;
            // Unlike the death path, expiry also clears the active perk and its time here.
            if (_activePerk != PerkType.None && Engine.NetworkTime >= _activePerkExpireTime) 
            {
                DisableActivePerk();
                _activePerk = PerkType.None;
                _activePerkExpireTime = 0f;
            }
            // Regeneration needs the flag, the game mode's permission, missing health and an
            // expired delay. With HealthRegenAmount 10, dt 0.1 and SelfHeal it adds 2, capped at
            // HealthMax.
            if (AllowHealthRecharge && GameInstance.GameMode.CanHealthRegen && _health < GameInstance.Config.HealthMax && Engine.NetworkTime >= _healthRegenTime) 
            {
                float regenMuliplier = _hasSelfHeal ? SelfHealRegenMultiplier : 1f;
                _health += GameInstance.Config.HealthRegenAmount * dt * regenMuliplier;
                if (_health >= GameInstance.Config.HealthMax) 
                {
                    _health = GameInstance.Config.HealthMax;
                }
            }

            // Kill volume
            if (GameInstance.GameArena.KillHeightAnchor != null) 
            {
                // Below the kill-height anchor, a 9999-damage hit with no instigator runs through
                // the normal shield and death path.
                if (Position.Y < GameInstance.GameArena.KillHeightAnchor.Position.Y) 
                {
                    // The killbox is a lower deadzone of the arena; if you are in that zone, kill
                    ReceiveMessage(new DamageMessage(9999, 0f, 0f, false, null, null, null, Vector2D.Zero));
                }
            }

            // Reset aggro
            TotalAggro = 0f;
        }
    }

    public override void DrawDebugOverlay()
    {
        base.DrawDebugOverlay();
        if (DebugDrawer == null)
            return;

        // Draws the main context's circle, plus labels and rays on the client.
        DebugDrawer.DrawCircle(_mainContext.Character.Position.X, _mainContext.Character.Position.Y, _mainContext.Character.Radius);
        if (Context == GameContext.Client) 
        {
            // During a correction the current blend position is drawn in yellow.
            if (_isSimulatingCorrection) 
            {
                Vector2D predictedPosition = _secondaryContext.Character.Position;
                Vector2D correctedPosition = Vector2D.Lerp(predictedPosition, 
                    _mainContext.Character.Position, _correctionT);
                DebugDrawer.SetColor(1.0f, 1.0f, 0.0f, 1.0f);
                DebugDrawer.DrawCircle(correctedPosition.X, correctedPosition.Y, _mainContext.Character.Radius);
                DebugDrawer.SetColor(1f, 1f, 1f, 1f);
            }
            DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 0.50f, string.Format("Shield: {0}", _shield));
            DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 1.00f, string.Format("HP: {0}", _health));
            DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 1.50f, string.Format("Fuel: {0}", _jetFuel));
            DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 2.00f, string.Format("Heat: {0}", _ignitionHeat));
            DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 2.50f, string.Format("Team: {0}", Owner.Team));
            string extrapolatedText = _isClientExtrapolatingInput ? "Extrapolating" : (_isSimulatingCorrection ? "Correcting" : string.Empty);
            DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 3.00f, extrapolatedText);
            if (_primaryWeaponContext != null && _primaryWeaponContext.WeaponInfo != null) 
            {
                DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 0.00f, "Weapon: " + _primaryWeaponContext.WeaponInfo.Name);
                if (_primaryWeaponContext.IsRecharging)
                {
                    DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y - 0.50f, "RECHARGING " + (int)(_primaryWeaponContext.ChargeAmount * 100f) + "%");
                }
                else if (_primaryWeaponContext.IsOverheated)
                {
                    DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y - 0.50f, "OVERHEATED");
                }
                else
                    DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y - 0.50f, 
                        string.Format("AMMO {0}/{1}", _primaryWeaponContext.AmmoRemaining, _primaryWeaponContext.WeaponInfo.Ammo));
            }
            if (Owner != null && Owner.IsHuman && Context == GameContext.Server) 
            {
                DebugDrawer.SetColor(0f, 1f, 0f, 1f);
                DebugDrawer.DrawLabel(Position.X + 0.65f, Position.Y + 2.50f, string.Format("Time: {0} ms", Owner.OwnerClient.RTT * 0.5f + 16));
            }

            if (IsGrounded)
                DebugDrawer.DrawRay(_mainContext.Character.Position.X, _mainContext.Character.Position.Y,
                    _mainContext.GroundNormal.X, _mainContext.GroundNormal.Y);
            // The velocity ray is yellow while sliding, green while grounded and red otherwise.
            if (_mainContext.WasSliding)
                DebugDrawer.SetColor(1f, 1f, 0f, 1f);
            else if (_mainContext.WasGrounded)
                DebugDrawer.SetColor(0f, 1f, 0f, 1f);
            else
                DebugDrawer.SetColor(1f, 0f, 0f, 1f);
            DebugDrawer.DrawRay(Position.X, Position.Y, _mainContext.Velocity.X, _mainContext.Velocity.Y);
            DebugDrawer.SetColor(1f, 0f, 0f, 1f);

            Vector2D dir = Vector2D.Rotate(new Vector2D(1f, 0f), Angle);
            DebugDrawer.DrawRay(Position.X, Position.Y, dir.X * 5f, dir.Y * 5f); // More noticable for debugging
        }
        DebugDrawer.SetColor(1f, 1f, 1f, 1f);
    }
    /// <summary>
    /// Ghosted characters are never hit. The caller's circle is swept against this character's
    /// stationary circle; the hit point lies on this character's surface in the direction of the
    /// swept circle's center at contact.
    /// </summary>
    public bool SweepCircle(ref Vector2D sweepStart, ref Vector2D sweepEnd, float radius, int mask, out RayHit2D hit)
    {
        if (IsGhosted)
        {
            hit = default(RayHit2D);
            return false;
        }

        float targetRadius = _mainContext.Character.Radius;
        Vector2D targetCenter = _mainContext.Character.Position;
        Vector2D sweepVelocity = sweepEnd - sweepStart;
        Vector2D targetVelocity = Vector2D.Zero;
        float resultT;
        bool secondTest = CollisionUtils.SweepCircleCircle(ref sweepStart, radius, ref sweepVelocity, ref targetCenter, targetRadius, 
            ref targetVelocity, out resultT);
        
        Vector2D center = sweepStart + sweepVelocity * resultT;
        Vector2D normal = (center - Position).Normalized;
        hit = new RayHit2D
        {
            Distance = sweepVelocity.Magnitude * resultT,
            Point = Position + normal * targetRadius,
            Normal = normal,
            HitCollider = this
        };
        
        return secondTest;
    }
    /// <summary>
    /// Points exactly on the edge count as inside.
    /// </summary>
    public bool ContainsPoint(Vector2D point)
    {
        float sqrDist = (_mainContext.Character.Position - point).SquareMagnitude;

        return sqrDist <= (_mainContext.Character.Radius * _mainContext.Character.Radius);
    }
    /// <summary>
    /// Circles touch when the distance is within the sum of radii: radius 0.5 against this
    /// character's 0.5 at distance 1 returns true.
    /// </summary>
    public bool IntersectCircle(Vector2D point, float radius)
    {
        float sqrDist = (point - Position).SquareMagnitude;
        float rad = radius + _mainContext.Character.Radius;
        return sqrDist <= (rad * rad);
    }
    /// <summary>
    /// Treated as a sweep of a zero-radius circle, so the hit point is where the segment meets this
    /// character's circle.
    /// </summary>
    public bool Raycast(ref Vector2D rayStart, ref Vector2D rayEnd, int mask, out RayHit2D hit)
    {
        if (IsGhosted) 
        {
            hit = default(RayHit2D);
            return false;
        }

        float radius = _mainContext.Character.Radius;
        Vector2D center = _mainContext.Character.Position;
        Vector2D sweepVelocity = rayEnd - rayStart;
        Vector2D targetVelocity = Vector2D.Zero;

        float resultT;
        bool result = CollisionUtils.SweepCircleCircle(ref rayStart, 0f, ref sweepVelocity, ref center, radius, ref targetVelocity, out resultT);
        
        Vector2D intersection = rayStart + sweepVelocity * resultT;
        Vector2D normal = (intersection - Position).Normalized;
        hit = new RayHit2D 
        {
            Distance = sweepVelocity.Magnitude * resultT,
            Point = intersection,
            Normal = normal,
            HitCollider = this
        };

        return result;
    }
    /// <summary>
    /// The duration is five seconds times the factor: 0.4 stuns for 2 seconds. A new stun replaces
    /// the end time, even with a sooner one.
    /// </summary>
    public void ApplyStun(float stunFactor)
    {
        _mainContext.IsStunned = true;
        _stunRemoveTimer = Engine.NetworkTime + stunFactor * 5f; // 5 seconds max with factor = 1.0
    }
    /// <summary>
    /// Heat adds up and is cleared one second after the last addition unless ignition happens: four
    /// 0.3 hits within a second reach 1.2 and ignite. Heat while already burning restarts the burn
    /// and takes its weapon and instigator.
    /// </summary>
    public void ApplyHeat(float heat, Weapon weapon, BasePlayerController instigator)
    {
        _ignitionHeat += heat;
        _ignitionTimer = Engine.NetworkTime + 1.0;
        if (_ignitionHeat >= 1f || _isIgnited)
        {
            Ignite(weapon, instigator);
        }
    }
    public void Ignite(Weapon weapon, BasePlayerController instigator)
    {
        _ignitionHeat = 1f;
        _isIgnited = true;
        _ignitionTimer = Engine.NetworkTime + IgnitionTime;
        _ignitionWeapon = weapon;
        _ignitionInstigator = new GameEntityReference<BasePlayerController>(instigator);
    }
    /// <summary>
    /// Each flame tick is a normal damage message, so shields absorb it and it can kill. The timer
    /// resets to 0 rather than subtracting the interval, so the leftover time is lost each tick.
    /// </summary>
    public void UpdateIgnition(float dt)
    {
        if (_isIgnited) 
        {
            if (Engine.NetworkTime >= _ignitionTimer)
            {
                _ignitionHeat = 0f;
                _isIgnited = false;
            }
            else 
            {
                _flameDamageTimer += dt;
                if (_flameDamageTimer >= FlameDamageInterval) 
                {
                    _flameDamageTimer = 0f;
                    ReceiveMessage(new DamageMessage(FlameDamageAmount, 0f, false, _ignitionInstigator.Get(),
                        null, // This isn't coming from a projectile entity
                        _ignitionWeapon, Vector2D.Zero));
                }
            }
        }
        else 
        {
            if (Engine.NetworkTime >= _ignitionTimer)
                _ignitionHeat = 0f;
        }
    }
    /// <summary>
    /// Creates and spawns the pickup through the server context, awake, marked as dropped, at the
    /// character's position with the scattered velocity.
    /// </summary>
    public void DropPickup(string name, double targetDespawnTime, float duration)
    {
        PickupBase pickup = GameInstance.Instantiate<PickupBase>(name);
        pickup.Position = Position;
        pickup.Velocity = (Velocity * PickupDropVelocityInheritance) + new Vector2D(
            ((float)GameInstance.RNG.NextDouble() * 2.0f - 1.0f) * PickupDropExplosionForceX, 
            PickupDropExplosionForceY + (((float)GameInstance.RNG.NextDouble() * 2.0f - 1.0f) * PickupDropExplosionForceYRand));
        pickup.Sleeping = false;
        pickup.DespawnTime = targetDespawnTime;
        pickup.Duration = duration;
        pickup.WasDropped = true;
        Engine.ServerContext.Spawn(pickup);
    }

    public void DropFuelCells()
    {
        // One pickup is spawned per carried cell, each with a despawn time of -1.0 and zero
        // duration.
        for (int i = 0; i < _fuelCellsCarried; ++i)
            DropPickup("FuelCellPickup", -1.0, 0f);

        if (_fuelCellsCarried > 0)
            GameInstance.GameMode.SendMessage(new PlayerDroppedFuelCellMsg { Team = Owner.Team, Count = _fuelCellsCarried });

        _fuelCellsCarried = 0;
    }

    /// <summary>
    /// Moves both the simulated controller and the entity, so the next step does not pull the
    /// entity back.
    /// </summary>
    public void SetPosition(Vector2D position)
    {
        _mainContext.Character.Position = position;
        Position = position;
    }
    /// <summary>
    /// If no spawn point is found and the owner is missing, nothing is reset. A team-based mode
    /// with no team gets one assigned and a second search; if that fails too, the character
    /// respawns where it is.
    /// </summary>
    public void Respawn()
    {
        PlayerSpawnAnchor spawnPoint = GameInstance.GetSpawnPoint(this);
        if (spawnPoint == null) 
        {
            Logger.LogError(string.Format("Failed to find spawn point for player!! Player's team: {0} Has owner? {1}",
                Team, Owner != null));

            if (Owner == null) 
            {
                Logger.LogError("Tried to respawn character with no owner, aborting");
                return;
            }

            if (GameInstance.GameMode.IsTeamBased && Team == GameTeam.None) 
            {
                Logger.LogError(string.Format("Player {0} was not assigned to a team, but is playing in a team-based mode! Forcing team and picking new spawn point",
                    Owner.Name));
                Owner.Team = GameInstance.AutoAssignTeam();
                spawnPoint = GameInstance.GetSpawnPoint(this);
            }
        }
        
        if (spawnPoint != null) 
        {
            SetPosition(spawnPoint.Position);
            // Spawn points in the left half of the arena face right: with the top bound's X at 40,
            // a point at X 20 or less faces right.
            Angle = (spawnPoint.Position.X <= GameInstance.GameArena.Bounds.Max.X / 2f) ? FACING_RIGHT_ANGLE : FACING_LEFT_ANGLE;
        }
        Velocity = Vector2D.Zero;
        _mainContext.IsCarryingBomb = false;
        _mainContext.IsStunned = false;
        _mainContext.IsSuperspeed = false;
        // Snaps to the ground after the move and velocity reset, so the character starts grounded
        // when the floor is within reach.
        StepDown();
        Owner.SelectLoadout(Owner.SelectedLoadoutIndex);
        SetLoadout(Owner.ActiveLoadout);
        _primaryWeaponContext.Reset();
        _secondaryWeaponContext.Reset();
        Owner.ClearDamageList();
        Owner.ClearVictimList();
        Owner.ClearKillList();
        _health = GameInstance.Config.HealthSpawn;
        _shield = (int)GameInstance.Config.ShieldSpawn;
        _superShield = 0;
        _jetFuel = GameInstance.Config.FuelSpawn;
        _ignitionTimer = 0.0;
        _ignitionHeat = 0f;
        _isIgnited = false;
        _isGhosted = true;
        _hasDoubleDamage = false;
        _hasSuperShield = false;
        _hasSelfHeal = false;
        _hasTriggerHappy = false;
        _isInvisible = false;
        _isGib = false;
        _isJetpackDeath = false;
        _timeDodged = -100.0;
        _activePerk = PerkType.None;
        _activePerkExpireTime = 0f;
        // Set to now so the ghost window and spawn invincibility run from this moment.
        _scheduleRespawnTime = Engine.NetworkTime;

        // Assign resources if below respawn threshold
        if (Owner.ConsecutiveDeaths >= PityShieldDeathThreshold)
        {
            ReceiveMessage(new FillShieldsMessage { Amount = PityShieldAmount });
        }
    }

    /// <summary>
    /// Steps one context: input, jumpers, gravity, controller move, ground normal, velocity
    /// matching, sliding and friction. It does nothing while dead or ghosted. ApplyInput also
    /// changes entity-wide fuel, dodge time and Angle, so a correction frame that steps both
    /// contexts applies those twice.
    /// </summary>
    private void UpdateContext(SimContext context, PlayerInputState input, PlayerInputState prevInput, 
        float dt, bool isReplay, ref InputFrameMeta meta)
    {
        if (!IsAlive || IsGhosted)
            return;
        // This is split into a subroutine so we can step physics twice while correcting, we need a read-only way to process physics here
        ApplyInput(context, input, dt);

        ApplyJumpers(context);

        ApplyGravity(context, dt);

        Vector2D previousPosition = context.Character.Position;

        Vector2D frameVelocity = context.Velocity * dt;
        // Moves by this frame's displacement; the controller's hit flags then decide grounding for
        // the rest of the step.
        context.Character.Move(frameVelocity, !context.WasSliding, context.WasGrounded);
        context.WasGrounded = context.Character.HitGround;

        if (context.WasGrounded)
            UpdateGroundNormal(context);

        // A bit wierd, but it acts as a sort of "groundstick" and "collision normal projection"
        // When we're on the ground, this code maintains the horizontal velocity unless our slide
        // code cut it off (ie maintains a movement state while on the ground). It ALSO does it in the
        // air if we're sliding - single-frame velocity shifting, helps with collision so you arent standing
        // on thin air after sliding.
        if (!context.WasGrounded || context.WasSliding)
        {
            // Matches velocity to what the controller actually moved: vel.X 8 with dt 0.1 expects
            // 0.8, but a move of 0.3 sets vel.X to 3. It can only lower the speed.
            float projX = context.Character.Position.X - previousPosition.X;
            if (MathUtils.Abs(projX / dt) < MathUtils.Abs(context.Velocity.X))
                context.Velocity.X = projX / dt;
        }

        // Prevents characters from "sticking" against a ceiling
        if (!context.WasGrounded && context.Character.HitCeiling && context.Velocity.Y > 5f)
            context.Velocity.Y = 5f;

        // Sliding is checked after the move so it uses this frame's ground contact.
        context.WasSliding = ApplySliding(context, input, dt);

        if (!context.WasSliding) 
        {
            // With no horizontal input, friction brakes to 0; with input held, it only brakes
            // speed above the weighted maximum run or fly speed.
            if (!(input.MoveLeft || input.MoveRight) || !IsAlive)
            {
                ApplyFriction(context, 0f, dt);
            }
            else 
            {
                // If the player is actively pressing a movement command (and is not sliding), gradually stop them
                // Modified by weapon weight
                if (context.WasGrounded)
                    ApplyFriction(context, ModifySpeed(GameInstance.Config.RunMaxSpeed, GetTotalWeight(input, context), 1f), dt);
                else
                    ApplyFriction(context, ModifySpeed(GameInstance.Config.FlyMaxSpeed * GameInstance.Config.FlyMaxMultiplier, GetTotalWeight(input, context), 1f), dt);
            }
        }

        // Stored pushes are applied only on replay frames, because live pushes already went
        // through AddForce.
        if (isReplay && meta.AddForce.SquareMagnitude > float.Epsilon) 
        {
            context.Velocity += meta.AddForce;
            context.WasGrounded = false;
        }
    }

    /// <summary>
    /// Finds the first queried anchor within 1 unit of the character. Launching only happens on the
    /// first frame of contact, because WasTouchingJumper stays true while touching.
    /// </summary>
    private void ApplyJumpers(SimContext context)
    {
        float playerExtents = GameInstance.Config.PlayerSize;
        float activationRadius = 1f;

        AABB2D bounds = new AABB2D
        {
            Center = context.Character.Position,
            Extents = Vector2D.One * playerExtents
        };

        _tempJumpAnchors.Clear();
        GameInstance.GameArena.QueryJumpers(_tempJumpAnchors, bounds);

        JumpAnchor nearestAnchor = null;
        for (int i = 0; i < _tempJumpAnchors.Count; ++i)
        {
            if ((context.Character.Position - _tempJumpAnchors[i].Position).SquareMagnitude < activationRadius * activationRadius)
            {
                nearestAnchor = _tempJumpAnchors[i];
                break;
            }
        }
        
        if (!context.WasTouchingJumper && nearestAnchor != null) 
        {
            // Project velocity onto anchor's axis - add more if we're not traveling fast enough
            Vector2D jumpVelocity = Vector2D.Rotate(new Vector2D(0f, 1f), nearestAnchor.Angle);
            float travelSpeed = Vector2D.Dot(context.Velocity, jumpVelocity);
            float force = nearestAnchor.Force * GameInstance.Config.PlayerForceScale - travelSpeed;
            if (force > 0f) 
            {
                context.Velocity += jumpVelocity * force;
                context.WasGrounded = false;
            }

            // Server sends messages, client keeps track of it for de-sync
            if (Context == GameContext.Server) 
            {
                var jumperData = Engine.ServerContext.BeginMessage(ServerMessages.CHARACTER_JUMPOVERRIDE);
                jumperData.WriteUInt16(Owner.PlayerID);
                jumperData.WriteSingle(nearestAnchor.Position.X, 0.1f);
                jumperData.WriteSingle(nearestAnchor.Position.Y, 0.1f);
                jumperData.WriteSingle(nearestAnchor.Angle, 0.1f);
                Engine.ServerContext.EndMessage(jumperData, QoSChannel.SequencedOverOrdered);
            }
            else if (Context == GameContext.Client) {
                // This gets checked in the "PlayerEntity" class, sends a message to us
                TouchedJumper = nearestAnchor;
            }
        }
        context.WasTouchingJumper = nearestAnchor != null;
    }

    /// <summary>
    /// Starts a perk's effect; a null perk is ignored. Unlisted perk IDs are logged.
    /// </summary>
    public void ApplyPerk(Perk perk)
    {
        if (perk == null) 
        {
            return;
        }

        PerkType type = (PerkType)perk.ID;
        switch (type) 
        {
            case PerkType.SuperSpeed: 
            {
                _mainContext.IsSuperspeed = true;
                break;
            }

            case PerkType.SuperShield: 
            {
                _hasSuperShield = true;
                _superShield = MaxSuperShield;
                break;
            }

            case PerkType.TriggerHappy: 
            {
                _hasTriggerHappy = true;
                _primaryWeaponContext.Multiplier = TriggerHappyRechargeMultiplier;
                _secondaryWeaponContext.Multiplier = TriggerHappyRechargeMultiplier;
                break;
            }

			case PerkType.SelfHeal: 
            {
                _hasSelfHeal = true;
                // Heals to HealthMax truncated to a whole number and turns on faster regeneration.
                _health = (int)GameInstance.Config.HealthMax; // Instant heal 100% first
                break;
            }

            case PerkType.SentryMachinegun:
            case PerkType.SentryRocket:
            case PerkType.SentryRailgun:
            case PerkType.DroneMachinegun:
            case PerkType.DroneLightning:
            case PerkType.DroneRocket:
            case PerkType.DroneFlame:
            {
                if (_robotTemplateMap.ContainsKey(type))
                {
                    // Robots are spawned at the character with the perk's duration as their
                    // explode time and the perk ID as their look.
                    SpawnRobot(perk, _robotTemplateMap[type]);
                }
                else
                {
                    Logger.LogError("Unsupported robot type: " + type);
                }
                break;
            }

            case PerkType.AirstrikeRocket: 
            {
                GameInstance.StartAirstrike(Owner, AirstrikeRocketWeaponID);
                break;
            }

            case PerkType.AirstrikeNapalm: 
            {
                GameInstance.StartAirstrike(Owner, AirstrikeNapalmWeaponID);
                break;
            }

            default: 
            {
                Logger.LogError("Unsupported perk type: " + perk);
                break;
            }
        }
    }

    private void SpawnRobot(Perk perk, SentryRobotBase template)
    {
        if (template != null)
        {
            SentryRobotBase robot = GameInstance.Instantiate<SentryRobotBase>(template);
            robot.Position = Position;
            robot.SetOwner(Owner);
            robot.SetExplodeTime(perk.DurationTime);
            robot.VisualID = perk.ID;
            Engine.ServerContext.Spawn(robot);
        }
    }

    /// <summary>
    /// Ends the effect of _activePerk without clearing it; callers reset the field. Robot and
    /// airstrike perks have nothing to undo.
    /// </summary>
    private void DisableActivePerk()
    {
        switch (_activePerk) 
        {
            case PerkType.SuperSpeed: 
            {
                _mainContext.IsSuperspeed = false;
                break;
            }

            case PerkType.SuperShield: 
            {
                _hasSuperShield = false;
                _superShield = 0;
                break;
            }

            case PerkType.TriggerHappy: 
            {
                _hasTriggerHappy = false;
                _primaryWeaponContext.Multiplier = 1f;
                _secondaryWeaponContext.Multiplier = 1f;
                break;
            }

			case PerkType.SelfHeal: 
            {
                _hasSelfHeal = false;
                break;
            }

            case PerkType.SentryMachinegun:
            case PerkType.SentryRocket:
            case PerkType.SentryRailgun:
            case PerkType.DroneMachinegun:
            case PerkType.DroneLightning:
            case PerkType.DroneRocket:
            case PerkType.AirstrikeRocket:
            case PerkType.AirstrikeNapalm:
            case PerkType.DroneFlame:
                break; // Nothing to "disable" for these perks

            default: 
            {
                Logger.LogError("Unsupported perk type: " + _activePerk);
                break;
            }
        }
    }

    // Weapons are not fired from replay-frames
    private void UpdateWeapon(PlayerInputState input, ref InputFrameMeta meta, bool isReplay, float dt)
    {
        // Replay frames return before anything, so weapon timers do not advance during replays
        // either.
        if (isReplay)
            return; // This is a correction frame, weapons are not fired from replay-frames
        
        // While ghosted, both weapons are held off and the primary is selected, but they still
        // update so timers keep running.
        if (_isGhosted)
        {
            // Nothing happens on spawn, kinda-sorta like a spawn-in animation of sorts
            _primaryWeaponContext.SetFire(false);
            _secondaryWeaponContext.SetFire(false);
            _selectedWeapon = false;
            _primaryWeaponContext.Update(dt);
            _secondaryWeaponContext.Update(dt);

            return;
        }

        _currentAimAngle = input.Angle;
        _selectedWeapon = input.IsSecondary;
        _primaryWeaponContext.SetFire(input.Fire && !_selectedWeapon);
        // The secondary weapon cannot fire while carrying the bomb or during the second after a
        // throw.
        _secondaryWeaponContext.SetFire(input.Fire && _selectedWeapon && !IsCarryingBomb && CanPickUpBomb);
        _primaryWeaponContext.SetFireCancel(input.FireCancel && !_selectedWeapon);
        _secondaryWeaponContext.SetFireCancel(input.FireCancel && _selectedWeapon);

        // Releasing fire with the secondary selected while carrying the bomb throws it along the
        // aim. Only the server sends the drop and clears the flag, but both sides record the throw
        // time.
        if (_prevInput.Fire && !input.Fire && _selectedWeapon && IsCarryingBomb)
        {
            if (Context == GameContext.Server)
            {
                GameInstance.GameMode.SendMessage(new DropBombMessage
                {
                    DropFromPawn = this,
                    Velocity = Vector2D.Rotate(new Vector2D(1f, 0f), input.Angle) * BombThrowForce
                });
                _mainContext.IsCarryingBomb = false;
            }
            _timeThrewBomb = Engine.NetworkTime;
        }
        
        // Weapons update before their queues are drained, so shots produced in this update fire in
        // the same frame.
        _primaryWeaponContext.Update(dt);
        _secondaryWeaponContext.Update(dt);

        WeaponQueuedProjectile projectileInfo;
        while (_primaryWeaponContext.DequeueProjectile(out projectileInfo))
        {
            FireProjectile(Context == GameContext.Server, _primaryWeaponContext.WeaponInfo, projectileInfo, ref meta);
        }
        while (_secondaryWeaponContext.DequeueProjectile(out projectileInfo))
        {
            FireProjectile(Context == GameContext.Server, _secondaryWeaponContext.WeaponInfo, projectileInfo, ref meta);
        }
    }
    private void FireProjectile(bool isServer, Weapon weaponInfo, WeaponQueuedProjectile projectileInfo, ref InputFrameMeta meta)
    {
        // Forwards without using the meta.
        FireProjectile(isServer, weaponInfo, projectileInfo);
    }
    private void FireProjectile(bool isServer, Weapon weaponInfo, WeaponQueuedProjectile projectileInfo)
    {
        // Only the server counts shots, and it spawns a debug fuel cell per shot when the owner's
        // debug flag is on.
        if (isServer && Owner != null)
        {
            Owner.TotalShotsFired++;
            if (Owner.DebugFireFuelCells)
            {
                PickupBase cell = GameInstance.Instantiate<PickupBase>("FuelCellPickup");
                cell.Position = Position;
                cell.Velocity = Vector2D.Rotate(new Vector2D(1f, 0f), projectileInfo.ShootAngle + projectileInfo.AngleOffset) * 20f;
                cell.Sleeping = false;
                cell.DespawnTime = -1.0;
                cell.Duration = 0f;
                Engine.ServerContext.Spawn(cell);
            }
        }

        // ShootPos already has correct angles applied, no need for polar conversion
        ProjectileEntity projectile = GameInstance.Instantiate<ProjectileEntity>(_projectileTemplate);
        projectile.Position = projectileInfo.ShootPos;
        projectile.SetWeaponInfo(weaponInfo);
        projectile.IsDoubleDamage = _hasDoubleDamage;
        projectile.ShotSequence = projectileInfo.ShotID;
        projectile.SimDelayTime = projectileInfo.SimDelayTime;
        
        // Begin firing at last step in the frame instead of beginning dt - this is more accurate
        projectile.Fire(Owner, projectileInfo.ShootAngle + projectileInfo.AngleOffset, projectileInfo.Force, !isServer, true);
    }

    // Calculate the point where a line intersects the target circle at exactly 1 point (tangent)
    private Vector2D ProjectRayOntoCircle(Vector2D origin, Vector2D direction, float radius)
    {
        // Solves |origin + t·direction| = radius and takes the larger root. Example: origin (0,
        // 0.5), direction (1, 0), radius 1 gives b = 0, c = -0.75, d = 3, t = √3 / 2 ≈ 0.866, so
        // the point is (0.866, 0.5).
        float sqrvel = direction.SquareMagnitude;
        float b = 2f * (Vector2D.Dot(direction, origin));
        float c = origin.SquareMagnitude - (radius * radius);
        float d = b * b - 4f * (sqrvel) * (c);
        float den = 1f / (2f * (sqrvel));
        d = den * MathUtils.Sqrt(d);
        b = -b * den;
        return (direction * (b + d)) + origin;
    }
    private void SpawnJetpackDeath()
    {
        // Flagged first so GetEntityState reports the jetpack death.
        _isJetpackDeath = true;

        // Spawns a death projectile
        ProjectileEntity projectile = GameInstance.Instantiate<ProjectileEntity>(_projectileTemplate);
        Weapon jetpackDeathWeapon = GameInstance.GameData.GetWeapon(JETPACK_DEATH_WEAPON_ID);
        projectile.Position = Position;
        projectile.SetWeaponInfo(jetpackDeathWeapon);
        // Fire gets a vector of a quarter of the character's velocity plus the weapon's Force
        // upward, and a random value in [-3, 3].
        projectile.Fire(Owner, _mainContext.Velocity * JetpackDeathVelocityInheritance + new Vector2D(0f, jetpackDeathWeapon.Force), 
            (float)GameInstance.RNG.NextDouble() * 6f - 3f, false, false);
    }

    private float ModifySpeed(float speed, float weight, float min = 1.0f)
    {
        // Subtracts weight but never goes below min: a speed of 10 with weight 12 returns 1.
        return MathUtils.Max(speed - weight, min);
    }
    private float GetTotalWeight(PlayerInputState inputState, SimContext context)
    {
        // Adds both weapons' weights, missing weapons counting as 0, and the state penalties:
        // weapons of 1.5 and 0.5 while carrying the bomb give 3.5.
        float weight = (_primaryWeaponContext.WeaponInfo?.Weight ?? 0f) +
            (_secondaryWeaponContext.WeaponInfo?.Weight ?? 0f);

        return weight + 
            (context.IsStunned ? StunWeight : 0f) + 
            (context.IsCarryingBomb ? BombWeight : 0f) + 
            (context.IsSuperspeed ? SuperspeedWeight : 0f);
    }

    /// <summary>
    /// Turns one input into velocity changes on the context and updates fuel, dodge time and Angle.
    /// Horizontal limits are enforced softly, by damping at most 10 units per second per second.
    /// </summary>
    private void ApplyInput(SimContext context, PlayerInputState input, float dt)
    {
        Vector2D moveDir = Vector2D.Zero;
        if (input.MoveLeft)
            moveDir.X = -1f;
        else if (input.MoveRight)
            moveDir.X = 1f;

        Vector2D dir = Vector2D.Zero;
        dir.X = moveDir.X; // The key difference between X and Y movement - X is only used for movement, Y is only used for thrust
        if (input.MoveUp)
            dir.Y = 1f;
        else if (input.MoveDown)
            dir.Y = -1f;

        // Movement
        float runForce = GameInstance.Config.RunForce;
        float jetForce = GameInstance.Config.JetForce;
        float syncedHorzSpeed = GameInstance.Config.RunMaxSpeed;
        float syncedVertSpeed = GameInstance.Config.JetMaxSpeed;
        float syncedJumpSpeed = GameInstance.Config.JumpForce;
        float syncedDodgeSpeed = GameInstance.Config.DodgeForce;

        // Change parameters if midair
        if (!context.WasGrounded) 
        {
            runForce = GameInstance.Config.FlyForce;
            syncedHorzSpeed = GameInstance.Config.FlyMaxSpeed;
        }

        // Weight
        float totalWeight = GetTotalWeight(input, context);
        // Weight lowers run, jetpack, jump and dodge speeds alike, each to no less than 1.
        syncedHorzSpeed = ModifySpeed(syncedHorzSpeed, totalWeight, 1.0f);
        syncedVertSpeed = ModifySpeed(syncedVertSpeed, totalWeight, 1.0f);
        syncedJumpSpeed = ModifySpeed(syncedJumpSpeed, totalWeight, 1.0f);
        syncedDodgeSpeed = ModifySpeed(syncedDodgeSpeed, totalWeight, 1.0f);

        // Scaling
        if (GameInstance.Config.PlayerForceScale != 1f) 
        {
            runForce *= GameInstance.Config.PlayerForceScale;
            jetForce *= GameInstance.Config.PlayerForceScale;
            syncedHorzSpeed *= GameInstance.Config.PlayerForceScale;
            syncedVertSpeed *= GameInstance.Config.PlayerForceScale;
            syncedJumpSpeed *= GameInstance.Config.PlayerForceScale;
            syncedDodgeSpeed *= GameInstance.Config.PlayerForceScale;
        }

        // Max horizontal speed, don't cut vertical speed here otherwise that interferes with bounce/jump boost extrapolation
        // Horizontal speed actually gets bounced off or sticky jumps applied to it, but vertically you can go faster than
        // normal speed without extra boosts. Example instance - sticky jumper on the arena walls
        moveDir *= syncedHorzSpeed;
            
        // Magnetically pull in the opposite direction of velocity to upset momentum
        Vector2D pullDirection = Vector2D.Zero;
        if (moveDir.SquareMagnitude > 0f) 
        {
            float pullMagnitude = moveDir.Magnitude;
            pullDirection = moveDir / pullMagnitude;

            // Only speeds up toward the target speed: target 6 with 2 already in that direction
            // leaves 4, clamped to runForce·dt (30 × 0.05 = 1.5). Faster movement is never braked
            // here.
            float diff = pullMagnitude - Vector2D.Dot(context.Velocity, pullDirection);
            diff = MathUtils.Clamp(diff, 0f, runForce * dt);
            context.Velocity += pullDirection * (diff / 1f);
        }

        if (input.MoveUp) 
        {
            if (_jetFuel > 0f) 
            {
                // A jump from the ground or a slope sets upward speed and trades some of it for
                // sideways speed: JumpForce 10 while moving sideways gives Y 7.5 and adds 2.5 to
                // X.
                if (context.WasGrounded || context.WasSliding) 
                {
                    // Base vertical velocity
                    context.Velocity.Y = syncedJumpSpeed * (1f - (MathUtils.Abs(pullDirection.X) * JumpVertReduction));

                    // X-component of jump - jetpacking in a direction helps you move faster in that direction
                    context.Velocity.X += syncedJumpSpeed * pullDirection.X * JumpHorzBoost;
                }

                // Apply jetpack force 
                float thrustDiff = MathUtils.Max(syncedVertSpeed - context.Velocity.Y, 0f);
                // Gravity is added to the thrust so that, after ApplyGravity takes it off, the net
                // upward acceleration is JetForce, up to the weighted vertical speed.
                float syncedJetForce = jetForce + GameInstance.Config.Gravity;
                context.Velocity.Y += MathUtils.Min(thrustDiff, syncedJetForce * dt);

                context.WasGrounded = false;

                ConsumeFuel(GameInstance.Config.FuelUseAmount * dt);
            }
        }
        else 
        {
            // Fuel only regenerates while up is not held, after the delay set by the last use;
            // this runs only while alive and not ghosted.
            if (GameInstance.Engine.NetworkTime >= _fuelRegenTime)
            {
                _jetFuel += GameInstance.Config.FuelRegenAmount * dt;
            }

            if (_jetFuel >= GameInstance.Config.FuelMax)
                _jetFuel = GameInstance.Config.FuelMax;
        }

        if (input.Dodge && CanDodge) 
        {
            if (MathUtils.Abs(dir.X) < float.Epsilon &&
                MathUtils.Abs(dir.Y) < float.Epsilon) 
            {
                // With no direction held, the dodge goes the way the character faces: an angle
                // above 90 and up to 270 degrees goes left.
                dir.X = (Angle > 90f && Angle <= 270f) ? -1f : 1f;
            }

            // A dodge with no vertical input, or downward on the ground, gets a 0.5 upward part,
            // so (1, 0) becomes (1, 0.5), normalized to about (0.894, 0.447).
            if (MathUtils.Abs(dir.Y) < float.Epsilon || (context.WasGrounded && dir.Y < 0f)) 
            {
                dir.Y = 0.5f;
            }

            context.Velocity += dir.Normalized * syncedDodgeSpeed;
            context.WasGrounded = false;

            // Limit vertical speed
            float limit = syncedVertSpeed * DodgeSpeedLimitMultiplier;
            if (MathUtils.Abs(context.Velocity.Y) > limit) 
            {
                context.Velocity.Y = MathUtils.Sign(context.Velocity.Y) * limit;
            }

            _timeDodged = Engine.NetworkTime;
        }

        // Velocity always dampens toward the maximum speed - gravity pulling the player down eventually slows them
        // and keeps jetpacking at the max vertical speed
        
        float speedLimit = syncedHorzSpeed;
        // The limit uses RunMaxMultiplier on the ground or a slope and FlyMaxMultiplier in the
        // air.
        if (context.WasGrounded || context.WasSliding)
            speedLimit *= GameInstance.Config.RunMaxMultiplier;
        else
            speedLimit *= GameInstance.Config.FlyMaxMultiplier;
        if (MathUtils.Abs(context.Velocity.X) > speedLimit) 
        {
            float magnitude = MathUtils.Abs(context.Velocity.X) - speedLimit;
            magnitude = MathUtils.Clamp(magnitude, 0f, VelocityDampener * dt);
            context.Velocity.X -= magnitude * MathUtils.Sign(context.Velocity.X);
        }

        // Vertical speed at max can go up to 3x the effective maximum due to jetpacking
        float vertSpeedLimit = syncedVertSpeed * VerticalSpeedLimitMultiplier;
        // Vertical speed is allowed up to three times the weighted jetpack speed before damping
        // starts.
        if (MathUtils.Abs(context.Velocity.Y) > vertSpeedLimit) 
        {
            float magnitude = MathUtils.Abs(context.Velocity.Y) - vertSpeedLimit;
            magnitude = MathUtils.Clamp(magnitude, 0f, VelocityDampener * dt);
            context.Velocity.Y -= magnitude * MathUtils.Sign(context.Velocity.Y);
        }

        // "Push" force against the ceiling to keep the player into the playable area for more than a frame
        // Decreases Y velocity if it is positive
        if (context.Velocity.Y > 0f) 
        {
            // Within 4 units of the arena's top bound, upward speed loses CeilingDampener·dt of
            // itself each frame: at dt 0.02 that is 10%.
            if (Position.Y > _arenaCeilingY - MapCeilingY) 
            {
                context.Velocity.Y -= context.Velocity.Y * CeilingDampener * dt;
            }
        }

        // Update input and angle
        Angle = input.Angle;
    }
    /// <summary>
    /// Grounded, non-sliding characters moving down are held at -1 rather than gaining speed.
    /// Otherwise downward speed reduces gravity: with Gravity 20 and Y speed -10 the pull is 15,
    /// and it stops at -40. Sliding halves the pull.
    /// </summary>
    private void ApplyGravity(SimContext context, float dt)
    {
        // A little extra time before removing the ground, helps with collisions
        // If we're touching the ground, not sliding, and trying to fall, negate the force - there might be
        // something we're not detecting here causing a "jiggle", so more stability is needed.
        // Contextually not trying to fall only occurs if we are touching jumpers for now
        if (context.WasGrounded && !context.WasSliding && context.Velocity.Y < 0f) 
        {
            context.Velocity.Y = -1f;
        }
        else 
        {
            float finalGravity = GameInstance.Config.Gravity;

            // Acceleration upward is slower to make for more realistic fall speeds
            // Characters tend to fall too slow, but apex of the jump is also too fast
            if (context.Velocity.Y < 0f)
                finalGravity += context.Velocity.Y * GravityFallMultiplier;

            // Save some instructions and just don't bother if gravity is not accelerating the player
            if (finalGravity > 0f)
                context.Velocity.Y -= finalGravity * dt * (context.WasSliding ? 0.5f : 1.0f);
        }
    }
    /// <summary>
    /// Grounded slopes steeper than the threshold push the character downhill along the normal's X
    /// part and keep it pressed to the surface. The threshold drops to 65% once sliding, so 40°
    /// becomes 26° and sliding does not flicker on and off. A ceiling hit feeds the controller's
    /// velocity into sideways speed but never counts as sliding.
    /// </summary>
    private bool ApplySliding(SimContext context, PlayerInputState input, float dt)
    {
        float slopeThreshold = SlopeSlideThreshold * MathUtils.Deg2Rad; // Degrees to radians
        
        // Movement hysteresis, makes it so you don't always automatically slide down
        if (context.WasSliding) 
            slopeThreshold *= 0.65f;

        // Sliding, angle is derived from surface normal
        float angle = 0f;
        if (context.WasGrounded)
            angle = MathUtils.Acos(MathUtils.Abs(context.GroundNormal.Y));
        if (context.WasGrounded && angle >= slopeThreshold) 
        {
            context.Velocity.X += context.GroundNormal.X * dt * SlopeSlideFactorGround;
            context.Character.Move(new Vector2D(context.Character.Velocity.X, context.Character.Velocity.Y), false, false);

            // Keeps the player against the sliding surface
            context.Velocity.Y = MathUtils.Max(context.Velocity.Y, -1f);

            return true;
        }

        // Ceiling sliding
        if (context.Character.HitCeiling) 
        {
            // X velocity is projected onto the ceiling
            float x = context.Character.Velocity.X * SlopeSlideFactorCeiling * CeilingSlideBoost * MathUtils.Abs(context.Character.SurfaceNormal.X);
            
            // Sideways speed on the ceiling grows with how slanted the ceiling is, through the
            // normal's X part.
            context.Velocity.X += x;

            // If not jetpacking, apply the small projection to velocity
            if (!input.MoveUp)
                context.Velocity.Y = context.Character.Velocity.Y / dt;

            // Step down on this frame
            context.Character.Move(context.Character.Velocity, false, false);
        }

        return false;
    }

    /// <summary>
    /// Moves X velocity toward ±minSpeed without passing it: 5 with minSpeed 3 and friction 30 at
    /// dt 0.1 drops to 2 and is clamped to 3. Speeds already within ±minSpeed are left alone.
    /// </summary>
    private void ApplyFriction(SimContext context, float minSpeed, float dt)
    {
        float frictionFactor = context.WasGrounded ? GroundFriction : AirFriction;

        if (context.Velocity.X > minSpeed) 
        {
            context.Velocity.X -= frictionFactor * dt;

            if (context.Velocity.X < minSpeed)
                context.Velocity.X = minSpeed;
        } 
        else if (context.Velocity.X < -minSpeed) 
        {
            context.Velocity.X += frictionFactor * dt;

            if (context.Velocity.X > -minSpeed)
                context.Velocity.X = -minSpeed;
        }
    }

    private void UpdateGroundNormal(SimContext context)
    {
        context.GroundNormal = context.Character.GroundNormal;
        // Only the main context's normal is published through GroundNormal.
        if (context == _mainContext)
            _groundNormal = context.GroundNormal;
    }

    // Consumes fuel, starts countdown for fuel regeneration - fuel is then slowly regenerated until full
    private void ConsumeFuel(float amount, float additionalRegenDelay = 0f)
    {
        if (InfiniteJetpack)
            return;

        // Every use restarts the regeneration wait, so with FuelRegenDelay 1, regeneration resumes
        // one second after the last use. Fuel is clamped at 0, and InfiniteJetpack skips all of
        // this.
        _jetFuel -= amount;

        // If fuel amount isn't constant, character takes longer to recharge 
        _fuelRegenTime = (GameInstance.Engine.NetworkTime + 
            GameInstance.Config.FuelRegenDelay + additionalRegenDelay);

        // Clamp to 0
        if (_jetFuel < 0.0f)
            _jetFuel = 0.0f;
    }

    public void StepDown()
    {
        // Snaps the main context down by up to 1 unit and marks it grounded only if it found
        // ground.
        _mainContext.WasGrounded = _mainContext.Character.StepDown(1f);
        Position = _mainContext.Character.Position;
    }

    public void SetWeapon(Weapon weapon, bool primary)
    {
        if (primary)
        {
            // Resetting with a new weapon replaces the context's weapon and its state.
            _primaryWeaponContext.Reset(weapon);
        }
        else
        {
            _secondaryWeaponContext.Reset(weapon);
        }
    }

    public void SetLoadout(LoadoutInfo loadout)
    {
        // Sets both weapons, each through SetWeapon, resetting both contexts.
        SetWeapon(loadout.PrimaryWeapon, true);
        SetWeapon(loadout.SecondaryWeapon, false);
    }
    /// <summary>
    /// Pushes that arrive after this frame's step go straight into the main context; earlier ones
    /// are queued and applied to both contexts after the step. Long pushes unground the character
    /// in both cases.
    /// </summary>
    public override void AddForce(Vector2D force)
    {
        if (DisableAddForce)
            return;

        if (_updatedThisFrame)
        {
            bool groundCheck = force.SquareMagnitude > ForceUngroundSquaremagnitude;
            if (groundCheck)
                _mainContext.WasGrounded = false;

            _mainContext.Velocity += force;
        }
        else
        {
            _hasQueuedForceAdd = true;
            _queuedForceAdd += force;
        }
    }
    /// <summary>
    /// Weapons without a stance listed here, and a null weapon, have no vertical offset.
    /// </summary>
    public float GetWeaponOffset(Weapon weaponInfo)
    {
        float offsetPos = 0f;
        if (weaponInfo != null)
        {
            switch (weaponInfo.WeaponType.StanceID) 
            {
                case WeaponStance.BULLET:
                case WeaponStance.ROCKET:
                {
                    offsetPos = ShootVerticalOffset;
                    break;
                }
                case WeaponStance.BOMB:
                {
                    offsetPos = ThrowVerticalOffset;
                    break;
                }
                default: break;
            }
        }

        return offsetPos;
    }
    /// <summary>
    /// Steps 16 ms at a time to estimate how far the character slides before stopping. With an X
    /// speed of 2 and friction 50 each step removes 0.8: 0.032 + 0.0192 + 0.0064 = 0.0576 units. Y
    /// is only estimated in the air, with gravity as the brake.
    /// </summary>
    public Vector2D GetDecelerationDistance()
    {
        const float deltaTime = 0.016f;
        const float thresh = 0f;
        Vector2D stopDistance = new Vector2D();

        float deaccel = IsGrounded ? GroundFriction : AirFriction;
        float xVel = Velocity.X, yVel = Velocity.Y;
        if (xVel > thresh)
        {
            while (xVel > thresh)
            {
                stopDistance.X += xVel * deltaTime;
                xVel -= deaccel * deltaTime;
                if (xVel < thresh)
                    xVel = thresh;
            }
        }
        else if (xVel < -thresh) 
        {
            while (xVel < -thresh)
            {
                stopDistance.X += xVel * deltaTime;
                xVel += deaccel * deltaTime;
                if (xVel > -thresh)
                    xVel = -thresh;
            }
        }

        if (!IsGrounded) 
        {
            // We don't need to consider the jetpack force here (yet) - we'd have to know exactly when the player is thrusting
            // Gravity could be very messy too
            float gravity = -GameInstance.Config.Gravity;
            if (yVel > thresh) 
            {
                while (yVel > thresh)
                {
                    stopDistance.Y += yVel * deltaTime;
                    yVel += gravity * deltaTime;
                    if (yVel < thresh)
                        yVel = thresh;
                }
            }
            else if (yVel < -thresh) 
            {
                yVel += gravity * deltaTime;
                stopDistance.Y += yVel;
            }
        }

        return stopDistance;
    }

    public void SetFuel(float fuel)
    {
        // Capped at FuelMax; there is no lower clamp.
        _jetFuel = MathUtils.Min(fuel, GameInstance.Config.FuelMax);
    }

    public void ResetSecondaryWeaponCharge()
    {
        // Resets only the secondary weapon's context.
        _secondaryWeaponContext.Reset();
    }

    /// <summary>
    /// Physics state that UpdateContext steps, kept separate so the main and correction simulations
    /// do not share velocity or contact flags. Only the constructor's fields are set here; the
    /// others start false or zero.
    /// </summary>
    private class SimContext
    {
        public CharacterController2D Character;
        public Vector2D Velocity;
        public Vector2D GroundNormal;
        public bool WasGrounded;
        public bool WasSliding;
        public bool WasTouchingJumper;
        public bool IsCarryingBomb;
        public bool IsStunned;
        public bool IsSuperspeed;

        public SimContext(CharacterController2D controller, Vector2D pos)
        {
            Character = controller;
            Character.Position = pos;
            Velocity = Vector2D.Zero;
            WasGrounded = false;
            WasSliding = false;
            WasTouchingJumper = false;
        }
    }
}
}
