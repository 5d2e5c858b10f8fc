/*
 * Fills a friend list entry from profile and clan data: alias, badge sprite from the badge atlas,
 * clan tag and an online status dot. SetOnline can also be called on its own to refresh presence
 * without repopulating the entry.
 */
using SYBEVAN;
using Source.Core.Util;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Clan;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI
{
    public sealed class FriendUI : SYBEVANBehaviour
    {
        [SerializeField]
        private Image _badgeImage;
        [SerializeField]
        private Image _onlineStatusImage;
        [SerializeField]
        private TMP_Text _nameText;
        [SerializeField]
        private ClanTag _clanTag;
        [SerializeField]
        private CustomColors _customColors;

        protected override void Awake()
        {
            base.Awake();
        }

        public void Populate(IBadgeAtlas badgeAtlas, ClanAtlas clanAtlas, ProfileData profile, ClanData clanData, bool online, bool inGame)
        {
            if (_nameText != null)
            {
                _nameText.text = profile.Alias;
            }
            if (_badgeImage != null)
            {
                // The sprite is looked up by the profile's BadgeID; the atlas is used only here
                // and is not stored.
                _badgeImage.sprite = badgeAtlas.GetSprite(profile.BadgeID);
            }
            if(_clanTag != null)
            {
                _clanTag.Populate(clanAtlas, _customColors, clanData);
            }
            SetOnline(online, inGame);
        }

        public void SetOnline(bool online, bool inGame)
        {
            if (_onlineStatusImage != null)
            {
                // The dot shows when the friend is online or in game. When both are false it is
                // hidden, and its color is left as it was.
                _onlineStatusImage.enabled = online || inGame;
                
                // In-game is checked first, so a friend who is both online and in game gets the
                // in-game color.
                if (inGame)
                {
                    _onlineStatusImage.color = _customColors.FriendInGameColor;
                }
                else if (online)
                {
                    _onlineStatusImage.color = _customColors.FriendOnlineColor;
                }
            }
        }
    }
}
