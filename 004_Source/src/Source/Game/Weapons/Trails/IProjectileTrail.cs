/*
 * Contract for a projectile's trail. A trail can be placed, rotated, scaled, anchored to a
 * transform, updated, cleared or reset, and made to travel a distance toward a destination.
 * Cleared exposes its cleared state. TrailFadeComplete is a callback type with no arguments.
 */
using UnityEngine;

namespace Source.Game.Weapons.Trails
{
    public delegate void TrailFadeComplete();
}
namespace Source.Game.Weapons.Trails
{
    public interface IProjectileTrail
    {
        bool Cleared { get; }

        void UpdateTrail();

        void SetTrailPosition(Vector3 position);

        void SetTrailRotation(Vector3 rotation);

        void SetTrailScale(Vector3 scale);

        void SetStartPosition(Vector2 startPosition);

        void SetTrailState(bool enabled);

        void AttachTrailToProjectile(Transform anchor);

        void ClearTrail();

        void ResetTrail();

        void Travel(float distance, Transform destination, Vector2 destinationPoint);
    }
}
