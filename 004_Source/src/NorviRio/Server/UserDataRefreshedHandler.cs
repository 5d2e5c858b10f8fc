namespace NorviRio.Server
{
    /// <summary>
    /// Called once a room's users were refreshed from the backend; false when nothing was refreshed.
    /// </summary>
    public delegate void UserDataRefreshedHandler(bool success);
}
