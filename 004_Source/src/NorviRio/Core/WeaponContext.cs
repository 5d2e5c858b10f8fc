/*
 * Runs one held weapon: it tracks ammo, regeneration and overheat, owns the trigger behavior
 * chosen from the Weapon data, and turns the trigger's shots into timed projectile requests.
 * Nothing happens in Update until Reset(Weapon) has been called with a weapon, which picks the
 * trigger and refills ammo. Each Update counts down regen and advances the trigger, which calls
 * back into HasAmmo and ConsumeAmmo through IAmmoSource. Update then passes every shot the trigger
 * produced to Shoot. Shoot queues one WeaponQueuedProjectile per pellet with a scheduled fire
 * time, and the caller pulls them out with DequeueProjectile once that time arrives.
 */
using System.Collections.Generic;
using NorviRio.Core.Utils;
using Source.Core.WebServices.Data;

namespace NorviRio.Core {
    public class WeaponContext : IAmmoSource {
        /// <summary>
        /// These constants are client-side compensation limits, all in seconds except the knockback
        /// threshold; Shoot shows how they are applied.
        /// </summary>
        private const float PredictedSimDelayMax = 0.15f;
        private const float PredictedSimDelayMinLatency = 0.05f;
        private const float PredictedSimDelayFactor = 0.5f;
        private const float PredictedSimDelayKnockback = 10.0f;

        private int _ammoRemaining;
        private float _curAmmoRegenAmount;
        private bool _isOverheated;
        private bool _isRegen;
        private float _regenTimer;
        /// <summary>
        /// Network time of the last local ammo change; UpdateAmmo ignores server values stamped
        /// earlier than this.
        /// </summary>
        private double _lastUpdatedAmmo;

        private Queue<WeaponQueuedProjectile> _fireQueue;
        private Weapon _weaponInfo;
        private NorviRioCore _gameInstance;
        private IAimingEntity _heldByEntity;
        /// <summary>
        /// Non-null whenever _weaponInfo is non-null, because Reset(Weapon) assigns both. Methods
        /// that return early on a null weapon rely on this.
        /// </summary>
        private BaseTriggerBehavior _triggerBehavior;
        private float _multiplier;
        private float _regenMultiplier;

        private IRandom _rng;

        public WeaponContext(NorviRioCore game, IAimingEntity heldBy, IRandom rng) {
            _rng = rng;
            _gameInstance = game;
            _heldByEntity = heldBy;
            _fireQueue = new Queue<WeaponQueuedProjectile>();

            _ammoRemaining = 0;
            _isOverheated = false;
            _isRegen = false;
            _regenTimer = 0.0f;

            _multiplier = 1.0f;
            _regenMultiplier = 1.0f;

            _triggerBehavior = null;
        }

        public Weapon WeaponInfo { get { return _weaponInfo; } }

        public int AmmoRemaining { get { return _ammoRemaining; } }

        /// <summary>
        /// Fraction of a full magazine refilled so far, reported only while regenerating. For
        /// example, 3.5 of 10 rounds reads 0.35.
        /// </summary>
        public float ChargeAmount {
            get {
                if (!_isRegen) {
                    return 0.0f;
                }

                return _weaponInfo != null
                    ? _curAmmoRegenAmount / _weaponInfo.Ammo
                    : 0.0f;
            }
        }

        /// <summary>
        /// True once the post-shot delay has run out and ammo is actually climbing.
        /// </summary>
        public bool IsRecharging { get { return _isRegen && _regenTimer <= 0.0f; } }

        public bool IsOverheated {
            get { return _isOverheated; }
            set { _isOverheated = value; }
        }

        public bool IsOneShot {
            get {
                var ammo = _weaponInfo?.Ammo;

                // Without a weapon the null-propagation yields null, which is not equal to 1, so
                // the result is true only for a set weapon whose Ammo is exactly 1.
                return ammo == 1 && ammo.HasValue;
            }
        }

