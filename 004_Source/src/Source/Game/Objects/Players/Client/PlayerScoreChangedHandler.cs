/*
 * Callback signature that carries the score as one int.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void PlayerScoreChangedHandler(int score);
}
