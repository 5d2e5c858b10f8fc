/*
 * Moves the blueprint by the negated anchor local position, so an anchor at (0.2,0,0.5) puts the
 * blueprint at (-0.2,0,-0.5); the reset puts it back at zero.
 */
using UnityEngine;

public class AE_WeaponCenter : MonoBehaviour
{
    [SerializeField] private Transform _anchor;
    [SerializeField] private Transform _blueprint;

    public void CenterWeapon()
    {
        if (_anchor && _blueprint)
        {
            _blueprint.localPosition = -_anchor.localPosition;
        }
    }

    public void WeaponPositionReset()
    {
        _blueprint.localPosition = Vector3.zero;
    }
}