        public float Multiplier {
            get { return _multiplier; }
            set {
                // The value is pushed only into the current trigger behavior; a trigger created
                // later by Reset(Weapon) starts at its own default of 1.
                _multiplier = value;

                if (_triggerBehavior != null) {
                    _triggerBehavior.Multiplier = value;
                }
            }
        }

        public float RegenMultiplier {
            get { return _regenMultiplier; }
            set { _regenMultiplier = value; }
        }

        public void SetFire(bool isFiring) {
            if (_triggerBehavior == null) {
                return;
            }

            _triggerBehavior.SetFiringState(isFiring);
        }

        public void SetFireCancel(bool isCancelling) {
            if (_triggerBehavior == null) {
                return;
            }

            _triggerBehavior.SetFireCancellingState(isCancelling);
        }

        public void Reset(Weapon weaponInfo) {
            _weaponInfo = weaponInfo;
            if (_weaponInfo == null) {
                return;
            }

            // Trigger choice follows a priority order. Any positive ShootCharge gives a charge
            // trigger, even when BurstAmount is above 1. Otherwise a BurstAmount above 1 gives a
            // burst trigger, and anything else fires full-auto.
            if (weaponInfo.ShootCharge > 0.0f) {
                _triggerBehavior = new ChargeTriggerBehavior(this) {
                    MinCharge = weaponInfo.ShootDelay,
                    MaxCharge = weaponInfo.ShootCharge,
                    MaxRelease = weaponInfo.ShootRelease,
                    FiringInterval = _weaponInfo.ShootInterval
                };
            } else if (weaponInfo.BurstAmount > 1) {
                _triggerBehavior = new BurstTriggerBehavior(this) {
                    BurstAmount = _weaponInfo.BurstAmount,
                    BurstInterval = _weaponInfo.BurstInterval,
                    FiringInterval = _weaponInfo.ShootInterval,
                };
            } else {
                _triggerBehavior = new FullAutoTriggerBehavior(this) {
                    FiringInterval = _weaponInfo.ShootInterval
                };
            }

            // Ammo and trigger state are refilled only after the new trigger exists, because the
            // parameterless Reset also resets the trigger.
            Reset();
        }

        public void Reset() {
            if (_weaponInfo == null) {
                return;
            }

            // Discards projectiles still waiting on their scheduled time.
            _fireQueue.Clear();

            _ammoRemaining = _weaponInfo.Ammo;
            _isOverheated = false;
            _isRegen = false;
            _regenTimer = 0.0f;
            _lastUpdatedAmmo = _gameInstance.Engine.NetworkTime;

            _triggerBehavior.Reset();
        }

        public void Update(float dt) {
            if (_weaponInfo == null) {
                return;
            }

            bool shouldFreezeAmmo = false;

            // Regen pauses completely, timer included, while the game mode is a GameModeFTUE with
            // IsFreezingAmmoRegen set.
            if (_gameInstance.GameMode is GameModeFTUE
                && (_gameInstance.GameMode as GameModeFTUE)?.IsFreezingAmmoRegen == true) {
                shouldFreezeAmmo = true;
            }

            if (_isRegen && !shouldFreezeAmmo) {
                _regenTimer -= dt;

                // The timer is the delay before regen starts; once it reaches zero, AmmoRegen runs
                // every frame until the magazine is full.
                if (_regenTimer <= 0) {
                    AmmoRegen(dt);
                }
            }

            // Order matters here. The trigger consumes ammo during its own update, so by the time
            // Shoot runs, _ammoRemaining already excludes the round just fired.
            _triggerBehavior.Update(dt);

            while (_triggerBehavior.DequeueProjectile(out float projectileCharge)) {
                Shoot(projectileCharge);
            }
        }

