/*
 * Shows one weapon in the armory sidebar: SetWeapon fills the card, stats view and description
 * texts, SetWeaponOwnedState swaps between the owned layout and the not-owned/craft layout, and
 * the other setters pass equip, collectable, level and disabled states on to the equip button. A
 * press on the equip button is re-raised as EquipSelected. That subscription is made in Awake and
 * removed in OnDestroy. Injected CustomColors supplies the rarity palette for the short
 * description, and the injected FTUEService decides whether Display shows the background and the
 * selection tray.
 */
using UnityEngine;
using TMPro;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using UnityEngine.UI;
using Source.Core.Util;
using Source.Core.WebServices.Data;
using Source.Core.FTUE;

namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// Controls displaying mod data and stats
    /// </summary>
    public sealed class ModSidebarView : SYBEVANBehaviour
    {
        public delegate void ModEquipHandler();
        /// <summary>
        /// Raised with no arguments on the equip button's PointerDown, so it carries no data about
        /// which weapon is shown.
        /// </summary>
        public event ModEquipHandler EquipSelected;
        
        [Inject] CustomColors CustomColors { get; set; }

        [Inject] FTUEService FTUEService { get; set; }

        [SerializeField] WeaponCard _cardView;
        [SerializeField] WeaponStatsView _statsView;
        [SerializeField] TMP_Text _shortDescriptionText;
        [SerializeField] TMP_Text _longDescriptionText;
        [SerializeField] TMP_Text _weaponNotOwnedText;
        [SerializeField] TMP_Text _weaponNotOwnedDescriptiveText;
        [SerializeField] TMP_Text _craftText;
        [SerializeField] CraftingEquipButton _equipButton;
        [SerializeField] GameObject _infoSection;
        [SerializeField] GameObject _backgroundObj;
        [SerializeField] GameObject _modSelectionTrayObj;

        protected override void Awake()
        {
            base.Awake();

            _equipButton.PointerDown += OnEquipSelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_equipButton != null)
            {
                _equipButton.PointerDown -= OnEquipSelected;
            }
        }
     
        /// <summary>
        /// Fills the card, stats and description texts for one weapon. Optional views are
        /// null-checked, but weapon itself is dereferenced without a check, so weapon must not be
        /// null.
        /// </summary>
        public void SetWeapon(Weapon weapon)
        {
            if (_cardView != null)
            {
                _cardView.SetWeapon(weapon);
            }

            if (_statsView != null)
            {
                _statsView.SetWeapon(weapon);
            }

            // The short text shows weapon.Description, but it is only written when WeaponType is
            // set. Its color comes from the rarity palette's ModName, and a null palette leaves
            // the previous color in place.
            if (_shortDescriptionText != null && weapon.WeaponType != null)
            {
                _shortDescriptionText.text = weapon.Description;

                var weaponPalette = WeaponUtils.RarityToColorPalette(CustomColors, _logger, weapon.RarityID);
                if (weaponPalette != null)
                {
                    _shortDescriptionText.color = weaponPalette.ModName;
                }
            }
            
            if (_longDescriptionText != null && weapon.WeaponType != null)
            {
                _longDescriptionText.text = weapon.WeaponType.Description;
            }

            // Writes the level into the not-owned descriptive text; for example, level 3 gives
            // "LVL 3".
            _weaponNotOwnedDescriptiveText.text = $"LVL {weapon.Level}";
        }

        public void SetWeaponOwnedState(bool owned)
        {
           // Owned and not-owned elements are switched by the same flag in opposite directions.
           // _statsView only has its component enabled flag changed, not its GameObject.
           _cardView.SetCardTint(owned);
           _infoSection.SetActive(owned);
           _longDescriptionText.enabled = owned;
           _shortDescriptionText.enabled = owned;
           _weaponNotOwnedText.enabled = !owned;
           _weaponNotOwnedDescriptiveText.gameObject.SetActive(!owned);
           _craftText.enabled = !owned;
           _statsView.enabled = owned;
        }
        
        public void SetEquipped(bool equipped)
        {
            if (_equipButton != null)
            {
                _equipButton.SetEquipped(equipped);
            }
        }

        public void ToggleEquipButtonState(bool enable)
        {
            if(_equipButton != null)
            {
                _equipButton.ToggleEquipButtonState(enable);
            }
        }

        public void SetCollectable()
        {
            if (_equipButton != null)
            {
                _equipButton.SetCollectable();
            }
        }

        /// <summary>
        /// The display flag only drives the stats slider tween. The background and mod selection
        /// tray are shown whenever FTUE is inactive and hidden while it is active, whatever display
        /// is.
        /// </summary>
        public void Display(bool display)
        {
            if (_statsView != null)
            {
                _statsView.TweenSliders(display);
            }
            _backgroundObj.SetActive(!FTUEService.IsActive);
            _modSelectionTrayObj.SetActive(!FTUEService.IsActive);
        }
        
        public void SetLevelRequired(int level)
        {
            if (_equipButton != null)
            {
                _equipButton.SetLevelRequired(level);
            }
        }

        /// <summary>
        /// Unlike the other setters this one is internal, and it puts the equip button into its
        /// disabled state.
        /// </summary>
        internal void SetNotEquippable()
        {
            if (_equipButton != null)
            {
                _equipButton.SetDisabledState();
            }
        }

        private void OnEquipSelected()
        {
            EquipSelected?.Invoke();
        }
    }
}
