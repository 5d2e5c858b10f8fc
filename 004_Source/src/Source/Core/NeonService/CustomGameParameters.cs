/*
 * Settings for a custom game: mode, map and player cap as bytes, so each is at most 255, plus
 * privacy and spectator switches.
 */
namespace Source.Core.NeonService
{
    public struct CustomGameParameters
    {
        public byte GameModeID;
        public byte MapID;
        public byte MaxPlayerCount;
        public bool IsPrivate;
        public bool AllowSpectators;
    }
}
