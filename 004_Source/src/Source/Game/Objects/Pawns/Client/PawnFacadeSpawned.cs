/*
 * Same shape as PawnFacadeDied: one PawnFacade argument and no return value.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnFacadeSpawned(PawnFacade facade);
}
