/*
 * Clan membership policies; Invalid = 0 is the value of any field never assigned.
 */
using Newtonsoft.Json;

namespace Source.Core.WebServices.Data
{
    public enum ClanType : int
    {
        Invalid = 0,
        Open,
        InviteOnly,
        Closed,
    }
}
