namespace SYBEVAN.DependencyInjection.Factories
{
	/// <summary>
	/// Builds the keys used by a MonoDepot from an id and a variant.
	/// </summary>
	public static class MonoDepotHelper
	{
		public static int GenerateHash(int id, int variant)
		{
			// Variant is shifted 12 bits above the id and the result is cut to 16 bits, e.g. id 5,
			// variant 2 gives 8197.
			return (short)(id | variant << 12);
		}
	}
}
