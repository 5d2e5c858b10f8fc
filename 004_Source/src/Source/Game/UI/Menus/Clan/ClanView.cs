/*
 * Declares a clan menu view whose menu-activation hook does nothing.
 */
namespace Source.Game.UI.Menus.Clan
{
    public sealed class ClanView : MenuView
    {
        protected override void OnMenuActive()
        {
        }
    }
}
