using SYBEVAN.DependencyInjection.Factories;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using UnityEngine;

namespace Source.Game.UI.OmniMenu
{
    /// <summary>
    /// A pooled friend row: the friend's badge, name, clan tag and online state, shown by its
    /// FriendUI.
    /// </summary>
    public sealed class FriendEntry : MonoPoolable
    {
        [SerializeField]
        private FriendUI _friendUI;

        public int UserID { get; private set; }

        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, ProfileData profile, ClanData clanData, bool online, bool inGame)
        {
            UserID = profile != null ? profile.UserID : 0;

            if (_friendUI != null)
            {
                _friendUI.Populate(badgeAtlas, clanAtlas, profile, clanData, online, inGame);
            }
        }
    }
}
