/*
 * Serializable pair of a position and a rotation, applied in world space when a photo is staged.
 */
using UnityEngine;

namespace Source.Game.UI.PhotoStudio
{
    [System.Serializable]
	public struct SYBEVANOrientation
    {
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
