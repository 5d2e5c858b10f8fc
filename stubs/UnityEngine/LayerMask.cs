// Stand-in for Unity's LayerMask (the engine is not served by any registry): the engine's built-in layer names and their numbers.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] _layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public static int NameToLayer(string layerName) => Array.IndexOf(_layers, layerName);
	}
}
