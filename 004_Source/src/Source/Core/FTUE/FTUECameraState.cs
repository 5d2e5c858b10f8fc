/*
 * Camera mode stored in a byte; DontOverride is zero, so a default value is DontOverride.
 */
namespace Source.Core.FTUE
{
    public enum FTUECameraState : byte
    {
        DontOverride,
        Start,
        LerpTo
    }
}
