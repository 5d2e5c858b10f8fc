/*
 * Presents the killer card built by PlayerCardController, filling a badge, level, name, weapon
 * card and clan tag from its arguments. Every scene reference is null-checked before use except
 * the badge image. Visibility is toggled on a separate assigned object rather than this
 * component's own.
 */
using SYBEVAN;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Game.Atlases;
using Source.Game.UI.Menus.Clan;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Overlay {
    public sealed class PlayerCardView : SYBEVANBehaviour, IDisplayable {
        /// <summary>
        /// Reports the assigned object's own active flag, which is the one Display switches, so it
        /// is true even if a parent is inactive.
        /// </summary>
        public bool Visible {
            get => _gameObject.activeSelf;
        }

        /// <summary>
        /// Only the badge, name and weapon card are reported when missing; SetCard checks the level
        /// text and clan tag itself instead.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            if (_badge == null) {
                LogError("Avatar image has not been hooked up in the inspector!");
            }

            if (_name == null) {
                LogError("Name text has not been hooked up in the inspector!");
            }

            if (_weaponCardView == null) {
                LogError("Weapon Card View has not been hooked up in the editor!");
            }
        }

        public void Display(bool show = true) {
            _gameObject.SetActive(show);
        }

        public void SetCard(ClanAtlas clanAtlas, CustomColors customColors, Sprite badge, string level,
            string name, Weapon weapon, string clanTag, int clanSymbol, int clanPrimaryColor,
            int clanSecondaryColor) {
            // A null badge leaves the previous sprite in place rather than blanking it.
            if (badge != null) {
                _badge.sprite = badge;
            }

            if (_levelText != null) {
                _levelText.text = level;
            }

            if (_weaponCardView != null) {
                _weaponCardView.Display();

                // The weapon card is always shown, but it is passed the weapon only when RarityID
                // is zero or higher.
                if (weapon.RarityID >= 0) {
                    _weaponCardView.SetWeapon(weapon);
                }
            }

            if (_name != null) {
                _name.text = name;
            }

            if (_clanTag != null) {
                _clanTag.Populate(clanAtlas, customColors, clanTag, clanSymbol, clanPrimaryColor, clanSecondaryColor);
            }
        }

        /// <summary>
        /// Only the weapon image is reset; the badge, texts and clan tag stay as they were until
        /// the next SetCard.
        /// </summary>
        public void Clear() {
            if (_weaponCardView != null) {
                _weaponCardView.ClearWeaponImage();
            }
        }

        [SerializeField]
        private WeaponCard _weaponCardView;
        [HeaderAttribute("Header")]
        [SerializeField]
        private Image _badge;
        [SerializeField]
        private TextMeshProUGUI _levelText;
        [SerializeField]
        private ClanTag _clanTag;
        [SerializeField]
        private TextMeshProUGUI _name;
        [SerializeField]
        private GameObject _gameObject;
    }
}
