/*
 * Parameterless void callback signature; it carries no data about the pawn.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnDespawnedHandler();
}
