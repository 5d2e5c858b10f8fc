// Stand-in for Unity's SpaceAttribute (the engine is not served by any registry): inspector hint; held, not acted on.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;

		public SpaceAttribute() : this(8f) { }

		public SpaceAttribute(float height)
		{
			this.height = height;
		}
	}
}
