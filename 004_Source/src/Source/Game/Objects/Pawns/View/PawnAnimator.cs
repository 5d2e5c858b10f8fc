using UnityEngine;
using SYBEVAN.DependencyInjection.Signals;
using Source.Game.Objects.Pawns.Client;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Game.Settings;
using SYBEVAN.Logging;
using Source.Core.Audio;
using Source.Core.FTUE;

namespace Source.Game.Objects.Pawns.View
{
	/// <summary>
	/// Player actor animations manager
	/// </summary>
	public sealed class PawnAnimator : IActorAnimator, System.IDisposable
	{
		// Animatable Params
		private static int DirectionParameter = Animator.StringToHash("Direction");
		private static int JumpParameter = Animator.StringToHash("Jump");
		private static int UpParameter = Animator.StringToHash("Up");
		private static int ShootParameter = Animator.StringToHash("Shoot");
		private static int PrimaryParameter = Animator.StringToHash("Primary");
		private static int OnFloorParameter = Animator.StringToHash("OnFloor");
		private static int AngleParameter = Animator.StringToHash("Angle");
		private static int SpawnParameter = Animator.StringToHash("Spawn");
		private static int FallHeightParameter = Animator.StringToHash("FallHeight");
        private static int TimeScaleParameter = Animator.StringToHash("TimeScale");
        private static int RateOfFireParameter = Animator.StringToHash("RateOfFire");
        private static int RecoilParameter = Animator.StringToHash("Recoil");
        private static int ChargeTimeParameter = Animator.StringToHash("ChargeTime");
        private static int ChargingParameter = Animator.StringToHash("Charge");
        private static int StanceParameter = Animator.StringToHash("Stance");
		private static int InclineParameter = Animator.StringToHash("Incline");
		private static int SpeedParameter = Animator.StringToHash("Speed");
		private static int ResetParamter = Animator.StringToHash("reset");

        // FTUE Params
        private static int ReturnToGrenadeHoldParam = Animator.StringToHash("FTUE");

        /// <summary>
        /// Stance sent to the animator when the pawn has no weapon.
        /// </summary>
        private const int NULL_STANCE = 2; // Pawns having null stance, could also be an invalid number.

		private const int LeftDirection = -1;
		private const int RightDirection = 1;
		private const int NoDirection = 0;

		private PawnFlagChangedSignal _pawnFlagChangedSignal;
		private ActorAngleChangedSignal _actorAngleChangedSignal;
		private ActorInclineChangedSignal _actorInclineChangedSignal;
		private ISBMLog _logger;
		private Animator _animator;
		private GameSettings _gameSettings;
		private ActorSpawnedSignal _actorSpawnedSignal;
		private ActorCurrentVelocitySignal _actorCurrentVelocitySignal;
		private bool _grounded;
		private PawnWeaponChangedSignal _pawnWeaponChangedSignal;
		private int _currentWeaponChargeAmount;
		private float _angle;
		private float _incline;
		private PawnAnimatorEnabledSignal _pawnAnimatorEnabledSignal;
		private bool _primary;
		private int _stanceID;
		private IAudioService _audioService;
		private FTUEService _ftueService;
		private FTUEStepChangedSignal _ftueStepChangedSignal;


