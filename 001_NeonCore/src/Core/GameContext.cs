namespace Neon.Core
{
    /// <summary>
    /// Which side a game engine runs on.
    /// </summary>
    public enum GameContext
    {
        Client,
        Server
    }
}
