// Stand-in for Unity's SortingLayer (the engine is not served by any registry): the project's sorting layers, in order; the host sets their names (only "Default" unless told), ids are their positions.
using System;

namespace UnityEngine
{
	public struct SortingLayer
	{
		private static string[] _names = { "Default" };

		public string name { get; private set; }

		public static SortingLayer[] layers => Array.ConvertAll(_names, n => new SortingLayer { name = n });

		/// <summary>
		/// The id of the layer of that name; 0 (the first layer) when there is none.
		/// </summary>
		public static int NameToID(string name) => Math.Max(0, Array.IndexOf(_names, name));

		public static void SetLayerNames(params string[] names) => _names = (string[])names.Clone();
	}
}
