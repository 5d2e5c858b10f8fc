/*
 * Declares a Visible state and a Display method whose show argument defaults to true.
 */
namespace Source.Game.UI
{
    public interface IDisplayable
    {
        bool Visible { get; }
        void Display(bool show = true);
    }
}
