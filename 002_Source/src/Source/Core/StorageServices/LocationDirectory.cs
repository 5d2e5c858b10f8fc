namespace Source.Core.StorageServices
{
    /// <summary>
    /// Assets resolves to the data path rather than the game root, PersistentData to the game root
    /// itself and PlayerDataDirectory to the PlayerData folder.
    /// </summary>
    public enum LocationDirectory
    {
        AppData,
        PlayerData,
        Assets,
        Content,
        PlayerDataDirectory,
        PersistentData
    }
}
