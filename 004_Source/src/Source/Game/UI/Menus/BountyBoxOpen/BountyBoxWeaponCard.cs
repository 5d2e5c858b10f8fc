/*
 * Wraps a weapon card for the bounty box reveal. Populate hands the weapon to the inner
 * WeaponCard, and the Animator property lets the opening view drive this card's animation.
 */
using Source.Core.WebServices.Data;
using UnityEngine;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxWeaponCard : SYBEVAN.SYBEVANBehaviour
    {
        public Animator Animator => _animator;

        [SerializeField] private WeaponCard _weaponCard = null;
        [SerializeField] private Animator _animator = null;

        protected override void Awake()
        {
            base.Awake();

            if (_animator == null)
            {
                LogError($"{nameof(_animator)} is null!");
            }
            if (_weaponCard == null)
            {
                LogError($"{nameof(_weaponCard)} is null!");
            }
        }

        public void Populate(Weapon weapon)
        {
            // If the inner card is missing, population is skipped without a message, since Awake
            // has already logged it.
            if (_weaponCard != null)
            {
                _weaponCard.SetWeapon(weapon);
            }
        }
    }
}
