/*
 * Shows the outline sprite for the weapon in one slot, chosen by _isPrimary.
 * UpdateWeaponImageSignal delivers visual data for either slot. A matching event releases the held
 * sprite, looks the weapon up in the data service and finds its weapon type's visual data. It then
 * requests the outline, which arrives through OnWeaponCardSpriteLoaded. The image is hidden from
 * Initialize until a non-null sprite arrives, and Dispose hands back whatever sprite is held.
 */
using System;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using Source.Core.ResourceServices;
using Source.Core.WebServices;
using Source.Game.Data;
using UnityEngine;
using UnityEngine.UI;
using Weapon = Source.Core.WebServices.Data.Weapon;

namespace Source.Game.UI.Gameplay.HUD
{
    public sealed class EquippedWeaponImage : SYBEVANBehaviour, IInitialize, IDisposable
    {
        #region Properties

        [Inject]
        private IVisualDataService VisualDataService { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        [Inject]
        private UpdateWeaponImageSignal UpdateWeaponImageSignal { get; set; }
        #endregion

        [SerializeField] private bool _isPrimary;
        [SerializeField] private Image _weaponImage;

        /// <summary>
        /// The sprite last delivered by the load callback. It is returned to the visual data
        /// service together with _weaponVisualData before either is replaced.
        /// </summary>
        private Sprite _weaponCardSprite;
        private WeaponVisualData _weaponVisualData;

        #region Interface Implementation
        public void Initialize()
        {
            if (_weaponImage != null)
            {
                // Stays hidden until OnWeaponCardSpriteLoaded receives a non-null sprite.
                _weaponImage.enabled = false;
            }

            UpdateWeaponImageSignal.Register(OnUpdateWeaponImageSignal);
        }

        public void Dispose()
        {
            if (_weaponVisualData != null)
            {
                VisualDataService.ReleaseWeaponCardSprite(_weaponVisualData, _weaponCardSprite);
                _weaponCardSprite = null;
            }
            UpdateWeaponImageSignal?.UnRegister(OnUpdateWeaponImageSignal);
        }
        #endregion

        private void SetWeaponVisualData(WeaponVisualData weaponVisualData)
        {
            // The previous sprite is handed back before the visual data field is overwritten,
            // while both still refer to the same weapon.
            if (_weaponVisualData != null)
            {
                VisualDataService.ReleaseWeaponCardSprite(_weaponVisualData, _weaponCardSprite);
                _weaponCardSprite = null;
            }
            _weaponVisualData = weaponVisualData;
            if (_weaponVisualData != null && VisualDataService != null)
            {
                // The visual data's ID selects the gameplay weapon, and that weapon's WeaponTypeID
                // selects the outline visual data. On any failure the method only logs and
                // requests no load.
                Weapon weapon = DataService.GetWeapon(weaponVisualData.ID);

                if (weapon != null)
                {
                    var outlineData = VisualDataService.GetWeaponType(weapon.WeaponTypeID);

                    if (outlineData != null)
                    {
                        VisualDataService.LoadWeaponOutline(outlineData, OnWeaponCardSpriteLoaded);
                    }
                    else
                    {
                        LogError("Unable to set weapon outline image as visual data is invalid: {0}", nameof(outlineData));
                    }
                }
                else
                {
                    LogError("Unable to get weapon: {0}", nameof(weapon));
                }
            }
            else
            {
                LogError("Unable to set weapon image as visual data is invalid: {0}", nameof(_weaponVisualData));
            }
        }

        private void OnUpdateWeaponImageSignal(bool primary, WeaponVisualData weaponVisualData)
        {
            // Each instance reacts only to updates for its own slot.
            if (_isPrimary == primary)
            {
                SetWeaponVisualData(weaponVisualData);
            }
        }

        private void OnWeaponCardSpriteLoaded(Sprite sprite, bool isFullyLoaded)
        {
            _weaponCardSprite = sprite;

            _weaponImage.sprite = _weaponCardSprite;

            // A null sprite hides the image rather than showing an empty one.
            _weaponImage.enabled = _weaponCardSprite != null;
        }
    }
}
