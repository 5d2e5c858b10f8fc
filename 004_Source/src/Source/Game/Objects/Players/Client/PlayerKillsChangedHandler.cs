/*
 * Callback signature that carries the kill count as an int.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerKillsChangedHandler(int kills);
}
