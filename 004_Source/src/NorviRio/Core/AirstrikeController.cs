/*
 * Drops a line of projectiles one at a time at fixed network-time intervals, placing each drop
 * projectileOffset further along X than the previous one. The caller keeps calling Tick until it
 * returns false. Each drop clones the entity found by name in the entity table and assigns it the
 * weapon's data with double damage turned off. It then fires the clone from the instigator at the
 * fixed angle, using the weapon's Force.
 */
using Source.Core.WebServices.Data;

namespace NorviRio.Core {
    public class AirstrikeController {
        // CONSTRUCTOR PARAMS
        private NorviRioCore _gameInstance;
        private BasePlayerController _instigator;
        private Weapon _weapon;

        // STATE
        private double _nextDropTime;

        private float _dropFrequency;
        private int _remainingProjectiles;
        private float _projectileOffset;
        private Vector2D _nextProjectilePos;
        private float _angle;
        private ProjectileEntity _projectileTemplate;

        public AirstrikeController(
            BasePlayerController instigator,
            NorviRioCore gameInstance,
            Weapon weapon,
            int numProjectiles,
            float dropFrequency,
            float projectileOffset,
            Vector2D startPos,
            float angle) {
            _gameInstance = gameInstance;
            _weapon = weapon;
            _instigator = instigator;

            _projectileTemplate = _gameInstance.Engine.EntityTable
                        .FindByName<ProjectileEntity>("ProjectileTemplate");

            _dropFrequency = dropFrequency;
            // The first drop happens one full interval after construction, not immediately.
            _nextDropTime = gameInstance.Engine.NetworkTime + dropFrequency;

            _nextProjectilePos = startPos;
            _remainingProjectiles = numProjectiles;
            _projectileOffset = projectileOffset;
            _angle = angle;
        }

        public BasePlayerController Instigator { get { return _instigator; } }

        /// <summary>
        /// Drops at most one projectile per call. It returns false only on the first call after the
        /// final interval has passed. For example, 3 projectiles at 0.5 s starting at time 0 drop
        /// at 0.5, 1.0 and 1.5, and the controller reports done at 2.0.
        /// </summary>
        public bool Tick() {      
            if (_gameInstance.Engine.NetworkTime >= _nextDropTime) {
                if (_remainingProjectiles <= 0) {
                    return false;
                }

                Drop();
            }

            return true;
        }

        private void Drop() {
            _nextDropTime = _gameInstance.Engine.NetworkTime + _dropFrequency;
            _remainingProjectiles--;

            var projectile = _gameInstance.Instantiate(_projectileTemplate);
            var projectilePos = _nextProjectilePos;
            // Successive drops move along the X axis only, so a negative offset runs the line
            // leftward.
            _nextProjectilePos += new Vector2D(_projectileOffset, 0.0f);

            projectile.Position = projectilePos;
            projectile.SetWeaponInfo(_weapon);
            projectile.IsDoubleDamage = false;
            
            projectile.Fire(
                _instigator,
                _angle,
                _weapon.Force,
                false,
                false);
        }
    }
}
