// Stand-in for the CarbonInput gamepad library (not served by any registry): the platforms, one bit each.

[System.Flags]
public enum CPlatform
{
	Windows = 0x0001,
	Linux = 0x0002,
	OSX = 0x0004,
	WSA = 0x0008,
	Android = 0x0010,
	IOS = 0x0020,
	WP8 = 0x0040,
	Wii = 0x0080,
	XBox360 = 0x0100,
	XBoxOne = 0x0200,
	PS3 = 0x0400,
	PS4 = 0x0800,
	PSP2 = 0x1000
}
