/*
 * Detachable holder for a ribbon trail: on detach the trail is split off into the world and
 * hidden, and on attach it is cleared and rebuilt under this object.
 */
using UnityEngine;

namespace Source.Game.Objects
{
    public class DetachableRibbonTrail : DetachableBase
    {
        private Vector3 _originalScale;

        [SerializeField] private RibbonTrial _ribbonTrail;
        
        protected override void Awake()
        {
            base.Awake();
            
            if (_ribbonTrail == null)
            {
                _logger.LogError("Ribbon Trail is not linked in the inspector");
            }
            
            // The authored scale is saved here because detaching forces the trail's scale to one;
            // attaching restores this value.
            _originalScale = _ribbonTrail.transform.localScale;
        }

        protected override void AttachImplementation(Transform t)
        {
            if (_ribbonTrail != null)
            {
                _ribbonTrail.gameObject.SetActive(true);
                // Clearing before the trail moves drops its old points, so it does not draw a
                // streak from where it was last left.
                _ribbonTrail.Clear();
                _ribbonTrail.transform.SetParent(_transform, false);
                _ribbonTrail.transform.localPosition = Vector3.zero;
                _ribbonTrail.transform.localRotation = Quaternion.identity;
                _ribbonTrail.transform.localScale = _originalScale;
            }

            _transform.localRotation = Quaternion.identity;
            _transform.localPosition = Vector3.zero;
        }

        protected override void DetachImplementation()
        {
            if (_ribbonTrail != null)
            {
                _ribbonTrail.transform.SetParent(null, true);
                _ribbonTrail.transform.localScale = Vector3.one;
                _ribbonTrail.gameObject.SetActive(false);
            }
        }
    }
}
