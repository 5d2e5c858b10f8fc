/*
 * Callback signature that pairs a primary-slot flag with a weapon ID.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnSelectedWeaponChangedHandler(bool primary, int weaponID);
}
