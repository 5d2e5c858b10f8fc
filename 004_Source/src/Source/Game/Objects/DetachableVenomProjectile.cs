/*
 * Venom projectile holder whose trail stays a child: detaching only clears the trail's points, and
 * attaching snaps the holder to its parent's origin at unit scale.
 */
using UnityEngine;

namespace Source.Game.Objects
{
    public class DetachableVenomProjectile : DetachableBase
    {
        [SerializeField] private RibbonTrial _ribbonTrail;

        protected override void Awake()
        {
            base.Awake();
            
            // A missing trail is logged once here; DetachImplementation then skips the clear.
            if (_ribbonTrail == null)
            {
                _logger.LogError("Ribbon Trail is not linked in the inspector");
            }
        }
        
        protected override void AttachImplementation(Transform t)
        {
            _transform.localPosition = Vector3.zero;
            _transform.localScale = Vector3.one;
        }

        protected override void DetachImplementation()
        {
            if (_ribbonTrail != null)
            {
                _ribbonTrail.Clear();
            }
        }
    }
}
