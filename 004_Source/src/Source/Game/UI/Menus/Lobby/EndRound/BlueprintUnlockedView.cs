/*
 * Shows one unlock card, either a weapon blueprint or a perk. Populate fills a header label and a
 * name label, then asks the visual data service for the card sprite, which arrives later through
 * OnSnapLoaded. The services are injected through setters before use. Populate also stores the
 * chosen visual data, and OnDestroy uses it to release the sprite. If both Populate overloads were
 * called on one instance, OnDestroy releases through the weapon data only.
 */
using SYBEVAN;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using Source.Core.ResourceServices;
using DependencyInjection = SYBEVAN.DependencyInjection;

namespace Source.Game.UI.Menus.Lobby.EndRound
{
    public sealed class BlueprintUnlockedView : SYBEVANBehaviour
    {
        private const string PrimaryWeapon = "Primary Weapon";
        private const string SecondaryWeapon = "Secondary Weapon";
        private const string Ultimate = "Ultimate";

        private IDataService _dataService;
        private IVisualDataService _visualDataService;
        /// <summary>
        /// _weaponVisualData and _perkVisualData record which kind of card was loaded. OnDestroy
        /// uses them to choose the release call that pairs with _blueprintSprite.
        /// </summary>
        private WeaponVisualData _weaponVisualData;
        private PerkVisualData _perkVisualData;
        private Sprite _blueprintSprite;

        [SerializeField]
        private TMP_Text _weaponTypeText;
        [SerializeField]
        private TMP_Text _weaponText;
        [SerializeField]
        private Image _blueprintImage;

        [DependencyInjection.Inject]
        public IDataService DataService { set { _dataService = value; } }
        [DependencyInjection.Inject]
        public IVisualDataService VisualDataService { set { _visualDataService = value; } }

        /// <summary>
        /// Only logs serialized references that are missing. The later writes still null-check each
        /// label and the image, so a missing reference is skipped rather than thrown on.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (_weaponTypeText == null) 
            {
                LogError("_weaponTypeText is null!");
            }

            if (_weaponText == null) 
            {
                LogError("_weaponText is null!");
            }
            
            if (_blueprintImage == null) 
            {
                LogError("_blueprintImage is null!");
            }
        }

        /// <summary>
        /// Logs when the data service was not injected. It does not throw or return early.
        /// </summary>
        public void Initialize()
        {
            if (_dataService == null)
            {
                LogError("_dataService is null!");
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // The sprite passed to the release call may still be null if the load callback has not
            // run yet.
            if (_weaponVisualData != null)
            {
                _visualDataService.ReleaseWeaponCardSprite(_weaponVisualData, _blueprintSprite);
            }
            else if (_perkVisualData != null)
            {
                _visualDataService.ReleasePerkCardSprite(_perkVisualData, _blueprintSprite);
            }

            _dataService = null;
            _visualDataService = null;
        }

        /// <summary>
        /// Does nothing unless both arguments are non-null. The header comes from IsPrimary, the
        /// name from the weapon type rather than the base weapon, and the card art is looked up by
        /// the base weapon's ID.
        /// </summary>
        public void Populate(WeaponType blueprintWeaponType, Weapon baseWeapon)
        {
            if (blueprintWeaponType != null && baseWeapon != null)
            {
                _weaponVisualData = _visualDataService.GetWeapon(baseWeapon.ID);
                
                if (_weaponTypeText != null) 
                {
                    _weaponTypeText.text = blueprintWeaponType.IsPrimary ? PrimaryWeapon : SecondaryWeapon;
                }

                if (_weaponText != null) 
                {
                    _weaponText.text = blueprintWeaponType.Name;
                }

                _visualDataService.LoadWeaponCardSprite(_weaponVisualData, OnSnapLoaded);
            }
        }

        /// <summary>
        /// The perk must be non-null because its ID is read without a check. Perk cards always use
        /// the Ultimate header.
        /// </summary>
        public void Populate(Perk perk)
        {
            _perkVisualData = _visualDataService.GetPerk(perk.ID);

            if (_weaponTypeText != null)
            {
                _weaponTypeText.text = Ultimate;
            }

            if (_weaponText != null)
            {
                _weaponText.text = perk.Name;
            }

            _visualDataService.LoadPerkCardSprite(_perkVisualData, OnSnapLoaded);
        }

        /// <summary>
        /// Both card kinds share this callback. The sprite is stored even when the image is
        /// missing, so OnDestroy can still release it. The fullyLoaded flag is not checked, so each
        /// call replaces the sprite that is shown.
        /// </summary>
        private void OnSnapLoaded(Sprite asset, bool fullyLoaded)
        {
            _blueprintSprite = asset;
            
            if (_blueprintImage != null) 
            {
                _blueprintImage.sprite = _blueprintSprite;
            }
        }
    }
}
