/*
 * Callback signature that pairs a primary-slot flag with a float percentage.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnAmmoChangedHandler(bool primary, float percentage);
}
