/*
 * GameBack and GameChat are the only two navigation event values.
 */
namespace Source.Game.UI.Navigation
{
    public enum NavigationEventType
    {
        GameBack,
        GameChat
    }
}
