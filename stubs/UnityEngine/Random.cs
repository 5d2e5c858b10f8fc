// Stand-in for Unity's Random (the engine is not served by any registry): a seeded pseudo-random source.
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random _random = new System.Random();

		public static void InitState(int seed) => _random = new System.Random(seed);

		public static float value => (float)_random.NextDouble();

		/// <summary>Float range: min and max both inclusive.</summary>
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);

		/// <summary>Int range: max exclusive; returns min when max &lt;= min.</summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive) return minInclusive;
			return _random.Next(minInclusive, maxExclusive);
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, Mathf.PI * 2f);
				float radius = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector3 onUnitSphere => insideUnitSphere.normalized;

		public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
	}
}
