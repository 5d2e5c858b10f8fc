// Stand-in for the CarbonInput gamepad library (not served by any registry): the gamepad axes.

public enum CAxis : int
{
	LX = 0, LY = 1, RX = 2, RY = 3, LT = 4, RT = 5, DX = 6, DY = 7
}
