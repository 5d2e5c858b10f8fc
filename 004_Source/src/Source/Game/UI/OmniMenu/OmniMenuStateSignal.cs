using SYBEVAN.DependencyInjection.Signals;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// This signal is fired when the OmniMenu is opened / closed.
    /// Listeners can use this signal to perform an action, such as hiding / showing a UI component.
    /// </summary>
    public class OmniMenuStateSignal : Signal<OmniMenuState>
    {
    }
}
