/*
 * Carries a single ScreenId value for the start screen.
 */
using Source.Core.WebServices.Data;

namespace Source.Game.UI.Menus
{
    public sealed class StartScreenContext
    {
        public ScreenId Screen;
    }
}
