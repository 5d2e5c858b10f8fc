/*
 * Generic single-argument void callback named UIElementHandler; IPlayView uses it with Playlist.
 */
namespace Source.Game.UI
{
    public delegate void UIElementHandler<T>(T element);
}
