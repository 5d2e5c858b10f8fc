/*
 * Declares read-only access to four named bone Transforms.
 */
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public interface IPawnBones
    {
        Transform Hips { get; }
        Transform Prop1 { get; }
        Transform Prop2 { get; }
        Transform Backpack { get; }
    }
}
