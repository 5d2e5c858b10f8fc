namespace Source.Core.Caches
{
    /// <summary>
    /// Invalid is the zero value, so unset state reads as no data.
    /// </summary>
    public enum UserStorageState
    {
        // None
        Invalid,

        // We simply only have the most basic player data
        Shallow,

        // Everything loaded and up to date
        FullFresh,

        // We have everything, but we need to do another check to ensure it is still correct
        FullStale,
    }
}
