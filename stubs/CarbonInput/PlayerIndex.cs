// Stand-in for the CarbonInput gamepad library (not served by any registry): the player a gamepad belongs to; Any reads every pad.

public enum PlayerIndex : int
{
	Any = 0,
	One = 1,
	Two = 2,
	Three = 3,
	Four = 4,
	Five = 5,
	Six = 6,
	Seven = 7,
	Eight = 8
}
