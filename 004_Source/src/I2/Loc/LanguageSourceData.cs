/*
 * Declares enums for spreadsheet update modes, per-language bit flags and plural categories.
 */
namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode{ None, Replace, Merge, AddNewTerms };

	/// <summary>
	/// Each flag is a distinct bit, so one language value can carry several flags at once.
	/// </summary>
	public enum eLanguageDataFlags { DISABLED = 1 << 0, KEEP_LOADED = 1 << 1, NOT_LOADED = 1 << 2 }

	[System.Serializable]
	public enum ePluralType
	{
	    Zero = 0,
	    One = 1,
	    Two = 2,
	    Few = 3,
	    Many = 4,
	    Plural = 5
	}
}
