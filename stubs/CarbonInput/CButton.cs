// Stand-in for the CarbonInput gamepad library (not served by any registry): the gamepad buttons.

public enum CButton : int
{
	A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 5, LB = 6, RB = 7, LS = 8, RS = 9
}
