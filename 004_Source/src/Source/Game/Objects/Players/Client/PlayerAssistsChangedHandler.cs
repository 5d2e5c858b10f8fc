/*
 * Callback signature that carries the assist count as an int.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerAssistsChangedHandler(int assists);
}
