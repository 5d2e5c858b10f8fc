/*
 * Parameterless void callback signature that carries no completion data.
 */
namespace Source.Game.UI
{
    public delegate void CraftingAnimationComplete();
}
