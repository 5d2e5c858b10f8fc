/*
 * Callback signature that carries one bool for ready status.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerIsReadyChangedHandler(bool isReady);
}
