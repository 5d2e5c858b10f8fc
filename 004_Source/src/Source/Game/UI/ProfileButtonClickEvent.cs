/*
 * Same shape as the other lobby context menu click delegates: one LobbyPlayerContextMenu.
 */
namespace Source.Game.UI
{
    public delegate void ProfileButtonClickEvent(LobbyPlayerContextMenu contextMenu);
}
