/*
 * Fires shots FiringInterval apart while fire is held, and adds BurstInterval of extra wait after
 * every BurstAmount-th shot; both waits scale by Multiplier.
 */
namespace NorviRio.Core {
    public class BurstTriggerBehavior : BaseTriggerBehavior {
        private float _shotTimer;
        private float _shotCount;
        
        public BurstTriggerBehavior(IAmmoSource ammoSrc) : base(ammoSrc) {}

        public float FiringInterval {
            get; set;
        }

        public float BurstAmount {
            get; set;
        }

        public float BurstInterval {
            get; set;
        }

        public override void Reset() {
            base.Reset();

            _shotTimer = 0.0f;
            _shotCount = 0.0f;
        }

        public override void Update(float dt) {
            base.Update(dt);

            if (_shotTimer > 0.0f) {
                _shotTimer -= dt;
            }
            else {
                // Leftover negative time is dropped, so a frame's overshoot never carries into the
                // next interval.
                _shotTimer = 0.0f;
            }

            if (_isFiring && !_isFireCancelling && _ammoSrc.HasAmmo() && _shotTimer <= 0.0f) {
                _shotCount += 1.0f;
                _shotTimer = FiringInterval * Multiplier;

                // With BurstAmount 3, FiringInterval 0.1 and BurstInterval 0.5, shots one and two
                // are 0.1 s apart. The third shot sets a 0.6 s wait, and the modulo returns the
                // count to 0 for the next burst.
                if (_shotCount == BurstAmount) {
                    _shotTimer += BurstInterval * Multiplier;
                }

                _shotCount %= BurstAmount;

                _ammoSrc.ConsumeAmmo();
                EnqueueProjectile();
            }
        }
    }
}
