/*
 * Reads a list of user records from data and finds one of them by user id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Source.Core.WebServices.Payloads.Server;

namespace Source.Core.WebServices.Responses.Server
{
    public sealed class ServerAuthenticateUserResponse : Response
    {
        [JsonProperty("data")]
        public List<ServerUserData> Data { get; set; }

        /// <summary>
        /// Scans the list in order and returns the first index whose UserID matches. It returns -1
        /// when Data is null, empty or holds no match, and with duplicates only the first match
        /// counts.
        /// </summary>
        public int IndexOf(int userID)
        {
            if (Data == null || Data.Count == 0)
            {
                return -1;
            }
            for (var i = 0; i < Data.Count; i++)
            {
                if (Data[i].UserID == userID)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
