/*
 * Carries one hit: the entity struck, the damage dealt and the hit offset.
 */
using NorviRio.Core;
using Neon.Core.GameEngine;

namespace Source.Core.ArmajetClientService
{
    public struct DamageInfo
    {
        public GameEntity HitEntity;
        public int Damage;
        public Vector2D HitOffset;
    }
}
