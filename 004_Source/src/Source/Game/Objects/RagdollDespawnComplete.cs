/*
 * Same shape as RagdollDespawnBeginEvent: one Ragdoll argument and no result.
 */
namespace Source.Game.Objects
{
    public delegate void RagdollDespawnComplete(Ragdoll doll);
}
