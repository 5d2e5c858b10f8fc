// Stand-in for the old Facepunch.Steamworks Friends (no Steam client runs here): the friend list is empty.
using System.Collections.Generic;

namespace Facepunch.Steamworks
{
    public class Friends
    {
        private readonly List<SteamFriend> _allFriends = new List<SteamFriend>();

        public IEnumerable<SteamFriend> AllFriends
        {
            get { return _allFriends; }
        }
    }
}