		public PawnAnimator(
			ISBMLog logger,
			Animator animator,
			GameSettings gameSettings,
			PawnFlagChangedSignal playerMovementChangedSignal,
			ActorAngleChangedSignal actorAngleChangedSignal,
			ActorInclineChangedSignal actorInclineChangedSignal,
			ActorSpawnedSignal actorSpawnedSignal,
			ActorCurrentVelocitySignal actorCurrentVelocitySignal,
			PawnWeaponChangedSignal pawnWeaponChangedSignal,
			PawnAnimatorEnabledSignal pawnAnimatorEnabledSignal,
			IAudioService audioService,
			FTUEService ftueService,
			FTUEStepChangedSignal ftueStepChangedSignal)
		{
			_logger = logger;
			_animator = animator;
			_gameSettings = gameSettings;
			_pawnFlagChangedSignal = playerMovementChangedSignal;
			_actorAngleChangedSignal = actorAngleChangedSignal;
			_actorInclineChangedSignal = actorInclineChangedSignal;
			_actorSpawnedSignal = actorSpawnedSignal;
			_actorCurrentVelocitySignal = actorCurrentVelocitySignal;
			_pawnWeaponChangedSignal = pawnWeaponChangedSignal;
			_pawnAnimatorEnabledSignal = pawnAnimatorEnabledSignal;
			_audioService = audioService;
			_ftueService = ftueService;
			_ftueStepChangedSignal = ftueStepChangedSignal;

			if (_animator == null)
			{
				_logger.LogError("Animator not assigned!");
			}

            // Register for movement flag changed signals
            if (_pawnFlagChangedSignal != null)
			{
				_pawnFlagChangedSignal.Register(OnPlayerMove);
			}

			if (_actorAngleChangedSignal != null)
			{
				_actorAngleChangedSignal.Register(OnPlayerAngleChanged);
			}

			if (_actorInclineChangedSignal != null)
			{
				_actorInclineChangedSignal.Register(OnPlayerInclineChanged);
			}

			if (_actorSpawnedSignal != null)
			{
				_actorSpawnedSignal.Register(OnActorSpawned);
			}

			if (_actorCurrentVelocitySignal != null)
			{
				_actorCurrentVelocitySignal.Register(OnActorVelocityChange);
			}

			if (_pawnWeaponChangedSignal != null)
			{
				_pawnWeaponChangedSignal.Register(OnPawnWeaponChangedSignal);
			}

			if (_pawnAnimatorEnabledSignal != null)
			{
				_pawnAnimatorEnabledSignal.Register(OnPawnAnimatorEnabled);
			}

			if (_ftueStepChangedSignal != null)
			{
				_ftueStepChangedSignal.Register(OnFTUEStepChanged);
			}
		}


		#region Disposable Members
		/// <summary>
		/// Clean up.
		/// </summary>
		public void Dispose()
		{
			if (_pawnFlagChangedSignal != null)
				_pawnFlagChangedSignal.UnRegister(OnPlayerMove);

			if (_actorAngleChangedSignal != null)
				_actorAngleChangedSignal.UnRegister(OnPlayerAngleChanged);

			if (_actorInclineChangedSignal != null)
				_actorInclineChangedSignal.UnRegister(OnPlayerInclineChanged);

			if (_actorSpawnedSignal != null)
				_actorSpawnedSignal.UnRegister(OnActorSpawned);

			if (_actorCurrentVelocitySignal != null)
				_actorCurrentVelocitySignal.UnRegister(OnActorVelocityChange);

			if (_pawnWeaponChangedSignal != null)
				_pawnWeaponChangedSignal.UnRegister(OnPawnWeaponChangedSignal);

			if (_pawnAnimatorEnabledSignal != null)
				_pawnAnimatorEnabledSignal.UnRegister(OnPawnAnimatorEnabled);

			if (_ftueStepChangedSignal != null)
				_ftueStepChangedSignal.UnRegister(OnFTUEStepChanged);

            _pawnAnimatorEnabledSignal = null;
			_pawnFlagChangedSignal = null;
			_actorAngleChangedSignal = null;
			_actorSpawnedSignal = null;
			_pawnWeaponChangedSignal = null;

			_audioService = null;
			_ftueService = null;
			_ftueStepChangedSignal = null;
        }
        #endregion

        public void PauseAnimation()
        {
            // ReferenceEquals skips Unity's overloaded null check, so a destroyed but non-null
            // animator still gets through here.
            if(!ReferenceEquals(_animator, null))
            {
                _animator.speed = 0.0f;
            }
        }

        public void ToggleAnimator(bool enabled)
        {
            if(!ReferenceEquals(_animator, null))
            {
                _animator.enabled = enabled;
            }
        }

		#region Communication

		/// <summary>
		/// Call when a shot is taken by the actor
		/// </summary>
		public void ShotFired()
		{
			// Triggers are skipped while the animator is disabled or inactive.
			if(_animator != null && _animator.isActiveAndEnabled)
			{
				_animator.SetTrigger(ShootParameter);
			}
		}

