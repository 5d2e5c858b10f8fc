namespace Source.Game.Graphics
{
    /// <summary>
    /// Stencil bits shared by every shader. The top bit marks pixels of the tutorial cutout; the
    /// lower bits stay free for the materials' own references.
    /// </summary>
    public static class GlobalStencilIDs
    {
        public const int CutoutBit = 1 << 7;
        public const int CutoutMask = CutoutBit;
    }
}
