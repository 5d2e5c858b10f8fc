// Stand-in for Unity's SelectionBaseAttribute (the engine is not served by any registry): editor hint; held, not acted on.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class SelectionBaseAttribute : Attribute
	{
	}
}
