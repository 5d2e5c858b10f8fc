/*
 * Callback signature that hands over an IPawnWeapon; IPawnWeapon.WeaponLoaded raises it.
 */
namespace Source.Game.Objects.Pawns.View
{
    public delegate void ActorWeaponLoadedHandler(IPawnWeapon weapon);
}
