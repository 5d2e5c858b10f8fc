/*
 * Callback signature that carries the death count as an int.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerDeathsChangedHandler(int deaths);
}
