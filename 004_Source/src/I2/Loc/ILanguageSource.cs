/*
 * Lets an object expose a LanguageSourceData that callers can both read and replace.
 */
namespace I2.Loc
{
	public interface ILanguageSource
	{
		LanguageSourceData SourceData { get; set; }
	}
}
