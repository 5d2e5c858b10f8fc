/*
 * Same shape as ContextMenuButtonClickEvent: it takes one LobbyPlayerContextMenu.
 */
namespace Source.Game.UI
{
    public delegate void FriendButtonClickEvent(LobbyPlayerContextMenu contextMenu);
}
