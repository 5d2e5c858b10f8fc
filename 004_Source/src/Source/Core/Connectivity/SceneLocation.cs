/*
 * Names the two scene locations, Boot and Home.
 */
namespace Source.Core.Connectivity
{
    public enum SceneLocation
    {
        Boot,
        Home
    }
}
