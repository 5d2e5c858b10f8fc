/*
 * Parameterless void callback signature that says nothing about the button.
 */
namespace Source.Game.UI
{
    public delegate void ButtonClickedEvent();
}
