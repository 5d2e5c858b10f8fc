/*
 * Declares a navigation bar that turns buttons on or off by index and keeps a settable scoreboard
 * flag.
 */
using SYBEVAN.DependencyInjection;

namespace Source.Game.UI.Navigation
{
    public interface INavigationBar : IInitialize, IDisplayable
    {
        void ActivateButton(int buttonIndex, bool active);
        bool IsScoreboardActivatedExternally { get; set; } 
    }
}
