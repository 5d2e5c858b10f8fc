/*
 * Callback signature that takes one Gib3d and returns nothing.
 */
namespace Source.Game.Objects
{
    public delegate void GibDespawnCompleteDelegate(Gib3d gib);
}
