/*
 * Callback signature that carries one int badge ID and returns nothing.
 */
namespace Source.Game.Objects.Players.Client
{
    public delegate void BadgeChangedHandler(int badgeID);
}
