/*
 * Callback signature that receives one LobbyPlayerContextMenu and returns nothing.
 */
namespace Source.Game.UI
{
    public delegate void ContextMenuButtonClickEvent(LobbyPlayerContextMenu contextMenu);
}
