/*
 * Declares a maximized state, a setter and a MaximizeToggled event that passes the element itself.
 */
namespace Source.Game.UI
{
    public interface IMaximizableListElement
    {
        event PressedHandler MaximizeToggled;

        bool IsMaximized { get; }

        void SetMaximized(bool maximized);
    }
}
