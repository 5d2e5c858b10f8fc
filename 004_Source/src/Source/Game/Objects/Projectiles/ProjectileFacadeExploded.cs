/*
 * Callback signature that receives one ProjectileFacade and returns nothing.
 */
namespace Source.Game.Objects.Projectiles
{
    public delegate void ProjectileFacadeExploded(ProjectileFacade facade);
}
