/*
 * Same shape as the pawn TeamChangedHandler but a separate type, so the two are not
 * interchangeable.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void TeamChangedHandler(NorviRio.Core.GameTeam team);
}
