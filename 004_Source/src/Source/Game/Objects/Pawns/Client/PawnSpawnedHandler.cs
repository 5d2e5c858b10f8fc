/*
 * Callback signature with a single isGhosted bool that returns nothing.
 */
namespace Source.Game.Objects.Pawns.Client
{
    public delegate void PawnSpawnedHandler(bool isGhosted);
}
