/*
 * Callback signature that takes a single MenuVisibilityInfo and returns nothing.
 */
namespace Source.Game.Menus
{
    public delegate void MenuVisibilityEvent(MenuVisibilityInfo menuInfo);
}