        public bool DequeueProjectile(out WeaponQueuedProjectile projectileInfo) {
            // Only the head is checked, so entries leave strictly in queue order and a later entry
            // never overtakes an earlier one that is still waiting.
            if (_fireQueue.Count > 0 && _gameInstance.Engine.NetworkTime >= _fireQueue.Peek().ScheduledFireTime) {
                projectileInfo = _fireQueue.Dequeue();
                return true;
            }

            projectileInfo = new WeaponQueuedProjectile();
            return false;
        }

        public bool HasAmmo() {
            return _ammoRemaining > 0;
        }

        public void ConsumeAmmo() {
            _ammoRemaining--;
            // Stamping the time here stops an older server snapshot from undoing this local shot
            // through UpdateAmmo.
            _lastUpdatedAmmo = _gameInstance.Engine.NetworkTime;
        }

        public bool UpdateAmmo(int newAmmo, double timestamp) {
            // We only want to update our own ammo counting if the server sent a
            // history (snapshot) that's more recent than our latest polled history.
            if (timestamp >= _lastUpdatedAmmo) {
                _ammoRemaining = newAmmo;
                return true;
            }

            return false;
        }

        private void AmmoRegen(float dt) {
            if (_ammoRemaining < _weaponInfo.Ammo) {
                // An overheated weapon refills fully in one step, once the longer delay set in
                // Shoot has passed.
                if (_isOverheated) {
                    _isOverheated = false;
                    _ammoRemaining = _weaponInfo.Ammo;
                } else {
                    // Regains one round per ShootCooldown seconds, scaled by both multipliers. For
                    // example, ShootCooldown 0.5 and dt 0.1 add 0.2 per frame, giving one round
                    // every five frames; the integer count truncates the fraction.
                    _curAmmoRegenAmount += 1.0f / (_weaponInfo.ShootCooldown * _multiplier * _regenMultiplier) * dt;
                    if (_curAmmoRegenAmount >= _weaponInfo.Ammo) {
                        _curAmmoRegenAmount = _weaponInfo.Ammo;
                    }
                    _ammoRemaining = (int)_curAmmoRegenAmount;
                }

                _lastUpdatedAmmo = _gameInstance.Engine.NetworkTime;
            } else {
                // Regen stops only on a call that finds the magazine already full, one frame after
                // the last round arrives.
                _isRegen = false;
            }
        }

