/*
 * Callback signature that carries a single float fuel value and returns nothing.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnFuelChangedHandler(float fuel);
}
