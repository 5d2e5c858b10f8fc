// Stand-in for Unity's DisallowMultipleComponent (the engine is not served by any registry): editor rule; held, not acted on.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}
