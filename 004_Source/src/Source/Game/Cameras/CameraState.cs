/*
 * Internal camera modes, visible only within this assembly; None = 0 is the default.
 */
namespace Source.Game.Cameras
{
    internal enum CameraState : int
    {
        None,
        Spectate,
        SpawnCinematic,
        FollowPlayer,
        FollowKiller,
        LastPlayerPosition,
        FTUEStart,
        FTUELerpTo,
    }
}
