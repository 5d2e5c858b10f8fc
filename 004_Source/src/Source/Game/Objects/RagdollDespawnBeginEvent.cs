/*
 * Callback signature that receives one Ragdoll and returns nothing.
 */
namespace Source.Game.Objects
{
    public delegate void RagdollDespawnBeginEvent(Ragdoll doll);
}
