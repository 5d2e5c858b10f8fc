// Stand-in for Unity's PropertyAttribute (the engine is not served by any registry): base of the inspector attributes; no inspector here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
		public int order { get; set; }
	}
}
