// Stand-in for Unity's Assertions.Assert (the engine is not served by any registry): the game only imports its namespace.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
