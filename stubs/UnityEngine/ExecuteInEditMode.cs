// Stand-in for Unity's ExecuteInEditMode (the engine is not served by any registry): editor rule; there is no edit mode here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
