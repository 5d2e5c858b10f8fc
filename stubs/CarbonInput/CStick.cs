// Stand-in for the CarbonInput gamepad library (not served by any registry): the gamepad sticks.

public enum CStick : int
{
	Left = 0, Right = 1, DPad = 2
}
