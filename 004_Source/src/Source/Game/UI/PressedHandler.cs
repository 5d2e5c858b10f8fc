/*
 * Callback signature that receives an IMaximizableListElement, the type MaximizeToggled passes.
 */
namespace Source.Game.UI
{
    public delegate void PressedHandler(IMaximizableListElement element);
}
