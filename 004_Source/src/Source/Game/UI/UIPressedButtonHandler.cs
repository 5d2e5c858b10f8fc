/*
 * Parameterless void callback used by the chat and in-game menu button events.
 */
namespace Source.Game.UI
{
    public delegate void UIPressedButtonHandler();
}
