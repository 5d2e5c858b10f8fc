/*
 * Serializable pair of a Vector3 position and a Quaternion rotation.
 */
using System;
using UnityEngine;

namespace Source.Game.PhotoStudio
{
    [Serializable]
    public struct SYBEVANOrientation
    {
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
