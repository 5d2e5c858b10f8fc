/*
 * AutoAssign and None share the value 0, so the two compare equal.
 */
namespace Source.Game.Util
{
    public enum TeamType : sbyte
    {
        Team1 = 1,
        Team2 = 2,
        Spectate = 3,
        AutoAssign = 0,
        None = 0,
        Invalid = -1,
    }
}
