/*
 * Holds the input action names as string constants in upper case with spaces. Because they are
 * const, their values are compiled into each caller, so a changed value only reaches callers that
 * are rebuilt.
 */
namespace Source.Game.InputDevices
{
    public static class ActionNames
    {
        public const string MoveUp = "MOVE UP";
        public const string MoveLeft = "MOVE LEFT";
        public const string MoveRight = "MOVE RIGHT";
        public const string MoveDown = "MOVE DOWN";
        public const string UseUltimate = "USE ULTIMATE";
        public const string Fire = "FIRE";
        public const string Boost = "BOOST";
        public const string Menu = "MENU";
        public const string Select = "SELECT";
        public const string Scoreboard = "SCOREBOARD";
        public const string FireSecondary = "FIRE SECONDARY";
    }
}
