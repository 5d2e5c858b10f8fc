/*
 * Lists two equip button text states; Equip is the zero default.
 */
namespace Source.Game.UI.Menus.Armory
{
    public enum EquipButtonTextState
    {
        Equip,
        Equipped        
    }
}
