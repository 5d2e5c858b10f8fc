/*
 * Looks up a localized string by its numeric ID.
 */
namespace Source.Game.UI.Localization
{
    public interface ILocalization
    {
        string GetString(int stringID);
    }
}
