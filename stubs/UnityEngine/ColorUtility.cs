// Stand-in for Unity's ColorUtility (the engine is not served by any registry): colour to hex text.
namespace UnityEngine
{
	public static class ColorUtility
	{
		/// <summary>
		/// RRGGBBAA in upper-case hex, without a leading '#', from the colour's byte values.
		/// </summary>
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}
	}
}
