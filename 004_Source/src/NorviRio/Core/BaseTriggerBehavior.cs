/*
 * Base for trigger behaviors that turn fire input into timed shots. Input arrives through
 * SetFiringState and SetFireCancellingState. Subclasses override Update to decide when a shot
 * happens, consume ammo through the IAmmoSource and enqueue a charge value. The owner then drains
 * the queue with DequeueProjectile after each Update.
 */
using System.Collections.Generic;

namespace NorviRio.Core {
    public abstract class BaseTriggerBehavior {
        protected bool _isFiring;
        protected bool _isFireCancelling;
        protected IAmmoSource _ammoSrc;
        private float _multiplier;
        private Queue<float> _projectileQueue = new Queue<float>();

        public BaseTriggerBehavior(IAmmoSource ammoSource) {
            _ammoSrc = ammoSource;
            _multiplier = 1;
        }

        public float Multiplier {
            get { return _multiplier; }
            set { _multiplier = value; }
        }

        public virtual void SetFiringState(bool isFiring) {
            _isFiring = isFiring;
        }

        public virtual void SetFireCancellingState(bool isFireCancelling) {
            _isFireCancelling = isFireCancelling;
        }

        public virtual void Update(float dt) {}

        /// <summary>
        /// Clears the firing flag and any shots not yet collected, but leaves the cancel flag as it
        /// was.
        /// </summary>
        public virtual void Reset() {
            _isFiring = false;
            _projectileQueue.Clear();
        }

        /// <summary>
        /// Shots come out in the order they were enqueued. Charge is 1 for full-auto and burst
        /// shots and between 0 and 1 for charged ones.
        /// </summary>
        public bool DequeueProjectile(out float projectileCharge) {
            if (_projectileQueue.Count == 0) {
                projectileCharge = 0;
                return false;
            }

            projectileCharge = _projectileQueue.Dequeue();
            return true;
        }

        protected void EnqueueProjectile() {
            EnqueueProjectile(1.0f);
        }

        protected void EnqueueProjectile(float charge) {
            _projectileQueue.Enqueue(charge);
        }
    }
}