		#endregion

		#region Private Functions
		/// <summary>
		/// Resets / prepares animations for local pawn.
		/// </summary>
		private void OnPawnAnimatorEnabled()
		{
			// Set references to idle animation state
			_primary = true;
            _stanceID = 0;

			// Set animation parameters to idle state
			_animator.SetBool(OnFloorParameter, _grounded);
			_animator.SetBool(PrimaryParameter, _primary);
			_animator.SetInteger(StanceParameter, _stanceID);
			_animator.SetFloat(AngleParameter, _angle);
			_animator.SetFloat(InclineParameter, _incline);
            _animator.SetInteger(ChargeTimeParameter, 0);
            _animator.SetBool(ChargingParameter, false);

			// Allow resetting of the animator
			_animator.SetTrigger(ResetParamter);
		}

		/// <summary>
		/// Callback from the PlayerMovementChangedSignal
		/// </summary>
		/// <param name="movement">PlayerFlag that has changed</param>
		/// <param name="value">The new value for the PlayerFlag</param>
		private void OnPlayerMove(PawnFlag movement, bool value)
		{
			// The grounded state is stored even while the animator is inactive, so the velocity
			// handler and OnPawnAnimatorEnabled get the current value.
			if(movement == PawnFlag.Grounded)
			{
				_grounded = value;
			}

			if (_animator.isActiveAndEnabled)
			{
				if (movement == PawnFlag.MoveLeft && value)
				{
					_animator.SetInteger(DirectionParameter, LeftDirection);
				}
				else if (movement == PawnFlag.MoveRight && value)
				{
					_animator.SetInteger(DirectionParameter, RightDirection);
				}
                else if (movement == PawnFlag.Still && value)
                {
                    _animator.SetInteger(DirectionParameter, NoDirection);
                }

                if (movement == PawnFlag.Jump)
                {
                    _animator.SetTrigger(JumpParameter);
                }

                if (movement == PawnFlag.Jetpacking)
				{
					_animator.SetBool(UpParameter, value);
				}

                if (movement == PawnFlag.Grounded)
				{
					_grounded = value;
					_animator.SetBool(OnFloorParameter, value);
				}

                if (movement == PawnFlag.WeaponCharging)
                {
                    // Charging only shows for weapons whose charge amount, set on the last weapon
                    // change, is above zero.
                    _animator.SetBool(ChargingParameter, _currentWeaponChargeAmount > 0 && value);
                }
                else if (movement == PawnFlag.IsStunned)
                {
                    // Speed up/slow down animations based on run speed
                    if (value) // Trap & Root
                    {
                        // Clamp01 keeps the stunned time scale between 0 and 1, so a RunMaxSpeed
                        // of 0.4 plays animations at 40% speed and any value above 1 plays them at
                        // normal speed.
                        float timeScale = Mathf.Clamp01(_gameSettings.PlayerSettings.RunMaxSpeed);
                        _animator.SetFloat(TimeScaleParameter, timeScale);
                    }
                    else // Back to default value
                    {
                        _animator.SetFloat(TimeScaleParameter, 1.0f);
                    }
                }
            }
		}

		/// <summary>
		/// Callback from the ActorVelocityChangedSignal
		/// </summary>
		/// <param name="velocity">Velocity the actor is moving at</param>
		private void OnActorVelocityChange(Vector2 velocity, bool isLocalPlayer)
		{
			if(_animator.isActiveAndEnabled)
			{
				// If player is on floor
				if (_grounded)
					{
						// Update fall parameter info
						float height = Mathf.Abs(velocity.y);

						if (height > 0.0f)
						{
							// FallHeight is normalised by MaxFallVelocity, so a landing speed of
							// 12 with a max of 24 gives 0.5; a zero vertical speed leaves the
							// previous value.
							_animator.SetFloat(FallHeightParameter, height / _gameSettings.AnimationSettings.MaxFallVelocity);
						}

						// If fall velocity is great enough, play effect
						if (height >= _gameSettings.AnimationSettings.HardLandingAudioVelocity)
						{
							_audioService.Play(_gameSettings.AnimationSettings.HardLandingSFX);
						}
					}
					// Otherwise player is in the air
					else
					{
						float speed = Mathf.Abs(velocity.x);
						// Speed is normalised the same way, so horizontal speed 3 with
						// MaxHorizontalSpeed 6 gives 0.5.
						_animator.SetFloat(SpeedParameter, speed / _gameSettings.AnimationSettings.MaxHorizontalSpeed);
					}
				}
			}

