/*
 * Callback signature that receives one PawnFacade and returns nothing.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnFacadeDied(PawnFacade facade);
}
