/*
 * Marks a translation as Normal or AutoTranslated in a single byte.
 */
namespace I2.Loc
{
	public enum TranslationFlag : byte
	{
		/// <summary>
		/// Values start at 1, so a default zero byte matches neither flag.
		/// </summary>
		Normal = 1,
		AutoTranslated = 2
	}
}
