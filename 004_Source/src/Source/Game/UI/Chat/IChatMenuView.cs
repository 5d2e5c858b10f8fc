/*
 * Declares a displayable chat view that adds ChatEntry items, toggles its input, returns the typed
 * message and forces a layout rebuild.
 */
namespace Source.Game.UI.Chat
{
    public interface IChatMenuView : IDisplayable
    {
        event UIPressedButtonHandler CloseButton;

        void ToggleVisibility(bool visible);

        void Add(ChatEntry entry);

        void ShowInput(bool show);

        string GetChatMessage();

        void ForceRebuildLayoutImmediate();        
    }
}
