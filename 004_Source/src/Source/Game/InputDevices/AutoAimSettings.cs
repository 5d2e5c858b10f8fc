/*
 * Groups four independent aim options in one struct; a default instance has all four false.
 */
namespace Source.Game.InputDevices
{
    public struct AutoAimSettings
    {
        public bool UseSpawnAim;
        public bool UseAutoAim;
        public bool UseAutoTurn;
        public bool UseAutoCenter;
    }
}
