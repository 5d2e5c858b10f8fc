/*
 * Lists five mod entry header states; Off is the zero default.
 */
namespace Source.Game.UI.Menus.Armory
{
    public enum ModEntryHeaderState
    {
        Off,
        LevelRequired,
        Equipped,
        NotEnoughIngredients,
        LevelMet
    }
}
