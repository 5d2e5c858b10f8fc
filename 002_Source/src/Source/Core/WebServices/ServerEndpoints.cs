/*
 * Lists the relative URL paths of the game server API calls as static readonly strings under
 * /api/server. Because the class inherits SharedEndpoints, the nested CDN and static data path
 * classes can also be reached through this class.
 */
namespace Source.Core.WebServices
{
    internal abstract class ServerEndpoints : SharedEndpoints
    {
        internal static readonly string Authenticate = "/api/server/authenticate";
        internal static readonly string AuthenticateUser = "/api/server/user/authenticate";
        internal static readonly string DisconnectUser = "/api/server/user/disconnect";
        internal static readonly string CreateRooms = "/api/server/rooms/create";
        internal static readonly string DestroyRooms = "/api/server/rooms/destroy";
        internal static readonly string UpdateRoom = "/api/server/rooms/update";
        public static readonly string SubmitScores = "/api/server/rooms/submit-scores";
    }
}
