/*
 * Parameterless void callback signature, so listeners learn only that it fired.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnDodgedHandler();
}
