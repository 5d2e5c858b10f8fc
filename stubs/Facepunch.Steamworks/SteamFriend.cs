// Stand-in for the old Facepunch.Steamworks SteamFriend (no Steam client runs here).
namespace Facepunch.Steamworks
{
    public class SteamFriend
    {
        public ulong Id { get; private set; }

        public SteamFriend(ulong id)
        {
            Id = id;
        }
    }
}
