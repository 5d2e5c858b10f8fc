using Source.Core.WebServices.Payloads.Server;

namespace NorviRio.Server
{
    /// <summary>
    /// What the match server holds for one connected user: the backend's data for them, and
    /// whether that data came from the backend or was made up for an offline test player.
    /// </summary>
    public sealed class ServerUser
    {
        public ServerUser(ServerUserData data, bool isAuthenticated)
        {
            Data = data;
            IsAuthenticated = isAuthenticated;
        }

        /// <summary>
        /// Replaced when the backend refreshes the user.
        /// </summary>
        public ServerUserData Data { get; set; }

        public bool IsAuthenticated { get; private set; }
    }
}
