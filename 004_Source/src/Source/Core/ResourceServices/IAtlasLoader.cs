namespace Source.Core.ResourceServices
{
    /// <summary>
    /// The scene's loader of late-bound sprite atlases; it is bound so the container builds and
    /// injects it, and it answers the engine's atlas requests on its own.
    /// </summary>
    public interface IAtlasLoader
    {
    }
}
