/*
 * Inspector-editable position, rotation and scale. Rotation is stored as Euler degrees and turned
 * into a quaternion on every read; the defaults are 90 degrees about Y and a uniform scale of 450.
 */
using UnityEngine;

namespace Source.Game.UI.Menus
{
    [System.Serializable]
    public class HRListPlacement
    {
        [SerializeField] private Vector3 _position = default;
        [SerializeField] private Vector3 _rotation = Vector3.up * 90f;
        [SerializeField] private Vector3 _scale = Vector3.one * 450f;

        public Vector3 Position => _position;
        public Quaternion Rotation => Quaternion.Euler(_rotation);
        public Vector3 Scale => _scale;
    }
}
