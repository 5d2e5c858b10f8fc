/*
 * Describes how a kill happened: the weapon, an optional projectile ID, an offset, the
 * instigator's kill streak and whether ignition was involved.
 */
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Core.ArmajetClientService
{
    public struct KillInfo
    {
        public Weapon Weapon;
        /// <summary>
        /// Nullable; HasValue is false when no projectile ID is set.
        /// </summary>
        public uint? ProjectileID;
        public Vector2 Offset;
        public int InstigatorsKillStreak;
        public bool IsIgnited;
    }
}
