// Stand-in for the CarbonInput gamepad library (not served by any registry): the PlayStation names of the buttons, position for position with CButton.

public enum PSButton : int
{
	Cross = 0, Circle = 1, Square = 2, Triangle = 3, Select = 4, Start = 5, L1 = 6, R1 = 7, L3 = 8, R3 = 9
}
