using System;
using Neon.Core.Entities;
using Neon.Core.IO;
using NeonUnityClient;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Signals;
using Source.Core.ArmajetClientService;
using Source.Core.NeonService;
using Source.Core.ResourceServices;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Graphics;
using Source.Game.InputDevices;
using Source.Game.Objects.Projectiles;
using Source.Game.Objects.Pawns.View;
using Source.Game.UI.Gameplay;
using Source.Game.UI.Gameplay.HUD;
using Source.Core.FTUE;
using Source.Game.Util;
using System.Collections.Generic;
using NorviRio.Core;
using NorviRio.Data;
using Source.Core.UI;
using Source.Core.WebServices;
using SYBEVAN.DependencyInjection.Context;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Source.Game.Objects.Pawns.Client
{
	/// <summary>
	/// Client representation of a pawn in game.
	/// </summary>
	public sealed class PawnFacade : SYBEVANBehaviour, IEntityFacade, IInitialize, IDisposable
	{
		private const int MaxHealth = 100;

		private CharacterEntity _entity;
		private PawnView _visualAsset;
		private Interpolator<PawnFrameData> _interpolator;
		private Vector3 _previousPosition;
		private Vector3 _position;
		private Vector2 _serverVelocity;
		private int _previousEquippedWeaponID;
		private GameTeam _previousTeam;
		private Vector2 _serverPosition;
		private float _lookAngle;
		private PlayerInputState _previousInput;
		private bool _wasGrounded;
		private float _previousPerkChargeAmount;
		private Vector2 _vectorCache;
		private Vector2 _laserEndCache;
		private BatchInstanceInfo _batchInfo;
		private int _previousKillStreak;
		private int _previousFuelCells;
		private JetpackDeath _jetpackDeathInstance;
		private JetpackDeath _jetpackDeath;
		private bool _jetpackDeathPlaying;
		private bool _isDead;
		private bool _isJetpackDeath;
		private Vector2D _cachedVelocity;
		private bool _isGibbed;
		private AvatarVisualData _avatarVisualData;
		private AvatarSkinVisualData _avatarSkinVisualData;
		private bool _hasShotThisFrame;
		private bool _cachedSpawnStateGhosted;
		private bool _cachedSpawnStateInitial;
		private bool _isInvisible;
		private float _weaponCharge;

		#region Delegates and Events
		
		public event PawnSpawnedHandler PawnSpawned;
		
		public event PawnDespawnedHandler PawnDespawned;

		public event PawnFacadeDied FacadeDied;

		public event PawnFacadeSpawned FacadeSpawned;

		public event TeamChangedHandler TeamChanged;
		
		public event PawnSelectedWeaponChangedHandler PawnWeaponSwitched;
        
		public event PawnAmmoChangedHandler PawnAmmoChanged;

		public event PawnFuelChangedHandler PawnFuelChanged;
		
		public event PawnDodgedHandler PawnDodged;

		#endregion

		#region Dependencies
		
		[Inject] private Source.Game.InputDevices.IInputDevice InputDevice { get; set; } = null;

		[Inject] private IVisualDataService VisualDataService { get; set; } = null;

		[Inject] private INeonService NeonService { get; set; } = null;

		[Inject] private GameObjectContext Context { get; set; } = null;
		
		[Inject] private PawnFlagChangedSignal PawnFlagChangedSignal { get; set; } = null;
		
		[Inject] private PawnShieldChangedSignal PawnShieldChangedSignal { get; set; } = null;
		
		[Inject] private PawnSuperShieldChangedSignal PawnSuperShieldChangedSignal { get; set; } = null;
		
		[Inject] private ActorAngleChangedSignal ActorAngleChangedSignal { get; set; } = null;
		
		[Inject] private ActorInclineChangedSignal ActorInclineChangedSignal { get; set; } = null;
		
		[Inject] private ActorSpawnedSignal ActorSpawnedSignal { get; set; } = null;

		[Inject] private ActorCurrentVelocitySignal ActorCurrentVelocitySignal { get; set; } = null;
		
		[Inject] private JumperHitSignal JumperHitSignal { get; set; } = null;
		
		[Inject] private PawnWeaponChangedSignal PawnWeaponChangedSignal { get; set; } = null;

		[Inject] private WeaponChargeChangedSignal WeaponChargeChangedSignal { get; set; } = null;

		[Inject] private IDataService DataService { get; set; } = null;
		
		[Inject] private ActorDiedSignal ActorDiedSignal { get; set; } = null;
		
		[Inject] private PawnAmmoChangedSignal PawnAmmoChangedSignal { get; set; } = null;

		[Inject] private UpdatePerkFillSignal UpdatePerkFillSignal { get; set; } = null;
		
		[Inject] private PlayerShotFiredSignal PawnShotFiredSignal { get; set; } = null;

		[Inject] private PlayerHealthChangedSignal PlayerHealthChangedSignal { get; set; } = null;
		
		[Inject] private PawnStuckChangedSignal PawnStuckChangedSignal { get; set; } = null;
		
		[Inject] private PawnKillStreakChangedSignal PawnKillStreakChangedSignal { get; set; } = null;
		
		[Inject] private PawnFuelCellsChangedSignal PawnFuelCellsChangedSignal { get; set; } = null;
		
		[Inject] private ChatMessageReceivedSignal ChatMessageReceivedSignal { get; set; } = null;

		[Inject] private ChatWindowToggledSignal ChatWindowToggledSignal { get; set; } = null;
		
		[Inject] private PawnKilledSignal PawnKilledSignal { get; set; } = null;
		
		[Inject] private PostFacadeSpawnedSignal PostEntitySpawnedSignal { get; set; } = null;
		
		[Inject] private EntityDespawnedSignal EntityDespawnedSignal { get; set; } = null;

		[Inject] private PredictedProjectileSpawnedSignal PredictedProjectileSpawnedSignal { get; set; } = null;

		[Inject] private ProjectilePool ProjectilePool { get; set; } = null;

		[Inject] private IResourceService ResourceService { get; set; } = null;
		
		[Inject] private PostGameTickSignal PostGameTickSignal { get; set; } = null;

		[Inject] private IArmajetClientService ArmajetClientService { get; set; } = null;

		[Inject] private LoadoutConfirmedSignal LoadoutConfirmedSignal { get; set; } = null;

		[Inject] private InputStateContainer InputStateContainer { get; set; } = null;

		[Inject] private LocalPlayerKilledSignal LocalPlayerKilledSignal { get; set; } = null;

		#endregion
		
		/// <summary>
		/// Username of whoever owns this pawn.
		/// </summary>
		public string OwnerName
		{
			get { return _entity?.Owner?.Name; }
		}
		
		public bool IsAlive { get { return _entity?.IsAlive ?? false; } }
		
		public bool IsGhosted { get { return _entity?.IsGhosted ?? false; } }
		
		public bool IsCarryingBomb { get { return _entity?.IsCarryingBomb ?? false; } }

		/// <summary>
		/// Weapon currently equipped by this pawn.
		/// </summary>
		public Weapon CurrentWeapon { get { return _entity?.EquippedWeaponInfo; } }

		/// <summary>
		/// Primary weapon equipped by this pawn.
		/// </summary>
		public Weapon PrimaryWeapon { get { return _entity?.PrimaryWeapon; } }

		/// <summary>
		/// Secondary weapon equipped by this pawn.
		/// </summary>
		public Weapon SecondaryWeapon { get { return _entity?.SecondaryWeapon; } }

		/// <summary>
		/// Angle this pawn is facing towards.
		/// </summary>
		public float Angle { get { return _lookAngle; } set { _lookAngle = value; } }

		/// <summary>
		/// Player ID of whoever owns this facade.
		/// </summary>
		public int PlayerID { get { return _entity?.Owner?.PlayerID ?? 0; } }

		/// <summary>
		/// Local velocity based on frame deltas (should rarely, if ever, get used).
		/// </summary>
		public Vector2 LocalVelocity
		{
			get
			{
				// Divides by Time.deltaTime; a zero delta gives infinity or NaN.
				return (Vector2)(_position - _previousPosition) / Time.deltaTime;
			} 
		}

		/// <summary>
		/// Position of the pawn in world space.
		/// </summary>
		public Vector3 Position
		{
			get { return _position; }
		}

		/// <summary>
		/// Position from Server. Should only use for FX positioning, not for nametags etc.
		/// </summary>
		public Vector3 ServerPosition => _serverPosition;

		/// <summary>
		/// Team that this pawn belongs to.
		/// </summary>
		public GameTeam Team { get { return _entity?.Owner?.Team ?? GameTeam.None; } }

		/// <summary>
		/// Perk Pawn owns
		/// </summary>
		public Perk Perk { get { return _entity?.Owner.EquippedPerk; } }

		/// <summary>
		/// Perk charge amount
		/// </summary>
		public float PerkCharge { get { return _entity?.PerkCharge ?? 0f; } }
		
		/// <summary>
		/// Returns true when this pawn currently has a one-shot weapon equipped (Sniper, Shotgun, etc).
		/// </summary>
		public bool HasOneShotWeapon
		{
			get { return _entity?.EquippedWeaponContext.IsOneShot ?? false; }
		}

		/// <summary>
		/// Weapon Context for the current weapon equipped
		/// </summary>
		public WeaponContext CurrentWeaponContext { get { return _entity?.EquippedWeaponContext; } }

		/// <summary>
		/// Weapon Context for the Primary Weapon equipped
		/// </summary>
		public WeaponContext PrimaryWeaponContext { get { return _entity?.PrimaryWeaponContext; } }

		/// <summary>
		/// Weapon Context for the Secondary Weapon equipped
		/// </summary>
		public WeaponContext SecondaryWeaponContext { get { return _entity?.SecondaryWeaponContext; } }

		/// <summary>
		/// Returns true if this pawn is aiming with secondary (a bow, shotgun, grenade launcher, etc)
		/// </summary>
		public bool IsAiming { get; set; }

		/// <summary>
		/// Returns true if this pawn is firing its weapon.
		/// </summary>
		public bool IsFiring
		{
			get
			{
				if (IsOwner)
				{
					FTUEService instance = FTUEService.Instance;
					if (instance?.IsActive == true && instance.HasFrozenInputs)
					{
						return false;
					}
				}

				return (_entity?.InputState.Fire ?? false) && !(_entity?.InputState.FireCancel ?? false);
			}
		}

		/// <summary>
		/// Returns true if this pawn is attempting to cancel their weapon input.
		/// </summary>
		public bool IsFireCancelling
		{
			get { return _entity?.InputState.FireCancel ?? false; }
		}

		/// <summary>
		/// Returns whether this facade is owned by the local client.
		/// </summary>
		public bool IsOwner
		{
			get { return _entity?.IsOwner ?? false; }
		}

		/// <summary>
		/// Returns the current primary weapon multiplier.
		/// </summary>
		public float PrimaryWeaponMultiplier
		{
			get { return _entity?.PrimaryWeaponContext?.Multiplier ?? 1f; }
		}

		/// <summary>
		/// Returns the current secondary weapon multiplier.
		/// </summary>
		public float SecondaryWeaponMultiplier
		{
			get { return _entity?.SecondaryWeaponContext?.Multiplier ?? 1f; }
		}

		/// <summary>
		/// Returns the current primary weapon regeneration multiplier.
		/// </summary>
		public float PrimaryWeaponRegenMultiplier
		{
			get { return _entity?.PrimaryWeaponContext?.RegenMultiplier ?? 1f; }
		}

		/// <summary>
		/// Returns the current secondary weapon regeneration multiplier.
		/// </summary>
		public float SecondaryWeaponRegenMultiplier
		{
			get { return _entity?.SecondaryWeaponContext?.RegenMultiplier ?? 1f; }
		}
		
		/// <summary>
		/// Returns the dodge recharge time in seconds.
		/// </summary>
		public float DodgeRechargeTime
		{
			get { return _entity?.DodgeRechargeTime ?? 0; }
		}

		/// <summary>
		/// Reference to all renderers that make up the players visual representation.
		/// </summary>
		public Renderer[] BatchedRenderers
		{
			get { return _visualAsset != null ? _visualAsset.BatchedRenderers : null; }
		}

		/// <summary>
		/// Batch Instance ID for the player.
		/// </summary>
		public int BatchInstanceID => _visualAsset.BatchedInstanceID;
		public BatchInstanceInfo BatchInfo => _visualAsset.BatchInstanceInfo;

		/// <summary>
		/// Reference to the main player renderer.
		/// </summary>
		public Renderer PlayerRenderer
		{
			get { return _visualAsset != null ? _visualAsset.Renderer : null; }
		}

		/// <summary>
		/// Returns true if pawn is invisible.
		/// </summary>
		public bool IsInvisible => _isInvisible;

		/// <summary>
		/// Fuel level 0-1
		/// </summary>
		public float Fuel
		{
			get { return _entity?.CurrentFuelPercent ?? 0; }
		}

		/// <summary>
		/// Fuel cell count
		/// </summary>
		public int FuelCells
		{
			get { return _entity?.FuelCells ?? 0; }
		}
		
		// True if this pawn has completed an initial spawn and had took Spawn()
		public bool HasSpawned { get; private set; }

		public void Initialize()
		{
			// Setup Signal Callbacks
			SignalBase<Action<ProjectileFacade, int, bool>> stuckChangedSignalBase = PawnStuckChangedSignal;
			stuckChangedSignalBase?.Register(OnPlayerStuck);

			ChatMessageReceivedSignal chatMessageRecSignal = ChatMessageReceivedSignal;
			chatMessageRecSignal?.Register(OnChatMessageReceived);
			
			SignalBase<Action<BasePlayerController, bool>> chatWindowToggleSignal = ChatWindowToggledSignal;
			chatWindowToggleSignal?.Register(OnChatWindowToggled);

			SignalBase<Action<BasePlayerController, BasePlayerController, KillInfo>> pawnKilledSignalBase = PawnKilledSignal;
			pawnKilledSignalBase?.Register(OnPawnKilled);
			
			SignalBase<Action<INetworkedEntity>> postEntitySpawnedSignal = PostEntitySpawnedSignal;
			postEntitySpawnedSignal?.Register(OnPostFacadeSpawned);

			SignalBase<Action<INetworkedEntity>> entityDespawnedSignal = EntityDespawnedSignal;
			entityDespawnedSignal?.Register(OnEntityDespawned);
			
			SignalBase<Action<ProjectileEntity>> predictedProjectileSpawnedSignalBase = PredictedProjectileSpawnedSignal;
			predictedProjectileSpawnedSignalBase?.Register(OnPredictedProjectileSpawned);

			PostGameTickSignal.Register(PostGameTick);
			
			SignalBase<Action<bool, float>> weaponChargeChangedSignalBase = WeaponChargeChangedSignal;
			weaponChargeChangedSignalBase?.Register(OnWeaponChargeChanged);
			
			// Create Position Interpolator
			_interpolator = new Interpolator<PawnFrameData>(ArmajetClientService.Timestep);
		}

		private void PostGameTick(float dt)
		{
			if (_entity != null)
			{
				// One frame per game tick at the service timestep; Interpolate in
				// Update/LateUpdate blends between these frames.
				_interpolator.AppendFrame(new PawnFrameData { Pos = _entity.Position, Angle = _entity.Angle });
			}
		}

		/// <summary>
		/// Update call for pawn
		/// </summary>
		private void Update()
		{
			if (_entity != null)
			{
				if (_entity.IsOwner)
				{
					PlayerInputState state = _entity.InputState;

					// XOR marks a change since the last frame, so each flag signal fires on the
					// edge only.
					if (_previousInput.MoveLeft ^ state.MoveLeft)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.MoveLeft, state.MoveLeft);
					}

					if (_previousInput.MoveRight ^ state.MoveRight)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.MoveRight, state.MoveRight);
					}

					if (_previousInput.MoveUp ^ state.MoveUp)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.Jetpacking, state.MoveUp);
					}

					// Fires every frame while there is no horizontal input, not just on the edge.
					if (!state.MoveLeft && !state.MoveRight)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.Still, true);
					}

					if (_wasGrounded ^ _entity.IsGrounded)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.Grounded, _entity.IsGrounded);

						if (_entity.IsGrounded)
						{
							ActorCurrentVelocitySignal.Fire(_serverVelocity, _entity.IsOwner);
						}
						else
						{
							PawnFlagChangedSignal.Fire(PawnFlag.Jump, true);
						}
					}

					// Set direction based on input
					if (_visualAsset != null)
					{
						Vector2 direction = Vector2.zero;
						direction.x = (state.MoveRight ? 1 : 0) - (state.MoveLeft ? 1 : 0);
						direction.y = (state.MoveUp ? 1 : 0) - (state.MoveDown ? 1 : 0);

						_visualAsset.SetDirection(direction);
					}

					// Weapon has changed
					if (_previousInput.IsSecondary != state.IsSecondary)
					{
						// Assumes both weapons are set when the owner toggles secondary.
						int weaponID = (state.IsSecondary) ? _entity.SecondaryWeapon.ID : _entity.PrimaryWeapon.ID;
						// Caching the ID stops OnSnapshotReceived from raising the same switch
						// again when the server confirms it.
						_previousEquippedWeaponID = weaponID;
						UpdateWeaponChanged(!state.IsSecondary, weaponID);
						PawnWeaponSwitched?.Invoke(!state.IsSecondary, weaponID);
					}
					
					// Weapon Charging state changed
					if ((_previousInput.Fire ^ state.Fire || _previousInput.FireCancel ^ state.FireCancel) && (_entity.IsAlive && !_entity.IsGhosted))
					{
						PawnFlagChangedSignal.Fire(PawnFlag.WeaponCharging, (state.Fire && !state.FireCancel));
					}

					// Cache Local Player State
					_wasGrounded = _entity.IsGrounded;
					// Cached after all edge checks; moving this earlier would hide every change
					// made this frame.
					_previousInput = _entity.InputState;
					
					// Check if hit jumper
					if (_entity.HasTouchedJumper && _entity.TouchedJumper != null)
					{
						// Calculate bounce direction
						JumpAnchor anchor = _entity.TouchedJumper;

						// Fire signal
						JumperHitSignal.Fire(this, new Vector2(anchor.Position.X, anchor.Position.Y), anchor.Angle);
					
						// Reset jump anchor that was hit
						_entity.TouchedJumper = null;
					}
				}

				if (_entity.IsAlive)
				{
					// Update Look Angle for client owned otherwise rely on interpolation
					if (IsOwner)
					{
						// The owner aims from live local input so the aim does not lag behind the
						// interpolation.
						_lookAngle = MathUtility.ConvertNeonToYUpAngle(InputStateContainer.State.Angle);
					}
					else
					{
						PawnFrameData nextFrame = _interpolator.Interpolate();
						_lookAngle = MathUtility.ConvertNeonToYUpAngle(nextFrame.Angle);
					}
					ActorAngleChangedSignal.Fire(_lookAngle);
					
						
					if (_entity.IsGrounded)
					{
						if (_visualAsset != null)
						{
							// The ground normal angle minus 180 degrees gives the incline for the
							// body to align with.
							float targetAlignmentAngle = MathUtility.ToDegrees(MathUtility.GetAngle(_visualAsset.GroundNormal)) - 180;
							ActorInclineChangedSignal.Fire(targetAlignmentAngle);
						}
					}
					else
					{
						ActorCurrentVelocitySignal.Fire(_serverVelocity, _entity.IsOwner);
					}
				}
			}
		}

		/// <summary>
		/// Late Update call for pawn
		/// </summary>
		private void LateUpdate()
		{
			// Called even without an entity or a view, so the interpolator must exist; Initialize
			// has to run first.
			PawnFrameData nextFrame = _interpolator.Interpolate();
			Vector3 previousPosition = _position;
			
			// Skip updating renderer if null
			if (_entity != null && _visualAsset != null)
			{
				if (_entity.SkipInterpolation)
				{
					// SkipInterpolation snaps to the context position, for example after
					// teleports, to avoid a visible slide.
					nextFrame.Pos = _entity.ContextPosition;
				}
				
				_position.x = nextFrame.Pos.X;
				_position.y = nextFrame.Pos.Y;
				_serverVelocity.x = _entity.Velocity.X;
				_serverVelocity.y = _entity.Velocity.Y;
				
				_transform.position = _position;
				
				if (_entity.IsOwner)
				{
					UpdateLaserSight(nextFrame);
				}

				if (_jetpackDeathPlaying)
				{
					// Each frame scales the anchor by 0.9 until its squared length is 0.1 or less;
					// from length 1, about 22 frames.
					if (_jetpackDeath.Joint.connectedAnchor.sqrMagnitude > 0.1f)
					{
						_jetpackDeath.Joint.autoConfigureConnectedAnchor = false;
						_jetpackDeath.Joint.connectedAnchor = _jetpackDeath.Joint.connectedAnchor * 0.9f;
					}
				}
			}
			
			// Cache prev position
			_previousPosition = previousPosition;
			// Reset each frame so OnPredictedProjectileSpawned plays shot effects at most once per
			// frame, even for multi-projectile weapons.
			_hasShotThisFrame = false;
		}
		
		private void UpdateLaserSight(PawnFrameData frameData)
		{
			bool isAiming = (_entity.IsAlive && !_entity.IsGhosted &&  IsAiming && !IsFireCancelling);

			bool isFiring = (_entity.IsAlive && !_entity.IsGhosted && IsFiring && !IsFireCancelling);
		
			_vectorCache.x = frameData.Pos.X;
			_vectorCache.y = frameData.Pos.Y + _entity.GetWeaponOffset(CurrentWeapon);
		
			if(_entity.EquippedWeaponInfo != null)
			{
				// Ammo ratio for the trajectory display; a weapon with Ammo 0 would give infinity
				// or NaN.
				float ammoPercentage = (float)_entity.EquippedWeaponContext.AmmoRemaining / (float)_entity.EquippedWeaponInfo.Ammo;

				if (_visualAsset != null)
				{
					_visualAsset.UpdateTrajectory(_entity.EquippedWeaponInfo, _vectorCache, isAiming, isFiring, _weaponCharge, ammoPercentage, _entity.Velocity.Magnitude, frameData.Angle);
				}
			}
		}
        
		/// <summary>
		/// Cleanup pawn resources.
		/// </summary>
		public void Dispose()
		{
			// Remove Callbacks from Signals
			SignalBase<Action<ProjectileFacade, int, bool>> stuckChangedSignalBase = PawnStuckChangedSignal;
			stuckChangedSignalBase?.UnRegister(OnPlayerStuck);
			
			ChatMessageReceivedSignal chatMessageRecSignal = ChatMessageReceivedSignal;
			chatMessageRecSignal?.UnRegister(OnChatMessageReceived);
			
			SignalBase<Action<BasePlayerController, bool>> chatWindowToggleSignal = ChatWindowToggledSignal;
			chatWindowToggleSignal?.UnRegister(OnChatWindowToggled);
			
			SignalBase<Action<BasePlayerController, BasePlayerController, KillInfo>> pawnKilledSignalBase = PawnKilledSignal;
			pawnKilledSignalBase?.UnRegister(OnPawnKilled);
			
			SignalBase<Action<INetworkedEntity>> postEntitySpawnedSignal = PostEntitySpawnedSignal;
			postEntitySpawnedSignal?.UnRegister(OnPostFacadeSpawned);
			
			SignalBase<Action<INetworkedEntity>> entityDespawnedSignal = EntityDespawnedSignal;
			entityDespawnedSignal?.UnRegister(OnEntityDespawned);
			
			SignalBase<Action<ProjectileEntity>> predictedProjectileSpawnedSignalBase = PredictedProjectileSpawnedSignal;
			predictedProjectileSpawnedSignalBase?.UnRegister(OnPredictedProjectileSpawned);

			// Unregistered like the others; the other signals are set to null below, so a later
			// Dispose skips them through their null checks.
			PostGameTickSignal.UnRegister(PostGameTick);
			
			// Cleanup client and assets
			if (_entity != null)
			{
				NeonService.UnregisterFacade(_entity);
			}

			if (_avatarVisualData != null)
			{
				// Destroy client and assets
				VisualDataService.ReleaseInGameAvatar(_avatarVisualData, _avatarSkinVisualData, _visualAsset, null);
			}
			
			NeonService = null;
			VisualDataService = null;
			Context = null;
			PawnFlagChangedSignal = null;
			ActorAngleChangedSignal = null;
			ActorInclineChangedSignal = null;
			ActorCurrentVelocitySignal = null;
			PawnWeaponChangedSignal = null;
			PawnKillStreakChangedSignal = null;
			WeaponChargeChangedSignal = null;
			ChatMessageReceivedSignal = null;
			ChatWindowToggledSignal = null;
			DataService = null;
			ActorSpawnedSignal = null;
			ActorDiedSignal = null;
			PawnKilledSignal = null;
			ResourceService = null;

			_cachedSpawnStateGhosted = false;
			_cachedSpawnStateInitial = false;
			HasSpawned = false;
			_visualAsset = null;
			_entity = null;
			_avatarVisualData = null;
			_avatarSkinVisualData = null;
		}

		#region Server Client Syncing

		public void OnEntityDespawned()
		{
			// Entity no longer Exists
			_entity = null;
			
			// _entity is cleared first, yet Despawn still raises the death signals with zero
			// velocity so listeners tear down.
			Despawn(Vector2D.Zero, false, false);
			
			// Destroy visual asset
			if (_visualAsset != null)
			{
				Destroy(_visualAsset.gameObject);
			}
			
			// Destroy our gameobject
			if (gameObject != null)
			{
				Destroy(gameObject);
			}
		}

		private void UpdateWeaponChanged(bool primary, int weaponID)
		{
			Weapon weaponInfo = DataService.GetWeapon(weaponID);
			WeaponVisualData weaponVisualData = VisualDataService.GetWeapon(weaponID);
			PawnWeaponChangedSignal.Fire(primary, weaponInfo, weaponVisualData);
		}

		public void OnEntitySpawned()
		{
			// Create Pawn View from entity
			if (_entity.VisualID > 0)
			{
				// Load Visual Data and cache for reference
				_avatarVisualData = VisualDataService.GetAvatar(_entity.VisualID);
				_avatarSkinVisualData = VisualDataService.GetAvatarSkin(_entity.Owner.SkinID);
				VisualDataService.LoadAvatarInGame(_avatarVisualData, OnAssetLoaded, null, _avatarSkinVisualData);
			}
			else
			{
				_logger.LogError("Invalid visual ID! VisualID: {0}", _entity.VisualID);
			}
		}

		/// <summary>
		/// Runs before the entity takes the new state, so prev/curr comparisons are the only way to
		/// spot edges (death, respawn, flag flips); each signal fires once per transition, not
		/// every snapshot.
		/// </summary>
		public void OnPreSnapshotReceived(ISerializable prevState, ISerializable newState)
		{
			CharacterEntityNetState prev = prevState as CharacterEntityNetState;
			CharacterEntityNetState curr = newState as CharacterEntityNetState;

			// Update Snapshot state for non owner
			if (!curr.IsOwner)
			{
				_wasGrounded = curr.WasGrounded;
			}

			// Cache server pawn position
			_serverPosition.x = curr.PosX;
			_serverPosition.y = curr.PosY;

			// First snapshot
			if (prev == null)
			{
				PawnFlagChangedSignal.Fire(PawnFlag.Grounded, curr.WasGrounded);
				_interpolator.Init(new PawnFrameData
				{
					Pos = new Vector2D(curr.PosX, curr.PosY),
					Angle = curr.Angle
				});
				
				_transform.position = _serverPosition;
				return;
			}
			else
			{
				// Has respawned
				if (prev.Health == 0 && curr.Health > 0)
				{
					Spawn(curr.IsGhosted, false);
				}
				// Is dead
				else if (prev.Health > 0 && curr.Health <= 0)
				{
					// Cache death values for execution in Late Update
					_isDead = true;
					_isJetpackDeath = curr.IsJetpackDeath;
					_isGibbed = curr.IsGibbed;
					_cachedVelocity.X = curr.VelX;
					_cachedVelocity.Y = curr.VelY;

					// A jetpack death despawns later, in OnSnapshotReceived, once the explosion
					// projectile has been found, so the ragdoll can be tied to it.
					if (!_isJetpackDeath)
					{
						Despawn(_cachedVelocity, curr.IsGibbed, curr.IsJetpackDeath);
					}
				}
				// Is Texas-Spawning (ghost mode, but no health from 0 -> >0)
				else if (prev.IsGhosted && !curr.IsGhosted)
				{
					Spawn(isGhosted: false, isInitialSpawn: false);
				}
				// Initial Spawn
				else if (!HasSpawned)
				{
					Spawn(curr.IsGhosted, true);
					HasSpawned = true;
				}
                
				// Only update animation states without position sync
				if (!_entity.IsOwner)
				{
					// Move Left Changed
					if (prev.MoveLeft ^ curr.MoveLeft)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.MoveLeft, curr.MoveLeft);
					}

					// Move Right Changed
					if (prev.MoveRight ^ curr.MoveRight)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.MoveRight, curr.MoveRight);
					}

					// Stop moving
					if (!curr.MoveLeft && !curr.MoveRight)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.Still, true);
					}

					// Jetpacking Changed
					if (prev.Jetpacking ^ curr.Jetpacking)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.Jetpacking, curr.Jetpacking);
					}

					if (prev.WasGrounded && curr.Jetpacking)
					{
						PawnFlagChangedSignal.Fire(PawnFlag.Jump, true);
					}

					// Grounded Changed
					if (prev.WasGrounded ^ curr.WasGrounded)
					{
						ActorCurrentVelocitySignal.Fire(_serverVelocity, _entity.IsOwner);
						PawnFlagChangedSignal.Fire(PawnFlag.Grounded, curr.WasGrounded);
					}
                    
					// Weapon Continuous Firing
					if ((prev.IsWeaponFiring ^ curr.IsWeaponFiring) && (_entity.IsAlive && !_entity.IsGhosted))
					{
						PawnFlagChangedSignal.Fire(PawnFlag.WeaponCharging, curr.IsWeaponFiring);
					}
				}
				// Send loadout to local player to sync up UI
				else
				{
					if (prev.PrimaryWeaponID != curr.PrimaryWeaponID)
					{
						LoadoutConfirmedSignal.Fire(curr.PrimaryWeaponID, true);
					}
                    
					if (prev.SecondaryWeaponID != curr.SecondaryWeaponID)
					{
						LoadoutConfirmedSignal.Fire(curr.SecondaryWeaponID, false);
					}
				}
				
				// Weapon overheating
				if (prev.IsWeaponOverheated ^ curr.IsWeaponOverheated)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.WeaponOverheating, curr.IsWeaponOverheated);
				}
				
								
				// Invisible Value Changed
				if (prev.IsInvisible ^ curr.IsInvisible)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsInvisible, curr.IsInvisible);
					_isInvisible = curr.IsInvisible;
				}
				
				// Double Damage Changed
				if (prev.IsDoubleDamage ^ curr.IsDoubleDamage)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsDoubleDamage, curr.IsDoubleDamage);
				}
				
				// On Fire Changed
				if (prev.OnFire ^ curr.OnFire)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.OnFire, curr.OnFire);
				}

				// Shield Changed
				if (prev.Shield != curr.Shield)
				{
					PawnShieldChangedSignal.Fire(curr.Shield / (float)_entity.MaxShield);
				}
				
				if (prev.SuperShield != curr.SuperShield)
				{
					PawnSuperShieldChangedSignal.Fire(curr.SuperShield / (float)_entity.MaxSuperShield);
				}
				
				// Stunned Value Changed
				if (prev.IsStunned ^ curr.IsStunned)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsStunned, curr.IsStunned);
				}
				
				// ##### Upgrades #####
				if (prev.IsSuperspeed ^ curr.IsSuperspeed)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsSuperSpeed, curr.IsSuperspeed);
				}
				
				if (prev.IsSuperShield ^ curr.IsSuperShield)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsSuperShield, curr.IsSuperShield);
				}
				
				if (prev.IsSuperHealth ^ curr.IsSuperHealth)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsSelfHeal, curr.IsSuperHealth);
				}
				
				if (prev.IsTriggerHappy ^ curr.IsTriggerHappy)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsTriggerHappy, curr.IsTriggerHappy);
				}

				// Shot Fired Changed (Only play for projectiles that are not being predicted from our client e.g. other players pawns)
				if (prev.ShotSequence != curr.ShotSequence && !curr.IsOwner)
				{
					FireShot(!curr.SelectedWeapon);
				}

				// Switch to Primary upon depleting ammo
				if (prev.SecondaryAmmo > 0 && curr.SecondaryAmmo <= 0)
				{
					PawnWeaponSwitched?.Invoke(true, curr.PrimaryWeaponID);
				}
				
				// Switch to Primary upon using carrying and bleeding out
				if (curr.SelectedWeapon && prev.IsCarryingBomb && !curr.IsCarryingBomb)
				{
					PawnWeaponSwitched?.Invoke(true, curr.PrimaryWeaponID);
				}
				
				if (PawnAmmoChanged != null && PawnAmmoChangedSignal != null)
				{
					// Update Primary Ammo
					if (prev.PrimaryWeaponID == curr.PrimaryWeaponID)
					{
						// Refresh HUD on each shot for One Shot weapons and when owned player changes ammo totals in inventory
						bool refreshOneShot = curr.SelectedWeapon == false && _entity.PrimaryWeaponContext.IsOneShot && prev.ShotSequence != curr.ShotSequence;
						if (refreshOneShot || prev.PrimaryAmmo != curr.PrimaryAmmo)
						{
							float percent = 0;
							if(_entity.PrimaryWeapon != null)
							{
								// Example: 3 ammo left with Ammo 12 gives 0.25; a null weapon
								// leaves 0. A weapon Ammo of 0 would divide by zero.
								percent = (float)curr.PrimaryAmmo / _entity.PrimaryWeapon.Ammo;
							}

							PawnAmmoChanged.Invoke(true, percent);
							PawnAmmoChangedSignal.Fire(true, percent);
						}
					}
					else // Refresh HUD when swapping weapons
					{
						PawnAmmoChanged.Invoke(true, 1f);
						PawnAmmoChangedSignal.Fire(true, 1f);
					}
					
                	// Update Secondary Ammo
					if ((curr.SelectedWeapon && prev.ShotSequence != curr.ShotSequence) || prev.SecondaryAmmo != curr.SecondaryAmmo)
					{
						float percent = 0;
						if(_entity.SecondaryWeapon != null)
						{
							percent = (float)curr.SecondaryAmmo / _entity.SecondaryWeapon.Ammo;
						}
						
						PawnAmmoChanged.Invoke(false, percent);
						PawnAmmoChangedSignal.Fire(false, percent);
					}
				}

				// Update Fuel
				if (prev.Fuel != curr.Fuel || (FTUEService.Instance?.IsActive == true))
				{
					if (_visualAsset != null) 
					{
						// Normalised to 0-1: fuel 50 with FuelMax 100 sets 0.5.
						_visualAsset.UpdateFuel(curr.Fuel / _entity.GameInstance.Config.FuelMax);
					}
					
					PawnFuelChanged?.Invoke(curr.Fuel);
				}

				if (!prev.IsDodging && curr.IsDodging && _visualAsset != null)
				{
					_visualAsset.PlayDodgeEffect();
					PawnDodged?.Invoke();
				}

				
				// Carrying Bomb Changed
				if (prev.IsCarryingBomb ^ curr.IsCarryingBomb)
				{
					PawnFlagChangedSignal.Fire(PawnFlag.IsCarryingBomb, curr.IsCarryingBomb);
				}

				// Update HUD
				if (_entity.IsOwner && prev.Health != curr.Health)
				{
					PlayerHealthChangedSignal.Fire((int)curr.Health);
				}
			}

			// Outside the else, so a first snapshot would reach here with a null prev; the return
			// at the top keeps this code from running then.
			if (prev.Health != curr.Health && _visualAsset != null)
			{
				_visualAsset.SetHealth(curr.Health);
			}

			if (prev.Shield != curr.Shield || prev.SuperShield != curr.SuperShield)
			{
				if (_visualAsset != null)
				{
					_visualAsset.SetShields(curr.Shield, _entity.MaxShield, curr.SuperShield, _entity.MaxSuperShield);
				}
			}
		}

		/// <summary>
		/// Spawns facade (literal & figurative)
		/// </summary>
		/// <param name="isGhosted">Is ghosted?</param>
		/// <param name="isInitialSpawn">Is initial spawn?</param>
		private void Spawn(bool isGhosted, bool isInitialSpawn)
		{
			// Cache state so if Spawned is fired before VisualAsset is loaded we reapply in OnAssetLoaded(...)
			_cachedSpawnStateGhosted = isGhosted;
			_cachedSpawnStateInitial = isInitialSpawn;
			
			ActorSpawnedSignal?.Fire(isGhosted, _entity.IsOwner, isInitialSpawn);
			PawnSpawned?.Invoke(isGhosted);
			FacadeSpawned?.Invoke(this);
			
			if (_visualAsset != null)
			{
				_visualAsset.DisableSecondary();
			}

			// Each spawn resets the secondary ammo display to full and turns off the secondary
			// visual.
			PawnAmmoChanged?.Invoke(false, 1f);
			PawnAmmoChangedSignal?.Fire(false, 1f);
		}
		
		/// <summary>
		/// Despawns facade (literal & figurative)
		/// </summary>
		private void Despawn(Vector2D projectileVelocity, bool isGibbed, bool isJetpackDeath)
		{
			ActorDiedSignal?.Fire(projectileVelocity, isGibbed, isJetpackDeath);
			FacadeDied?.Invoke(this);
			PawnDespawned?.Invoke();
		}

		/// <summary>
		/// Handles interpolation of struct simulation
		/// </summary>
		public void OnSnapshotReceived()
		{
			if (_entity == null)
			{
				_logger.LogError($"{nameof(_entity)} is null");
				return;
			}

			// Update weapon sprite if different from client's
			if (_previousEquippedWeaponID != _entity.EquippedWeaponID)
			{
				_previousEquippedWeaponID = _entity.EquippedWeaponID;
				UpdateWeaponChanged(_entity.EquippedWeaponContext == _entity.PrimaryWeaponContext,
					_entity.EquippedWeaponID);
				PawnWeaponSwitched?.Invoke(_entity.EquippedWeaponContext == _entity.PrimaryWeaponContext,
					_entity.EquippedWeaponID);
			}

			//Update pawn team
			if (_entity.Owner != null)
			{
				GameTeam team = _entity.Owner.Team;
				if (team != _previousTeam)
				{
					TeamChanged?.Invoke(team);
					_previousTeam = team;
				}

				float perkCharge = _entity.PerkCharge;
				if (_entity.IsOwner)
				{
					if (_previousPerkChargeAmount != perkCharge)
					{
						UpdatePerkFillSignal.Fire(perkCharge);
						_previousPerkChargeAmount = perkCharge;
					}
				}

				int killStreak = _entity.Owner.KillStreak;
				if (killStreak != _previousKillStreak)
				{
					PawnKillStreakChangedSignal.Fire(killStreak);
					_previousKillStreak = killStreak;
				}

				int fuelCells = _entity.FuelCells;

				if (fuelCells != _previousFuelCells)
				{
					PawnFuelCellsChangedSignal.Fire(fuelCells);
					_previousFuelCells = fuelCells;
				}

				// Determine if the player is dying from a Jetpack Explosion and Spawn the explosion
				if (_isDead)
				{
					bool found = false;
					
					if (_isJetpackDeath)
					{
						ProjectileFactory factory = null;
						if (ProjectilePool?.ProjectileDepot?.Depot != null)
						{
							// Key 1001 picks the factory whose pooled projectiles carry
							// JetpackDeath; the loop below matches one by owner PlayerID.
							if (ProjectilePool.ProjectileDepot.Depot.ContainsKey(1001))
							{
								factory = ProjectilePool.ProjectileDepot.Depot[1001];
							}
						}
						else
						{
							Logger.LogError("projectile depot was null");
						}

						if (factory != null)
						{
							List<ProjectileFacade> jetpackDeathPool = factory.Objects;

							if (jetpackDeathPool != null)
							{
								for (int i = 0, length = jetpackDeathPool.Count; i < length; ++i)
								{
									ProjectileFacade facade = jetpackDeathPool[i];
									if (facade != null && facade.Active && facade.ProjectileEntity != null &&
									    facade.ProjectileEntity.Owner != null)
									{
										bool pawnOwnsJetpackDeath = facade.ProjectileEntity.Owner.PlayerID == PlayerID;
										if (pawnOwnsJetpackDeath)
										{
											found = true;

											_jetpackDeathPlaying = true;
											_jetpackDeath = facade.JetpackDeath;
											if (_jetpackDeath != null && _jetpackDeath.Joint != null && _visualAsset != null)
											{
												// The joint starts with
												// autoConfigureConnectedAnchor; LateUpdate then
												// moves the anchor toward zero so the ragdoll is
												// pulled toward the explosion.
												_jetpackDeath.Joint.autoConfigureConnectedAnchor = true;
												_jetpackDeath.Joint.connectedBody = _visualAsset.RootRigidBody;
											}
											else
											{
												Logger.LogError("_jetpackDeath or joint or visual asset was null");
											}

											// Removed in OnJetpackDeathExplode only when the view
											// and the facade transform are still valid.
											facade.ProjectileFacadeExplodedEvent += OnJetpackDeathExplode;
											break;
										}
									}
									else
									{
										Logger.LogError("facade or entity or entity owner was null");
									}
								}
							}
							else
							{
								Logger.LogError("jetpackDeathPool was null");
							}
						}
						else
						{
							Logger.LogError("Factory for Jetpack Death Not Yet Created.");
						}

						Despawn(_cachedVelocity, _isGibbed, _isJetpackDeath);
					}
					
					// Couldn't report his own jetpack death 
					if (_isJetpackDeath && !found && _visualAsset != null)
					{
						//Shouldn't Really happen
						_visualAsset.EndJetpackDeath(_transform.position);
					}
					
					if (_entity.IsOwner)
					{
						LocalPlayerKilledSignal.Fire(new LocalPlayerKilledInfo
						{
							Victim = _entity.Owner,
							Instigator = _entity.Killer,
							Weapon = _entity.KillerWeapon
						});
					}
					
					// Close out processing of signal data for this poor fellow.
					_isDead = false;
					_isJetpackDeath = false;
					_isGibbed = false;
					_cachedVelocity.X = 0;
					_cachedVelocity.Y = 0;
				}
			}
		}
		
		/// <summary>
		/// Sets entity using its generic type.
		/// </summary>
		public void SetEntity(INetworkedEntity entity)
		{
			_entity = entity as CharacterEntity;
		}

		/// <summary>
		/// Returns whether this facade supports an entity of a given type.
		/// </summary>
		public bool SupportsEntityType(Type entityType)
		{
			return entityType == typeof(CharacterEntity);
		}
		
		/// <summary>
		/// Compare team of this Pawn versus the team passed in
		/// </summary>
		/// <param name="other">Pawn where you want to compare teams</param>
		public bool CompareTeam(PawnFacade other)
		{
			bool result = false;
			if (other != null && _entity != null && _entity.Owner != null)
			{
				result = _entity.Owner.CompareTeam(other.Team);
			}
			else
			{
				base.LogError("Unable to compare team as Other Null: {0} Entity Null: {1} Entities Owner Null: {2}", other != null, _entity != null, (_entity == null) ? false : (_entity.Owner != null));
			}

			return result;
		}

		/// <summary>
		/// Sets team color for this Pawn
		/// </summary>
		/// <param name="team">Owned Pawn's team</param>
		/// <param name="localPlayerTeam">Team of this client's player</param>
		public void SetTeamColor(GameTeam team, GameTeam localPlayerTeam)
		{
			if (_visualAsset != null)
			{
				_visualAsset.SetTeamColor(team, localPlayerTeam);
			}
		}
		
		#endregion

		/// <summary>
		/// Fires a shot from the pawn
		/// </summary>
		/// <param name="isPrimary">Is shot fired from primary weapon</param>
		private void FireShot(bool isPrimary)
		{
			if (_visualAsset != null)
			{
				_visualAsset.CancelChargeEffects();
				if (_entity.IsAlive && !_entity.IsGhosted)
				{
					_visualAsset.FireMuzzleFlash(_entity.IsOwner, isPrimary);
				}
			}
			
			// Fire shot signal
			if (PawnShotFiredSignal != null)
			{
				PawnShotFiredSignal.Fire(this);
			}
		}

		/// <summary>
		/// Hides the player's UI from the world space canvas.
		/// </summary>
		public void HidePlayerUI()
		{
			if (_visualAsset != null)
			{
				_visualAsset.HidePlayerUI();
			}
		}

		/// <summary>
		/// Shows the player's UI in the world space canvas.
		/// </summary>
		public void ShowPlayerUI()
		{
			if (_visualAsset != null)
			{
				_visualAsset.ShowPlayerUI();
			}
		}
		
		// Cache weapon charge for trajectory arc
		private void OnWeaponChargeChanged(bool primary, float charge)
		{
			_weaponCharge = charge;
		}

		// Show shot effects and impulse client when predicted projectile spawns 
		private void OnPredictedProjectileSpawned(ProjectileEntity projectile)
		{
			if (_entity != null)
			{
				if (_entity.IsOwner && projectile.FiredByCharacter && !projectile.IsFragment && !_hasShotThisFrame)
				{
					// Defaults to primary when the weapon info is missing.
					bool isPrimary = projectile?.WeaponInfo?.WeaponType?.IsPrimary ?? true;
					FireShot(isPrimary);
					_hasShotThisFrame = true;
				}
			}
			
		}

		/// <summary>
		/// Callback when Pawn view has been loaded from bundle and is ready
		/// for client use.
		/// </summary>
		private void OnAssetLoaded(PawnView pawnView, bool isFullyLoaded)
		{
			if(pawnView != null && _entity != null)
			{
				// Assign visual asset
				_visualAsset = pawnView;

				// Link visual asset with exisiting context
				if (_visualAsset != null)
				{
					// Parented with worldPositionStays false so the view sits at the pawn's local
					// origin.
					_visualAsset.Transform.SetParent(_transform, false);
					
					GameObjectContext goContext = _visualAsset.GetComponent<GameObjectContext>();
					// Cross-links the view's context with this one before injection so the view's
					// dependencies resolve.
					goContext.CreateCrossLink(Context);
					goContext.ManualInject();
					
					BasePlayerController localPlayer = _entity.GameInstance.LocalPlayer;
					GameTeam localTeam = localPlayer != null ? localPlayer.Team : GameTeam.None;
					// Remote pawns joining mid-match replay their active states here, since the
					// snapshot diffs only report later changes.
					if (!_entity.IsOwner)
					{
						_visualAsset.InitializePawnView(_entity.VisualID, _entity.Owner.Name, _entity.Owner.Team, localTeam, _transform, _entity.Owner.PlayerID);
					
						// If pawn is invisible fire signal before spawning
						if (_entity.IsInvisible)
						{
							_isInvisible = true;
							PawnFlagChangedSignal.Fire(PawnFlag.IsInvisible, true);
						}
					
						if (_entity.DoubleDamageEnabled)
						{
							PawnFlagChangedSignal.Fire(PawnFlag.IsDoubleDamage, true);
						}
					
						if (_entity.IsIgnited)
						{
							PawnFlagChangedSignal.Fire(PawnFlag.OnFire, true);
						}

						if (_entity.Shield > 0)
						{
							PawnShieldChangedSignal.Fire((float)(_entity.Shield / (float)_entity.MaxShield));
						}
                        
						if(_entity.IsStunned)
						{
							PawnFlagChangedSignal.Fire(PawnFlag.IsStunned, true);
						}
						
						if (_entity.SuperSpeedEnabled)
						{
							PawnFlagChangedSignal.Fire(PawnFlag.IsSuperSpeed, true);
						}

						if (_entity.SuperShieldEnabled)
						{
							PawnFlagChangedSignal.Fire(PawnFlag.IsSuperShield, true);
						}

						if (_entity.SelfHealEnabled)
						{
							PawnFlagChangedSignal.Fire(PawnFlag.IsSelfHeal, true);
						}
						
						if (_entity.TriggerHappyEnabled)
						{
							PawnFlagChangedSignal.Fire(PawnFlag.IsTriggerHappy, true);
						}
						
						// Sync up starting Kill Streak
						if (_entity.Owner != null)
						{
							int killStreak = _entity.Owner.KillStreak;
							PawnKillStreakChangedSignal.Fire(killStreak);
							_previousKillStreak = killStreak;
						}
					}
					else
					{
						_visualAsset.InitializeLocalPlayerUI();
						
						// Sync loadout with the local player's UI
						LoadoutConfirmedSignal.Fire(_entity.PrimaryWeapon != null ? _entity.PrimaryWeapon.ID : 0,
							true);
						LoadoutConfirmedSignal.Fire(
							_entity.SecondaryWeapon != null ? _entity.SecondaryWeapon.ID : 0, false);
					}

					_visualAsset.InitializePlayerData(_entity.VisualID, PlayerID);
					_visualAsset.SetTeamColor(_entity.Owner.Team, localTeam);
					_visualAsset.AssignJetTrail(_entity.Owner.JetpackID);

					UpdateWeaponChanged(_entity.EquippedWeaponContext == _entity.PrimaryWeaponContext,
						_entity.EquippedWeaponID);

					PawnFlagChangedSignal.Fire(PawnFlag.Grounded, _wasGrounded);

					// Update Look Angle
					_lookAngle = MathUtility.ConvertNeonToYUpAngle(_entity.Angle);
					ActorAngleChangedSignal.Fire(_lookAngle);

					// Update team alignment angle
					float alignmentAngle =
						MathUtility.ToDegrees(MathUtility.GetAngle(_visualAsset.GroundNormal)) - 180;
					ActorInclineChangedSignal.Fire(alignmentAngle);

					// Fire spawn signals
					if (HasSpawned)
					{
						Spawn(_cachedSpawnStateGhosted, _cachedSpawnStateInitial);
					}
				}
				else
				{
					_logger.LogError("Pawn view that was created was invalid! ID: {0}", _entity.VisualID);
				}
			}
			else
			{
				_logger.LogError("Unable to get Prefab from bundle! ID: {0}",
					_entity != null ? _entity.VisualID : -9999);
			}
		}

		// Handle Entity Cleanup
		private void OnEntityDespawned(INetworkedEntity entity)
		{
			// Bail out if not for ourselves or exits for us
			if (_entity == null || _entity.Owner == null)
			{
				return;
			}
		}
		
		// Handle post facade spawn
		private void OnPostFacadeSpawned(INetworkedEntity entity)
		{
			// Bail out if not for ourselves
			if (_entity == null)
			{
				return;
			}
		}
		
		// Cache whether player is stuck by our projectile
		private void OnPlayerStuck(ProjectileFacade projectile, int playerID, bool isStuck)
		{
			if (_visualAsset != null)
			{
				if (_entity.IsOwner && playerID == _entity.Owner.PlayerID)
				{
					_visualAsset.SetStuckEffect(isStuck);
				}
			}
		}

		private void OnChatMessageReceived(BasePlayerController player, string name, string message, ushort userID)
		{
			if (_visualAsset != null)
			{
				if (_entity != null && player == _entity.Owner)
				{
					_visualAsset.SetChatMessage(message);
				}
			}
		}

		private void OnChatWindowToggled(BasePlayerController player, bool enabled)
		{
			if (_visualAsset != null)
			{
				if (_entity != null && player == _entity.Owner)
				{
					_visualAsset.ToggleTypingEffect(enabled);
				}
			}
		}

		private void OnPawnKilled(BasePlayerController victim, BasePlayerController instigator, KillInfo killInfo)
		{
			if (_visualAsset != null)
			{
				if (_entity != null)
				{
					// We Are the Victim
					if (victim == _entity.Owner)
					{
						_visualAsset.SetKilledInfo(killInfo);
					}
                    
					// We Are the Killer
					if (_entity.IsOwner && instigator == _entity.Owner)
					{
						if (victim?.ControlledEntity is CharacterEntity victimPawn)
						{
							_visualAsset.PlayXPEffect(new Vector2(victimPawn.Position.X, victimPawn.Position.Y));
						}
					}
				}
			}
		}

		private void OnJetpackDeathExplode(ProjectileFacade facade)
		{
			if(_jetpackDeath != null && _jetpackDeath.Joint != null)
			{
				_jetpackDeath.Joint.connectedBody = null;
			}

			_jetpackDeath = null;
			_jetpackDeathPlaying = false;
			
			if (_visualAsset != null && facade != null && facade.Transform != null)
			{
				_visualAsset.EndJetpackDeath(facade.Transform.position);
				facade.ProjectileFacadeExplodedEvent -= OnJetpackDeathExplode;
			}
			else
			{
				_logger.LogWarning($"Jetpack explosion failed: Is Visual Asset Valid {_visualAsset != null} Is Facade Valid {facade != null} Is Transform Valid {(facade != null ? facade.Transform != null : false)}");
			}
		}

		/// <summary>
		/// Interpolated position and angle of a pawn.
		/// </summary>
		private struct PawnFrameData : IInterpolator<PawnFrameData>
		{
			public Vector2D Pos;
			public float Angle;

			public PawnFrameData Lerp(ref PawnFrameData lhs, ref PawnFrameData rhs, ref float t)
			{
				// LerpAngle takes the short way round, so 350 to 10 degrees passes through 0, not
				// 180.
				return new PawnFrameData
				{
					Pos = Vector2D.Lerp(lhs.Pos, rhs.Pos, t),
					Angle = Mathf.LerpAngle(lhs.Angle, rhs.Angle, t)
				};
			}
		}
	}
}
