namespace Source.Core.StorageServices
{
    /// <summary>
    /// Assets resolves to the data path rather than the game root.
    /// </summary>
    public enum LocationDirectory
    {
        AppData,
        PlayerData,
        Assets
    }
}
