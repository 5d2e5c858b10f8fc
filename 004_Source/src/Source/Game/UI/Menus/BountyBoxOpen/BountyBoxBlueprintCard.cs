/*
 * Fills one card shown when a bounty box yields a blueprint, for either a weapon type or a perk.
 * The opening view instantiates the card, calls one Populate overload with the collected and
 * needed counts, and drives its Animator through the exposed property. Both overloads write the
 * name and a fixed variant label first, then the progress bar and the count text.
 */
using SYBEVAN;
using Source.Core.WebServices.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Source.Game.UI.Menus.BountyBoxOpen
{
    public sealed class BountyBoxBlueprintCard : SYBEVANBehaviour
    {
        public Animator Animator => _animator;

        /// <summary>
        /// Variant labels: a weapon type picks primary or secondary from IsPrimary, and a perk
        /// always gets the Perk label.
        /// </summary>
        private const string PrimaryVariant = "PRIMARY BLUEPRINT";
        private const string SecondaryVariant = "SECONDARY BLUEPRINT";
        /// <summary>
        /// Format for the count line, so 3 collected of 5 needed reads "3 OF 5 BLUEPRINTS".
        /// </summary>
        private const string BlueprintsText = "{0} OF {1} BLUEPRINTS";
        private const string Perk = "Ultimate Blueprint";

        [SerializeField] private Animator _animator = null;
        [SerializeField] private TMP_Text _weaponTypeText = null;
        [SerializeField] private TMP_Text _variantText = null;
        [SerializeField] private Slider _blueprintSlider = null;
        [SerializeField] private TMP_Text _blueprintCollectedText = null;

        protected override void Awake()
        {
            base.Awake();

            // Only these three references are checked on wake; the slider and count text are
            // null-checked each time they are used.
            if (_animator == null)
            {
                LogError($"{nameof(_animator)} is null!");
            }
            if (_weaponTypeText == null)
            {
                LogError($"{nameof(_weaponTypeText)} is null!");
            }
            if (_variantText == null)
            {
                LogError($"{nameof(_variantText)} is null!");
            }
        }

        public void Populate(WeaponType weaponType, int blueprintsCollected, int blueprintsNeeded)
        {
            // A null weapon type leaves the name and variant text as they were, but progress is
            // still updated.
            if (weaponType != null)
            {
                if (_weaponTypeText != null)
                {
                    _weaponTypeText.text = weaponType.Name;
                }

                if (_variantText != null)
                {
                    _variantText.text = weaponType.IsPrimary ? PrimaryVariant : SecondaryVariant;
                }
            }

            if (_blueprintSlider != null)
            {
                // The cast to float comes before the division, so 3 of 5 gives 0.6 instead of the
                // integer result 0.
                _blueprintSlider.value = (float)blueprintsCollected / blueprintsNeeded;
            }

            if (_blueprintCollectedText)
            {
                _blueprintCollectedText.text = string.Format(BlueprintsText, blueprintsCollected, blueprintsNeeded);
            }
        }

        public void Populate(Perk perk, int blueprintsCollected, int blueprintsNeeded)
        {
            if (perk != null)
            {
                if (_weaponTypeText != null)
                {
                    _weaponTypeText.text = perk.Name;
                }

                if (_variantText != null)
                {
                    _variantText.text = Perk;
                }
            }

            if (_blueprintSlider != null)
            {
                _blueprintSlider.value = (float)blueprintsCollected / blueprintsNeeded;
            }

            if (_blueprintCollectedText)
            {
                _blueprintCollectedText.text = string.Format(BlueprintsText, blueprintsCollected, blueprintsNeeded);
            }
        }
    }
}
