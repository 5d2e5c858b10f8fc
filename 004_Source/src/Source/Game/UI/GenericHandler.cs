/*
 * Parameterless void callback signature, a separate type from ButtonClickedEvent.
 */
namespace Source.Game.UI
{
    public delegate void GenericHandler();
}
