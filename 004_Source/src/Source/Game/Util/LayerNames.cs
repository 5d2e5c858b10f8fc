/*
 * Unity layer indices and the bit masks built from them.
 */
namespace Source.Game.Util
{
    public static class LayerNames
    {
        public const int Wall = 8;
        public const int Actor = 9;
        public const int Projectile = 10;
        public const int Device = 11;
        public const int Bridge = 16;
        public const int Ragdoll = 13;
        public const int Photo = 29;
        /// <summary>
        /// This is a bit mask, not a layer index: (1&lt;&lt;8)|(1&lt;&lt;16) = 256 + 65536 = 65792.
        /// </summary>
        public const int PlayerSurfaceMask = (1 << Wall) | (1 << Bridge);
        /// <summary>
        /// Masks three layers: (1&lt;&lt;8)|(1&lt;&lt;9)|(1&lt;&lt;11) = 256 + 512 + 2048 = 2816.
        /// </summary>
        public const int ProjectileLayerMask = (1 << Wall) | (1 << Actor) | (1 << Device);
        public const int PostProcessTarget = 17;
    }
}
