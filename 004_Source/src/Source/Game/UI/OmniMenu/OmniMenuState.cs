/*
 * Opening and closing each pass through a requested state before reaching the finished one.
 */
namespace Source.Game.UI.OmniMenu
{
    public enum OmniMenuState
    {
        OpenRequested,
        Opened,
        CloseRequested,
        Closed
    }
}
