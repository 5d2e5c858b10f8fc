/*
 * Lets a localization caller ask an object for the string value of a named parameter.
 */
namespace I2.Loc
{
	public interface ILocalizationParamsManager{ string GetParameterValue( string Param ); }
}
