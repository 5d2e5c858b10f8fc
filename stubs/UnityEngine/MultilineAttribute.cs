// Stand-in for Unity's MultilineAttribute (the engine is not served by any registry): inspector hint; held, not acted on.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class MultilineAttribute : PropertyAttribute
	{
		public readonly int lines;

		public MultilineAttribute() : this(3) { }

		public MultilineAttribute(int lines)
		{
			this.lines = lines;
		}
	}
}
