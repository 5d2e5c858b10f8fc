namespace Source.Game.Graphics
{
    /// <summary>
    /// The scene's light manager; the scene cameras reach it by delayed injection.
    /// </summary>
    public interface ILightController
    {
    }
}
