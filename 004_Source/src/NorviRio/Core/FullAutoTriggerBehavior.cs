/*
 * Fires one shot every FiringInterval, scaled by Multiplier, for as long as fire is held, not
 * cancelled and ammo remains.
 */
namespace NorviRio.Core {
    public class FullAutoTriggerBehavior : BaseTriggerBehavior {
        private float _shotTimer;

        public FullAutoTriggerBehavior(IAmmoSource ammoSrc) : base(ammoSrc) {}

        public float FiringInterval {
            get; set;
        }

        public override void Reset() {
            base.Reset();

            _shotTimer = 0.0f;
        }

        public override void Update(float dt) {
            base.Update(dt);

            if (_shotTimer > 0.0f) {
                _shotTimer -= dt;
            }
            else {
                _shotTimer = 0.0f;
            }

            if (_isFiring && !_isFireCancelling && _ammoSrc.HasAmmo() && _shotTimer <= 0.0f) {
                _ammoSrc.ConsumeAmmo();

                EnqueueProjectile();
                // The interval restarts from each shot, so at most one shot is produced per Update
                // call.
                _shotTimer = FiringInterval * Multiplier;
            }
        }
    }
}