        private bool Shoot(float charge) {
            // At least one projectile is produced, even when ShootAmount is 0 or negative.
            int projectileCount = _weaponInfo.ShootAmount > 1 ? _weaponInfo.ShootAmount : 1;
            // Drawn once per call, so every pellet of this shot shares the same sway term.
            float fireAngleOffset = (float)_rng.NextDouble() - 0.5f;

            for (int i = 0; i < projectileCount; i++) {
                float inaccuracyFactor;

                if (projectileCount > 1) {
                    // Spreads pellets evenly around the aim, ShootInaccuracy apart. Three pellets
                    // get factors -1, 0 and 1, and two get -0.5 and 0.5, each multiplied by
                    // ShootInaccuracy.
                    inaccuracyFactor = _weaponInfo.ShootInaccuracy * (0.5f + i - projectileCount / 2.0f);
                } else {
                    // A single projectile gets a random offset instead of a fixed fan.
                    inaccuracyFactor = _weaponInfo.ShootInaccuracy * fireAngleOffset;
                }

                if (_weaponInfo.ShootSway > 0.0f) {
                    // Sway grows with the holder's speed, so a stationary holder gets none.
                    inaccuracyFactor +=
                        fireAngleOffset * _heldByEntity.Velocity.Magnitude * _weaponInfo.ShootSway;
                }

                float angleOffset = inaccuracyFactor;
                // Charge 0 yields ForceBase and charge 1 yields Force; full-auto and burst
                // triggers always pass 1.
                float force =
                    _weaponInfo.ForceBase + charge * (_weaponInfo.Force - _weaponInfo.ForceBase);
                force *= _gameInstance.Config.WeaponForceScale;

                var shootPos = _heldByEntity.GetShootPos(_weaponInfo, out float shootAngle);
                double fireDelay = 0.0;
                float simDelay = 0.0f;

                // Only the local client compensates, and only for playable holders. Everywhere
                // else both delays stay 0, and the projectile is released on the next
                // DequeueProjectile.
                if (_gameInstance.Engine.ContextType == Neon.Core.GameContext.Client
                    && _heldByEntity is IPlayableEntity) {

                    // RTT is scaled by 0.001 into seconds so it matches the other terms.
                    float myLatency = _gameInstance.Engine.ClientContext.RTT * 0.001f;
                    float pingCompensation = _gameInstance.Timestep
                        * ((IPlayableEntity)_heldByEntity).RewindAverageInputQueue;

                    float fullCompensation = myLatency + pingCompensation;

                    // Things such as grenade hit detection will use circles, which are
                    // fairly lenient. In these cases we don't want to simulate the projectile
                    // forward as the input history of the thrower may be incorrect and
                    // produce a false positive.
                    if (_weaponInfo.DamageRadius > 0.0f
                                && _weaponInfo.HitKnockback >= PredictedSimDelayKnockback) {
                        simDelay = 0.0f;
                    } else if (fullCompensation > PredictedSimDelayMinLatency) {
                        // Compensation is split between waiting and simulating ahead, and
                        // fireDelay plus simDelay always equals fullCompensation. For example,
                        // 0.25 s gives simDelay (0.25 - 0.05) * 0.5 = 0.1 and fireDelay 0.15. At
                        // 0.5 s, simDelay is capped at 0.15, leaving fireDelay 0.35. At 0.04 s,
                        // simDelay is 0 and fireDelay is 0.04.
                        simDelay = (fullCompensation - PredictedSimDelayMinLatency) * PredictedSimDelayFactor;
                    }

                    if (simDelay > PredictedSimDelayMax) {
                        simDelay = PredictedSimDelayMax;
                    }

                    fireDelay = fullCompensation - simDelay;
                }

                _fireQueue.Enqueue(
                    new WeaponQueuedProjectile() {
                        AngleOffset = angleOffset,
                        Force = force,
                        ShootAngle = shootAngle,
                        ShootPos = shootPos,
                        ScheduledFireTime = _gameInstance.Engine.NetworkTime + fireDelay,
                        SimDelayTime = simDelay,
                        ShotID = _heldByEntity.GetNextShotID()
                    }
                );
            }

            // A primary-type weapon that fires its last round becomes overheated.
            if (_weaponInfo.WeaponTypeID > 0 && _weaponInfo.WeaponType.IsPrimary && _ammoRemaining == 0) {
                _isOverheated = true;
            }

            // Regen restarts from the current count, so each shot interrupts any partial
            // regeneration and restarts the delay.
            _curAmmoRegenAmount = _ammoRemaining;
            _isRegen = true;

            if (_weaponInfo.WeaponTypeID > 0 && _weaponInfo.WeaponType.IsPrimary) {
                if (IsOneShot) {
                    // A one-shot weapon starts regenerating after its shooting interval rather
                    // than the cooldown delay.
                    _regenTimer = _weaponInfo.ShootInterval * _multiplier * _regenMultiplier;
                } else if (_isOverheated) {
                    // Overheat waits as long as regaining a whole magazine would take, then
                    // refills at once. For example, Ammo 10 and ShootCooldown 0.3 give a 3 s wait
                    // at multipliers of 1.
                    _regenTimer = _weaponInfo.Ammo * _weaponInfo.ShootCooldown * _multiplier * _regenMultiplier;
                } else {
                    _regenTimer = _weaponInfo.ShootCooldownDelay * _multiplier * _regenMultiplier;
                }
            } else {
                _regenTimer = _weaponInfo.ShootCooldownDelay * _multiplier * _regenMultiplier;
            }

            return true;
        }
    }

}
