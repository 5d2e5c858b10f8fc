/*
 * Callback signature that receives one LoadoutSlotView and returns nothing.
 */
namespace Source.Game.UI.Gameplay.Loadout
{
    public delegate void LoadoutSlotHandler(LoadoutSlotView slot);

}
