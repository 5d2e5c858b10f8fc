/*
 * Fires when the trigger is released after being held at least MinCharge, or automatically once it
 * has been held MaxRelease when that value is positive. Each shot enqueues a 0..1 charge measured
 * between MinCharge and MaxCharge, and every duration scales by Multiplier.
 */
namespace NorviRio.Core {
    public class ChargeTriggerBehavior : BaseTriggerBehavior {
        private float _chargeTimer;
        private float _shotTimer;
        private bool _prevIsFiring;

        public ChargeTriggerBehavior(IAmmoSource ammoSrc) : base(ammoSrc) {}

        public float MinCharge {
            get; set;
        }

        public float MaxCharge {
            get; set;
        }

        public float MaxRelease {
            get; set;
        }

        public float FiringInterval {
            get; set;
        }

        public override void Reset() {
            base.Reset();

            _chargeTimer = 0.0f;
            _shotTimer = 0.0f;
        }

        public override void SetFiringState(bool newFiringState) {
            // Update detects press and release by comparing this saved previous state with the
            // current one, so edges are seen only through calls to this method.
            _prevIsFiring = _isFiring;
            base.SetFiringState(newFiringState);
        }

        public override void Update(float dt) {
            base.Update(dt);

            // With no ammo, any charge in progress is discarded.
            if (!_ammoSrc.HasAmmo()) {
                _chargeTimer = 0.0f;
                _shotTimer = 0.0f;
                return;
            }

            if (_shotTimer <= 0.0f) {
                if (!_prevIsFiring && _isFiring) {
                    _chargeTimer = 0.0f;
                }

                // A release fires only if the shot was not cancelled and the hold reached
                // MinCharge; an earlier release fires nothing.
                if (_prevIsFiring && !_isFiring && !_isFireCancelling && _chargeTimer >= MinCharge * Multiplier) {
                    Fire();
                }
            }

            if (_ammoSrc.HasAmmo() && _isFiring && _shotTimer <= 0.0f) {
                _chargeTimer += dt;

                if (MaxRelease > 0 && _chargeTimer >= MaxRelease * Multiplier) {
                    Fire();
                }
            }

            _shotTimer = MathUtils.Max(0.0f, _shotTimer - dt);
        }

        private void Fire() {
            // With MinCharge 0.2, MaxCharge 1.0, Multiplier 1 and a 0.6 s hold, the charge is (0.6
            // - 0.2) / 0.8 = 0.5. Holds beyond MaxCharge clamp to 1.
            float charge = (_chargeTimer - MinCharge * Multiplier)
                / (MaxCharge * Multiplier - MinCharge * Multiplier);
            charge = MathUtils.Clamp01(charge);

            EnqueueProjectile(charge);
            _ammoSrc.ConsumeAmmo();

            _chargeTimer = 0.0f;
            // Until this interval elapses, both new charging and release firing are blocked.
            _shotTimer = FiringInterval * Multiplier;
        }
    }
}
