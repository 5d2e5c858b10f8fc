// Stand-in for Unity's PreserveAttribute (the engine is not served by any registry): marks code the linker keeps; nothing strips code here.
using System;

namespace UnityEngine.Scripting
{
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class PreserveAttribute : Attribute
	{
	}
}