		/// <summary>
		/// Callback from the PlayerAngleChangedSignal
		/// </summary>
		/// <param name="angle">Angle the player is now aiming at</param>
		private void OnPlayerAngleChanged(float angle)
		{
            // When FTUE is frozen for forward input check then pause Animator rotation
            var ftueService = FTUEService.Instance;
            // While the tutorial freezes input, aim changes are dropped and not cached, so the
            // animator keeps its last angle.
            if (ftueService?.IsActive == true && ftueService.HasFrozenInputs)
            {
                return;
            }

            // The angle is cached before the enabled check so OnPawnAnimatorEnabled can restore it
            // after the animator was off.
            _angle = angle;

            if (_animator.isActiveAndEnabled)
			{
				_animator.SetFloat(AngleParameter, angle);
			}
		}

		/// <summary>
		/// Callback from the PlayerInclineChangedSignal
		/// </summary>
		/// <param name="angle">Angle the player is now on incline</param>
		private void OnPlayerInclineChanged(float angle)
		{
			_incline = angle;

			if (_animator.isActiveAndEnabled)
			{
				_animator.SetFloat(InclineParameter, angle);
			}
		}

		/// <summary>
		/// Called when the player spawns
		/// </summary>
		/// <param name="isGhosted">Whether the player is ghosted (created by a prediction)</param>
		/// <param name="isLocalPlayer">Whether the player controlls this game instance</param>
		private void OnActorSpawned(bool isGhosted, bool isLocalPlayer, bool isInitialSpawn)
		{
			// Spawn animation and the primary stance reset run only for ghosted spawns.
			if (_animator.isActiveAndEnabled && isGhosted)
			{
				_animator.SetTrigger(SpawnParameter);
				_animator.SetFloat(InclineParameter, 0.0f);
				_animator.SetBool(PrimaryParameter, true);
			}
		}

		/// <summary>
		/// Callback from the PlayerWeaponChangedSignal
		/// </summary>
		/// <param name="primary">Whether the Weapon was for the primary or secondary slot</param>
		/// <param name="weapon">New weapon for the player. Can be null for removing weapons (i.e. on death)</param>
		private void OnPawnWeaponChangedSignal(bool primary, Weapon weapon, WeaponVisualData weaponVisualData)
		{
			if(_animator.isActiveAndEnabled)
			{
				// Change the primary/secondary stance parameter
				_primary = primary;

				// Update stance ID parameter
				if(weapon == null)
				{
					// If weapon is null, set stance to NULL_STANCE, and set recoil parameter to 0
					_currentWeaponChargeAmount = 0;
					_stanceID = NULL_STANCE;
					_animator.SetFloat(RecoilParameter, 0f);
				}
				else
				{
					// Otherwise, set to corresponding stance index
					_currentWeaponChargeAmount = (int)(weapon.ShootCharge * 1000f);
					_stanceID = weapon.WeaponType.StanceID;
					_animator.SetFloat(RecoilParameter, weapon.Recoil);
				}

				// Update animator info
				_animator.SetBool(PrimaryParameter, _primary);
				_animator.SetInteger(ChargeTimeParameter, _currentWeaponChargeAmount);
				_animator.SetInteger(StanceParameter, _stanceID);
				_animator.SetFloat(RateOfFireParameter, 1.0f);
			}
		}

        private void OnFTUEStepChanged(FTUEStep newStep, bool isComplete)
        {
            // Only acts during the frag grenade kill step: the hold pose stays on until that step
            // completes.
            if (_ftueService?.IsActive == true && _ftueService.CurrentStepIndex == FTUEStepIndex.GetFragGrenadeKillStep)
            {
                _animator.SetBool(ReturnToGrenadeHoldParam, !isComplete);
            }
        }

        #endregion
    }
}
