/*
 * Callback signature that carries one NorviRio.Core.GameTeam value.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void TeamChangedHandler(NorviRio.Core.GameTeam team);
}
