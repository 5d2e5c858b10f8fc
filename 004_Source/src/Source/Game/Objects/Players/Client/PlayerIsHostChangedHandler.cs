/*
 * Callback signature that carries one bool for host status.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerIsHostChangedHandler(bool isHost);
}
