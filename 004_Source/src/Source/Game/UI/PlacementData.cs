/*
 * Anchor minimum and maximum as Vector2 values plus a Vector3 offset.
 */
using UnityEngine;

namespace Source.Game.UI
{
    public struct PlacementData
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector3 offset3d;
    }
}
