/*
 * Lists four joystick sides with explicit values from 0 to 3.
 */
namespace Source.Game.InputDevices
{
    public enum JoystickSide
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3
    }
}
