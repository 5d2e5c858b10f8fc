/*
 * Keeps per-user alerts, keyed by alert type and ID, in the player cache's user preferences, and
 * raises AlertAdded or AlertRemoved when one changes. AddAlert and RemoveAlert act only when an
 * alert's presence actually changes, and they then mark the service dirty. LateTick sends the
 * whole preferences object to the client API once and clears the flag, so several changes within
 * one tick lead to a single save. The other queries look up alert IDs through the data service to
 * answer grouped questions. Examples are whether any skin of an avatar has an alert, or whether
 * any weapon with a given isPrimary value does.
 */
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Responses;
using System.Collections.Generic;

namespace Source.Core.Caches
{
    public sealed class AlertService : ILateTickable
    {
        /// <summary>
        /// Set by AddAlert and RemoveAlert, and cleared in LateTick once a save has been requested.
        /// </summary>
        private bool _isDirty;

        public delegate void AlertHandler(AlertType type, int id);
        public event AlertHandler AlertAdded;
        public event AlertHandler AlertRemoved;

        [Inject]
        private IPlayerCache PlayerCache { get; set; }
        [Inject]
        private IDataService DataService { get; set; }
        [Inject]
        private IClientAPIService ClientAPIService { get; set; }

        public void LateTick()
        {
            if (_isDirty)
            {
                // The response is ignored and the flag is cleared straight away, so a failed save
                // is not sent again until another change sets the flag.
                ClientAPIService.SaveUserPreferences(PlayerCache.UserData.Preferences, response => { });
                _isDirty = false;
            }
        }

        public bool HasAlert(AlertType type, int id)
        {
            return PlayerCache.UserData.Preferences.ContainsAlert(type, id);
        }

        public void AddAlert(AlertType type, int id)
        {
            // Adding an alert that already exists does nothing: no event is raised and no save is
            // made.
            if (!HasAlert(type, id))
            {
                PlayerCache.UserData.Preferences.AddAlert(type, id);
                AlertAdded?.Invoke(type, id);
                _isDirty = true;
            }
        }

        public void RemoveAlert(AlertType type, int id)
        {
            if (HasAlert(type, id))
            {
                PlayerCache.UserData.Preferences.RemoveAlert(type, id);
                AlertRemoved?.Invoke(type, id);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Only this query returns false when the cache or its user data is missing; the other
        /// queries use them directly.
        /// </summary>
        public bool HasAnyAlertsOfType(AlertType type)
        {
            if (PlayerCache == null || PlayerCache.UserData == null)
            {
                return false;
            }
            return PlayerCache.UserData.Preferences.HasAnyAlertsOfType(type);
        }

        /// <summary>
        /// Checks every avatar of the given type and returns true at the first one that has its own
        /// Avatar alert or a Skin alert. Example: avatars 3 and 7 both have type 2, and a skin
        /// alert points to a skin of avatar 7, so HasAvatarAlertForPilot(2) is true.
        /// </summary>
        public bool HasAvatarAlertForPilot(int avatarTypeID)
        {
            bool has = false;
            for (int i = 0; i < DataService.Avatars.Count; i++)
            {
                Avatar avatar = DataService.Avatars[i];
                if (avatar.AvatarTypeID == avatarTypeID)
                {
                    if (PlayerCache.UserData.Preferences.ContainsAlert(AlertType.Avatar, avatar.ID))
                    {
                        has = true;
                        break;
                    }

                    if (HasSkinAlertForAvatar(avatar.ID))
                    {
                        has = true;
                        break;
                    }
                }
            }
            return has;
        }

        /// <summary>
        /// Walks the Skin alert IDs and resolves each one to its skin. IDs that the data service
        /// cannot resolve are skipped.
        /// </summary>
        public bool HasSkinAlertForAvatar(int avatarID)
        {
            bool has = false;
            List<int> skinAlerts = PlayerCache.UserData.Preferences.GetAlertList(AlertType.Skin);
            for (int i = 0; i < skinAlerts.Count; i++)
            {
                AvatarSkinData skinData = DataService.GetAvatarSkin(skinAlerts[i]);
                if (skinData != null && skinData.AvatarID == avatarID)
                {
                    has = true;
                    break;
                }
            }
            return has;
        }

        /// <summary>
        /// True if either a weapon-type alert or a weapon alert matches isPrimary. The weapon
        /// alerts are checked only when no type alert matched.
        /// </summary>
        public bool HasWeaponLoadoutAlert(bool isPrimary)
        {
            return HasWeaponTypeAlert(isPrimary) || HasWeaponAlert(isPrimary);
        }

        public bool HasWeaponTypeAlert(bool isPrimary)
        {
            bool has = false;
            List<int> weaponTypeAlerts = PlayerCache.UserData.Preferences.GetAlertList(AlertType.WeaponType);
            for (int i = 0; i < weaponTypeAlerts.Count; i++)
            {
                WeaponType weaponType = DataService.GetWeaponType(weaponTypeAlerts[i]);
                if (weaponType != null && weaponType.IsPrimary == isPrimary)
                {
                    has = true;
                    break;
                }
            }
            return has;
        }

        public bool HasWeaponAlert(bool isPrimary)
        {
            bool has = false;
            List<int> weaponAlerts = PlayerCache.UserData.Preferences.GetAlertList(AlertType.Weapon);
            for (int i = 0; i < weaponAlerts.Count; i++)
            {
                Weapon weapon = DataService.GetWeapon(weaponAlerts[i]);
                // A weapon matches through the IsPrimary flag of its weapon type.
                if (weapon != null && weapon.WeaponType.IsPrimary == isPrimary)
                {
                    has = true;
                    break;
                }
            }
            return has;
        }

        /// <summary>
        /// Matches on the weapon's WeaponTypeID, without going through the WeaponType object.
        /// </summary>
        public bool HasWeaponAlertForWeaponType(int weaponTypeID)
        {
            bool has = false;
            List<int> weaponAlerts = PlayerCache.UserData.Preferences.GetAlertList(AlertType.Weapon);
            for (int i = 0; i < weaponAlerts.Count; i++)
            {
                Weapon weapon = DataService.GetWeapon(weaponAlerts[i]);
                if (weapon != null && weapon.WeaponTypeID == weaponTypeID)
                {
                    has = true;
                    break;
                }
            }
            return has;
        }
    }
}
