// Stand-in for Unity's SerializeField (the engine is not served by any registry): marks a private field that Instantiate, JsonUtility and Resources copy.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
