// Stand-in for the CarbonInput gamepad library (not served by any registry): how PlayerIndex.Any is read.

public enum AnyBehaviour
{
	UseMappingOne,
	UseControllerOne,
	CheckAll
}
