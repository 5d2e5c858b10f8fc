/*
 * Shows one perk's card and long description, and turns the equip button's PointerDown into the
 * EquipSelected event. Missing serialized references are logged in Awake and then skipped by null
 * checks, so the view still runs with parts unassigned. The button subscription is undone in
 * OnDestroy.
 */
using SYBEVAN;
using Source.Core.Util;
using UnityEngine;
using UnityEngine.UI;
using Source.Core.WebServices.Data;
using TMPro;

namespace Source.Game.UI.Menus.Armory
{
    /// <summary>
    /// Controls displaying perk data and equipping perks
    /// </summary>
    public sealed class PerkSidebarView : SYBEVANBehaviour
    {
        public delegate void PerkEquipHandler();
        public event PerkEquipHandler EquipSelected;
        
        [SerializeField] private CardView _cardView;
        [SerializeField] private TMP_Text _longDescriptionText;
        [SerializeField] private PressedButton _equipButton;
        
        protected override void Awake()
        {
            base.Awake();

            if (_cardView == null)
            {
                LogError("_cardView is null");
            }

            if (_longDescriptionText == null)
            {
                LogError("_longDescriptionText is null");
            }
            
            if (_equipButton != null)
            {
                _equipButton.PointerDown += OnEquipSelected;
            }
            else
            {
                // Without a button nothing is subscribed, so EquipSelected can never fire for this
                // view.
                LogError("_equipButton not set! GameObject: {0}", name);
            }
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
        /// perk is read without a null check whenever the description text is assigned, so callers
        /// pass a non-null perk.
        /// </summary>
        public void SetPerk(Perk perk)
        {
            if (_cardView != null)
            {
                _cardView.SetPerk(perk);
            }

            if (_longDescriptionText != null)
            {
                _longDescriptionText.text = perk.Description;
            }
        }

        private void OnEquipSelected()
        {
            EquipSelected?.Invoke();
        }
    }
}
